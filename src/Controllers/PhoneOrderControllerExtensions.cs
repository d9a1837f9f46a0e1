/*
 * Strips a trailing "Controller" from a type name, so PhoneOrderController gives PhoneOrder, and
 * returns other names unchanged.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

public static class PhoneOrderControllerExtensions
{
    public static string ControllerName(this Type controllerType)
    {
        return controllerType.Name.EndsWith("Controller") ? controllerType.Name[..^"Controller".Length] : controllerType.Name;
    }
}
