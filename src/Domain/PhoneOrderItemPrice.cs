/*
 * Entity holding a stored unit price for one shopping cart item and customer, with a Fingerprint
 * string; its columns are mapped by PhoneOrderItemPriceBuilder.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    public class PhoneOrderItemPrice : BaseEntity
    {
        public int ShoppingCartItemId
        { get; set; }

        public int CustomerId
        { get; set; }

        public decimal UnitPrice
        { get; set; }

        public string Fingerprint
        { get; set; }

        public DateTime CreatedOnUtc
        { get; set; }
    }
}
