/*
 * Holds the localization resource keys for the access and customer checks; the controller resolves
 * them with GetResourceStringAsync and returns the text as errors.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Constants;

public static class PluginKeys
{
    public const string AccessDeniedMessage = "MelveVo.PhoneAndManualOrders.AccessDenied";
    public const string VendorAdminForbiddenMessage = "MelveVo.PhoneAndManualOrders.VendorAdminForbidden";
    public const string CustomerNotFoundByIdMessage = "MelveVo.PhoneAndManualOrders.Customer.NotFoundById";
    public const string CustomerNotAdminMessage = "MelveVo.PhoneAndManualOrders.Customer.NotAdmin";
}
