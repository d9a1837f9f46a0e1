using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a country lookup model
/// </summary>
public record CountryLookupModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the country identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the ISO country code
    /// </summary>
    public string IsoCode { get; set; }

    #endregion
}
