/*
 * Holds the Razor view path that renders the phone order buttons.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders;

public static class PluginDefaults
{
    public const string COMPONENT_BUTTONS = "~/Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/PhoneOrderButtons.cshtml";
}
