/*
 * Holds one cart line for display: product identity, quantity, a numeric unit price beside text
 * prices, a price-override flag, stock status and a per-item warning list.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record CartItemModel : BaseNopEntityModel
{
    #region Ctor

    public CartItemModel()
    {
        // Starts with an empty list so warnings can be added without a null check.
        Warnings = new List<string>();
    }

    #endregion

    #region Properties

    public int ProductId { get; set; }
    public string ProductName { get; set; }
    public string Sku { get; set; }
    public string PictureUrl { get; set; }
    public string AttributeInfo { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPriceValue { get; set; }
    public string UnitPrice { get; set; }
    public string CatalogUnitPrice { get; set; }
    public bool IsPriceOverridden { get; set; }
    public string SubTotal { get; set; }
    public string StockMessage { get; set; }
    public bool InStock { get; set; }
    public IList<string> Warnings { get; set; }

    #endregion
}
