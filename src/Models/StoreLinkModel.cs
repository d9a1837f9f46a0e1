using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a store link model
/// </summary>
public record StoreLinkModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the store identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the store name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this store is the currently selected one
    /// </summary>
    public bool IsCurrent { get; set; }

    #endregion
}
