using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record CartModel : BaseNopModel
{
    #region Ctor

    public CartModel()
    {
        Items = new List<CartItemModel>();
        Warnings = new List<string>();
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets or sets the cart items
    /// </summary>
    public IList<CartItemModel> Items { get; set; }

    /// <summary>
    ///     Gets or sets the cart warnings
    /// </summary>
    public IList<string> Warnings { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether item prices may be overridden
    /// </summary>
    public bool AllowPriceOverride { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether product pictures are shown
    /// </summary>
    public bool ShowProductPictures { get; set; }

    /// <summary>
    ///     Gets or sets the price hint
    /// </summary>
    public string PriceHint { get; set; }

    /// <summary>
    ///     Gets or sets the currency code
    /// </summary>
    public string CurrencyCode { get; set; }

    #endregion
}
