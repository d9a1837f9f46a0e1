namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    /// <summary>
    /// Represents phone order payment modes
    /// </summary>
    public enum PhoneOrderPaymentMode
    {
        /// <summary>
        /// Place order
        /// </summary>
        PlaceOrder,

        /// <summary>
        /// Payment link
        /// </summary>
        PaymentLink = 10,

        /// <summary>
        /// Pay by admin
        /// </summary>
        PayByAdmin = 20,

        /// <summary>
        /// Placed by customer
        /// </summary>
        PlacedByCustomer = 30
    }
}
