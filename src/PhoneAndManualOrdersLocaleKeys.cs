/*
 * Holds resource keys whose texts are installed by InstallLocaleResources.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders;

public static class PhoneAndManualOrdersLocaleKeys
{
    public const string QuantityMinimumHint = "Plugins.Misc.PhoneAndManualOrders.Products.QuantityMinimumHint";
    public const string QuantityAllowedHint = "Plugins.Misc.PhoneAndManualOrders.Products.QuantityAllowedHint";
    public const string CustomerEntersPriceRange = "Plugins.Misc.PhoneAndManualOrders.Products.CustomerEntersPriceRange";
    public const string All = "Plugins.Misc.PhoneAndManualOrders.List.All";
    /// <summary>
    /// This value is not itself an installed key; the installed status entries extend it with
    /// .Draft, .AwaitingPayment, .Completed and .Cancelled.
    /// </summary>
    public const string PhoneOrderStatus = "Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus";
    public const string PricesIncludeTaxHintKey = "Plugins.Misc.PhoneAndManualOrders.Totals.PricesIncludeTax";
    public const string PricesExcludeTaxHintKey = "Plugins.Misc.PhoneAndManualOrders.Totals.PricesExcludeTax";
}
