using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders;

/// <summary>
/// Provides configuration constants for the Phone And Manual Orders plugin.
/// </summary>
public static class PhoneAndManualOrdersDefaults
{
    /// <summary>
    /// Gets the route name that triggers the phone order payment flow.
    /// </summary>
    public static string PaymentRouteName => "PhoneAndManualOrders.Pay"; 

    /// <summary>
    /// Gets the route name that finalizes checkout after a phone order.
    /// </summary>
    public static string CompletedRouteName => "CheckoutCompletedClearCart"; 

    /// <summary>
    /// Gets the message template identifier used to send phone order payment links.
    /// </summary>
    public static string PaymentLinkMessageTemplate => "PhoneAndManualOrders.PaymentLink"; 

    /// <summary>
    /// Gets the cache key that stores persisted phone order product price overrides.
    /// </summary>
    public static CacheKey PriceOverridesCacheKey => new("PhoneAndManualOrders.PriceOverrides"); 

    /// <summary>
    /// Gets the cache key that stores the set of currently open phone order ids.
    /// </summary>
    public static CacheKey OpenPhoneOrdersCacheKey => new("PhoneAndManualOrders.OpenPhoneOrders"); 

    /// <summary>
    /// Gets the generic attribute name carrying the customer's offered pickup point selections.
    /// </summary>
    public static string OfferedPickupPointsAttribute => "MelveVo.PMO.OfferedPickupPoints"; 

    /// <summary>
    /// Gets the form key that holds serialized checkout attributes for modal payment requests.
    /// </summary>
    public static string CheckoutAttributesFormKey => "OrderAttributes"; 

    /// <summary>
    /// Gets the generic attribute name that stores the deferred process payment request body.
    /// </summary>
    public static string ProcessPaymentRequestAttribute => "CustomProperties"; 

    /// <summary>
    /// Gets the lock key format that keeps an order from being placed twice at once.
    /// </summary>
    public static string OrderLockKey => "MelveVo.PMO.OrderPlacementLock-{0}-{1}"; 

    /// <summary>
    /// Gets the request item name that holds the customers whose carts were cleared.
    /// </summary>
    public static string ClearedCartsItemName => "ClearedCarts"; 

    /// <summary>
    /// Gets the request item name that identifies the customer whose cart is being processed.
    /// </summary>
    public static string ContextCustomerItemName => "ContextCustomer"; 

    /// <summary>
    /// Gets the request item name that stores the original order placement timestamp.
    /// </summary>
    public static string OrderCreatedOnUtcItemName => "OrderCreatedOnUtc"; 

    /// <summary>
    /// Gets the request item name flagging that an order is being placed in phone order mode.
    /// </summary>
    public static string PlacingPhoneOrderItemName => "MelveVo.PMO.PlacingPhoneOrder";

    /// <summary>
    /// Gets the note name used to store manual price change details.
    /// </summary>
    public static string PriceChangesNoteItemName => "PriceChangeDetails";

    /// <summary>
    /// Gets the admin route prefix used when building admin URLs.
    /// </summary>
    public static string AdminPathPrefix => "/Admin";

    /// <summary>
    /// Gets the query parameter name that carries the selected store scope.
    /// </summary>
    public static string StoreIdQueryParameter => "storeId";

    /// <summary>
    /// Gets the custom value label that marks moto (phone) orders.
    /// </summary>
    public static string MotoCustomValueName => "MOTO"; 

    /// <summary>
    /// Gets the custom custom value that marks phone orders.
    /// </summary>
    public static string PhoneOrderCustomValueName => "PhoneOrder"; 

    /// <summary>
    /// Gets the request item name that stores on-behalf-of information.
    /// </summary>
    public static string OnBehalfItemName => "OnBehalf"; 

    /// <summary>
    /// Gets the payment method property indicating customer-page checkout support.
    /// </summary>
    public static string SupportsPhoneOrderPaymentPageProperty => "SupportsPhoneOrderPaymentPage"; 

    /// <summary>
    /// Gets the payment method property indicating admin place-order support.
    /// </summary>
    public static string SupportsAdminPhoneOrderPaymentProperty => "SupportsAdminPhoneOrderPayment"; 

    /// <summary>
    /// Gets the component method exposed for admin place-order payment views.
    /// </summary>
    public static string AdminPhoneOrderViewComponentMethod => "PhoneOrderPayment"; 

    /// <summary>
    /// Gets the request item name that stores the payment page url for completion pages.
    /// </summary>
    public static string PaymentPageUrlItemName => "PhoneAndManualOrdersPaymentPageUrl"; 

    /// <summary>
    /// Gets the payment method property indicating the order is placed after customer payment.
    /// </summary>
    public static string PlacesOrderAfterPaymentProperty => "PlacesOrderAfterPayment"; 

    /// <summary>
    /// Gets the public payment page url method name.
    /// </summary>
    public static string PaymentUrlMethod => "PaymentUrl"; 

    /// <summary>
    /// Gets the request item name flagging who is placing a phone order.
    /// </summary>
    public static string OrderPlacedByStaffItemName => "PhoneAndManualOrders.OrderPlacedByStaff";

    public static string ConfigurationPagePath => "Admin/PhoneOrder/Configure";

    public static string CreateUpdateMenuPath => "/Admin/PhoneOrder/Create";

    public static string OrderListMenuPath => "/Admin/PhoneOrder/List";

    public static string MenuConfigurationPath => "/Admin/PhoneOrder/Configure";

    public static string EditOrderWidgetViewComponentName => "MelveVoPhoneOrderButtons";

    public static string RouteAreaKeyName => "area";

    public static string PhoneOrderAdminAreaName => "Admin";

    public static class Menu
    {
        public const string CreateUpdateText = "MelveVo.CreateOrder.Manual.Create";
        public const string CreateUpdateSystemName = "MelveVo.PhoneAndManualOrders.Create";
        public const string CreateUpdateIcon = "far fa-dot-circle";
        public const string OrderListRootText = "MelveVo.Orders.Manual.Search";
        public const string OrderListSystemName = "MelveVo.PhoneAndManualOrders.List";
        public const string PluginSettingsText = "MelveVo.PhoneAndManualOrders.Settings";
        public const string PluginSettingsSystemName = "MelveVo.PhoneAndManualOrders.Settings";
    }
}
