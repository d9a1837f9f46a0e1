using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a create-new-customer panel model
/// </summary>
public record NewCustomerModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the email address
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Email")]
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets the first name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.FirstName")]
    public string FirstName { get; set; }

    /// <summary>
    /// Gets or sets the last name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.LastName")]
    public string LastName { get; set; }

    /// <summary>
    /// Gets or sets the phone number
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Phone")]
    public string? Phone { get; set; }

    /// <summary>
    /// Gets or sets the company name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Company")]
    public string? Company { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create as guest
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.AsGuest")]
    public bool AsGuest { get; set; }

    #endregion
}
