/*
 * Pairs a unit price with a fingerprint, the values PhoneOrderItemPrice stores.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    public class PhoneOrderPriceOverride
    {
        public decimal UnitPrice
        { get; set; }

        public string Fingerprint
        { get; set; }
    }
}
