/*
 * Holds order display data (customer, store, status, payment, link times) as a mutable record with
 * no logic; as a record it compares by property values, including inherited ones.
 */
using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    public record PhoneOrderModel : BaseNopEntityModel
    {
        #region Properties
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public string CustomerInfo { get; set; }
        public string CreatedBy { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
        public string PaymentMode { get; set; }
        public string PaymentMethod { get; set; }
        /// <summary>
        /// Kept as a string rather than a number, so the total is stored as text.
        /// </summary>
        public string OrderTotal { get; set; }
        public int OrderId { get; set; }
        public string CustomOrderNumber { get; set; }
        public string PaymentUrl { get; set; }
        public bool IsOpen { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Nullable, so a missing time stays distinct from a real one, unlike CreatedOn.
        /// </summary>
        public DateTime? LinkSentOn { get; set; }
        public DateTime? LinkExpiresOn { get; set; }
        #endregion
    }
}
