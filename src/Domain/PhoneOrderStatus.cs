namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    /// <summary>
    /// Represents phone order statuses
    /// </summary>
    public enum PhoneOrderStatus
    {
        /// <summary>
        /// Draft
        /// </summary>
        Draft = 10,

        /// <summary>
        /// Awaiting payment
        /// </summary>
        AwaitingPayment = 20,

        /// <summary>
        /// Completed
        /// </summary>
        Completed = 30,

        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled = 40
    }
}
