/*
 * Holds app-relative Razor view paths, where ~ resolves to the application root, for product
 * configuration and address editing.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders;

public static class PhoneAndManualOrdersConstants
{
    public const string ProductConfigureViewPath = "~/Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/ProductConfigure.cshtml";
    public const string AddressEditViewPath = "~/Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/AddressEdit.cshtml";
}
