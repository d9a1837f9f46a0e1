using System.Text;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents the model for product configuration in manual orders
/// </summary>
public record ProductConfigureModel : BaseNopModel
{
    #region Ctor

    public ProductConfigureModel()
    {
        Product = new AddProductToOrderModel();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Customer identifier
    /// </summary>
    public int CustomerId { get; set; }

    /// <summary>
    /// Product identity
    /// </summary>
    public AddProductToOrderModel Product { get; set; }

    /// <summary>
    /// SKU
    /// </summary>
    public string Sku { get; set; }

    /// <summary>
    /// Picture URL
    /// </summary>
    public string PictureUrl { get; set; }

    /// <summary>
    /// Price formatted string
    /// </summary>
    public string Price { get; set; }

    /// <summary>
    /// Stock message or availability state
    /// </summary>
    public string StockMessage { get; set; }

    /// <summary>
    /// Quantity hint (min/max)
    /// </summary>
    public string QuantityHint { get; set; }

    /// <summary>
    /// Indicates if customer can enter custom price
    /// </summary>
    public bool CustomerEntersPrice { get; set; }

    /// <summary>
    /// Customer entered price value
    /// </summary>
    public decimal CustomerEnteredPrice { get; set; }

    /// <summary>
    /// Customer entered price range formatted string
    /// </summary>
    public string CustomerEnteredPriceRange { get; set; }

    /// <summary>
    /// Indicates if price override is allowed
    /// </summary>
    public bool AllowPriceOverride { get; set; }

    /// <summary>
    /// Currency code
    /// </summary>
    public string CurrencyCode { get; set; }

    #endregion

    #region ToString and Equals

    /// <summary>
    /// String representation of the model
    /// </summary>
    /// <returns>String</returns>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append($"{nameof(ProductConfigureModel)} " + "{");

        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');

        return sb.ToString();
    }

    /// <summary>
    /// Prints properties of the model for string representation
    /// </summary>
    /// <param name="builder">StringBuilder</param>
    /// <returns>Result</returns>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append($"{nameof(CustomerId)} = ");
        builder.Append(CustomerId.ToString());
        builder.Append(", ");

        builder.Append($"{nameof(Product)} = ");
        builder.Append(Product);
        builder.Append(", ");

        builder.Append($"{nameof(Sku)} = ");
        builder.Append(Sku);
        builder.Append(", ");

        builder.Append($"{nameof(PictureUrl)} = ");
        builder.Append(PictureUrl);
        builder.Append(", ");

        builder.Append($"{nameof(Price)} = ");
        builder.Append(Price);
        builder.Append(", ");

        builder.Append($"{nameof(StockMessage)} = ");
        builder.Append(StockMessage);
        builder.Append(", ");

        builder.Append($"{nameof(QuantityHint)} = ");
        builder.Append(QuantityHint);
        builder.Append(", ");

        builder.Append($"{nameof(CustomerEntersPrice)} = ");
        builder.Append(CustomerEntersPrice.ToString());
        builder.Append(", ");

        builder.Append($"{nameof(CustomerEnteredPrice)} = ");
        builder.Append(CustomerEnteredPrice.ToString());
        builder.Append(", ");

        builder.Append($"{nameof(CustomerEnteredPriceRange)} = ");
        builder.Append(CustomerEnteredPriceRange);
        builder.Append(", ");

        builder.Append($"{nameof(AllowPriceOverride)} = ");
        builder.Append(AllowPriceOverride.ToString());
        builder.Append(", ");

        builder.Append($"{nameof(CurrencyCode)} = ");
        builder.Append(CurrencyCode);

        return true;
    }

    #endregion
}
