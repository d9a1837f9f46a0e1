using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a currency option model
/// </summary>
public record CurrencyOptionModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the currency identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the currency code
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the display text
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Gets or sets the description hint
    /// </summary>
    public string? Hint { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this is the selected option
    /// </summary>
    public bool Selected { get; set; }

    #endregion
}
