using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a customer summary/info panel model
/// </summary>
public record CustomerInfoModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the full name
    /// </summary>
    public string? FullName { get; set; }

    /// <summary>
    /// Gets or sets the email address
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Gets or sets the phone number
    /// </summary>
    public string? Phone { get; set; }

    /// <summary>
    /// Gets or sets the company
    /// </summary>
    public string? Company { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the customer is a guest (not registered)
    /// </summary>
    public bool IsGuest { get; set; }

    /// <summary>
    /// Gets or sets the customer roles
    /// </summary>
    public string? CustomerRoles { get; set; }

    /// <summary>
    /// Gets or sets the order count
    /// </summary>
    public int OrderCount { get; set; }

    /// <summary>
    /// Gets or sets the last order date (formatted)
    /// </summary>
    public string? LastOrderDate { get; set; }

    /// <summary>
    /// Gets or sets the registered on date (formatted)
    /// </summary>
    public string? RegisteredOn { get; set; }

    #endregion
}
