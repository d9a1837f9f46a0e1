/*
 * Holds the relative route path of the phone order payment page.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders;

public static class PhoneAndManualOrdersRoutes
{
    public const string PaymentPagePath = "phoneorder/pay";
}
