/*
 * Holds the resource keys for the pickup-point refusal warning and the pickup shipping option
 * name.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Helpers;

public static class PluginLocalizationDefaults
{
    public const string PickupPointNotAllowedWarning = "Plugins.MelveVo.PhoneAndManualOrders.Order.PickupPointNotAllowed";
    public const string PickupInStoreShippingName = "Plugins.MelveVo.PhoneAndManualOrders.Order.PickupInStoreShippingName";
}
