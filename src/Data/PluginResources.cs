/*
 * Holds table and column name constants for the plugin's two entities. Every value comes from
 * nameof over the entity type or property. Each string therefore equals the member name and
 * follows a rename at compile time.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Data.PluginResources
{
    /// <summary>
    /// The table names are the bare type names; for example, nameof(Domain.PhoneOrder) yields
    /// PhoneOrder.
    /// </summary>
    public static class BaseNameCompatibility
    {
        public static class TableNames
        {
            public const string PhoneOrder = nameof(Domain.PhoneOrder);
            public const string PhoneOrderItemPrice = nameof(Domain.PhoneOrderItemPrice);
        }
    }

    /// <summary>
    /// One constant per PhoneOrder property listed here, each named after and equal to that
    /// property.
    /// </summary>
    public static class PhoneOrderBuilder
    {
        public static class Columns
        {
            public const string PhoneOrderGuid = nameof(PhoneOrder.PhoneOrderGuid);
            public const string CustomerId = nameof(PhoneOrder.CustomerId);
            public const string StoreId = nameof(PhoneOrder.StoreId);
            public const string CreatedByCustomerId = nameof(PhoneOrder.CreatedByCustomerId);
            public const string StatusId = nameof(PhoneOrder.StatusId);
            public const string PaymentModeId = nameof(PhoneOrder.PaymentModeId);
            public const string PaymentMethodSystemName = nameof(PhoneOrder.PaymentMethodSystemName);
            public const string OrderId = nameof(PhoneOrder.OrderId);
            public const string OrderTotal = nameof(PhoneOrder.OrderTotal);
            public const string MarkAsPaid = nameof(PhoneOrder.MarkAsPaid);
            public const string AdminComment = nameof(PhoneOrder.AdminComment);
            public const string LinkSentOnUtc = nameof(PhoneOrder.LinkSentOnUtc);
            public const string LinkExpiresOnUtc = nameof(PhoneOrder.LinkExpiresOnUtc);
            public const string CreatedOnUtc = nameof(PhoneOrder.CreatedOnUtc);
            public const string UpdatedOnUtc = nameof(PhoneOrder.UpdatedOnUtc);
        }
    }

    /// <summary>
    /// The same pattern for PhoneOrderItemPrice properties, including the cart item, customer,
    /// price and fingerprint fields.
    /// </summary>
    public static class PhoneOrderItemPriceBuilder
    {
        public static class Columns
        {
            public const string ShoppingCartItemId = nameof(PhoneOrderItemPrice.ShoppingCartItemId);
            public const string CustomerId = nameof(PhoneOrderItemPrice.CustomerId);
            public const string UnitPrice = nameof(PhoneOrderItemPrice.UnitPrice);
            public const string Fingerprint = nameof(PhoneOrderItemPrice.Fingerprint);
            public const string CreatedOnUtc = nameof(PhoneOrderItemPrice.CreatedOnUtc);
        }
    }
}
