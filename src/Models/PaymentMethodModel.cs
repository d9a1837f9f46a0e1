using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a payment method model
/// </summary>
public record PaymentMethodModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets a system payment method name
    /// </summary>
    public string SystemName { get; set; }

    /// <summary>
    /// Gets or sets a payment method name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a payment method description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets a payment method additional fee
    /// </summary>
    public string Fee { get; set; }

    /// <summary>
    /// Gets or sets the payment method logo URL
    /// </summary>
    public string LogoUrl { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a payment method is selected
    /// </summary>
    public bool Selected { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a payment method is redirection
    /// </summary>
    public bool IsRedirection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the payment info step is skipped
    /// </summary>
    public bool SkipPaymentInfo { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a payment method is supported for phone order
    /// </summary>
    public bool SupportsAdminPhoneOrderPayment { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a payment method is supported only for phone order
    /// </summary>
    public bool PhoneOrderOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a payment method requires online payment
    /// </summary>
    public bool RequiresOnlinePayment { get; set; }

    #endregion
}
