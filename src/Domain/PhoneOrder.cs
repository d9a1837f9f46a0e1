/*
 * Entity for one phone order row, with columns mapped by PhoneOrderBuilder. It links the customer
 * being served, the store, the creating customer and, once set, a placed order id. Status and
 * payment mode are stored as integer ids, and typed enum properties read and write those same ids.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Newtonsoft.Json;
using System;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    public class PhoneOrder : BaseEntity
    {
        public Guid PhoneOrderGuid
        { get; set; }

        public int CustomerId
        { get; set; }

        public int StoreId
        { get; set; }

        public int CreatedByCustomerId
        { get; set; }

        public int StatusId
        { get; set; }

        public int PaymentModeId
        { get; set; }

        public string PaymentMethodSystemName
        { get; set; }

        public int? OrderId
        { get; set; }

        public decimal OrderTotal
        { get; set; }

        public bool MarkAsPaid
        { get; set; }

        public string AdminComment
        { get; set; }

        public DateTime? LinkSentOnUtc
        { get; set; }

        public DateTime? LinkExpiresOnUtc
        { get; set; }

        public DateTime CreatedOnUtc
        { get; set; }

        public DateTime UpdatedOnUtc
        { get; set; }

        /// <summary>
        /// Skipped in JSON, so serialized output carries only StatusId; the cast does not check
        /// that the number is a defined PhoneOrderStatus member.
        /// </summary>
        [JsonIgnore]
        public PhoneOrderStatus Status
        {
            get
            {
                return (PhoneOrderStatus)StatusId;
            }

            set
            {
                StatusId = (int)value;
            }
        }

        [JsonIgnore]
        public PhoneOrderPaymentMode PaymentMode
        {
            get
            {
                return (PhoneOrderPaymentMode)PaymentModeId;
            }

            set
            {
                PaymentModeId = (int)value;
            }
        }
    }
}
