/*
 * Holds a subset of PhoneOrder fields: customer, store, status id, last update and link expiry,
 * without the order's Id or Guid.
 */
using System;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain
{
    public class OpenPhoneOrderInfo
    {
        public int CustomerId
        { get; set; }

        public int StoreId
        { get; set; }

        public int StatusId
        { get; set; }

        public DateTime UpdatedOnUtc
        { get; set; }

        public DateTime? LinkExpiresOnUtc
        { get; set; }
    }
}
