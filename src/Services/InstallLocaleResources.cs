/*
 * Registers the plug-in's English display texts with the platform's localization service and
 * removes them again. A single static dictionary maps resource keys to texts. Install and update
 * both push the whole dictionary through AddOrUpdateLocaleResourceAsync, so running them again
 * changes existing values instead of failing. Uninstall deletes by the exact dictionary keys and
 * then by a caller-given name prefix, which can also reach resources not listed here. Services are
 * resolved from EngineContext.Current when a method runs, so the engine's service container must
 * already be built.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Static, with no state but the read-only dictionary. The keys use several different leading
    /// segments, so no single name prefix covers them all; UnInstallAsync therefore needs both
    /// delete steps.
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// Maps each resource key to its English text. With the indexer-style initializer, a
        /// repeated key would keep its last value instead of throwing. Texts containing {n} are
        /// composite format strings filled by the caller, and the numbers need not appear in order.
        /// For example, the rate text "1 {1} = {2} {0}" formatted with ("EUR", "USD", "0.92") reads
        /// "1 USD = 0.92 EUR". A key here must equal the constant that callers pass, such as those
        /// in PluginLocalizationDefaults and PhoneAndManualOrdersLocaleKeys, or the lookup finds no
        /// text.
        /// </summary>
        private static readonly Dictionary<string, string> _resources = new()
        {
            ["MelveVo.CreateOrder.Manual.Create"] = "Create phone order",
            ["MelveVo.Orders.Manual.Search"] = "Phone orders",
            ["MelveVo.PhoneAndManualOrders.Settings"] = "Phone and manual orders",
            ["MelveVo.PhoneAndManualOrders.PermissionCreateOrders.Name"] = "Admin area. Phone and manual orders. Create orders",
            ["MelveVo.PhoneAndManualOrders.PermissionCategory"] = "Phone and manual orders",
            ["MelveVo.PhoneAndManualOrders.AccessDenied"] = "Phone orders are switched off.",
            ["MelveVo.PhoneAndManualOrders.VendorAdminForbidden"] = "A vendor account cannot take phone orders.",
            ["MelveVo.PhoneAndManualOrders.Customer.NotFoundById"] = "The customer was not found.",
            ["MelveVo.PhoneAndManualOrders.Customer.NotAdmin"] = "The customer {0} is an administrator and cannot get a phone order.",
            ["MelveVo.PhoneAndManualOrders.PhoneOrders.Customer.Required"] = "Select a customer first.",
            ["MelveVo.PhoneAndManualOrders.BusyManager"] = "Another manager is working on this order. Try again in a moment.",
            ["MelveVo.PhoneAndManualOrders.Products.ProductNotFound"] = "The product was not found.",
            ["MelveVo.PhoneAndManualOrders.Products.InvalidPrice"] = "The price is not a valid number.",
            ["MelveVo.PhoneAndManualOrders.Products.AlreadyInCart"] = "The product is already in the cart; the quantity is now {0}.",
            ["MelveVo.PhoneAndManualOrders.Products.MinimumQuantity"] = "The minimum quantity is {0}.",
            ["MelveVo.PhoneAndManualOrders.Products.AllowedQuantities"] = "Allowed quantities: {0}.",
            ["MelveVo.PhoneAndManualOrders.Licence.Unregistered"] = "The plug-in is not registered. Enter its serial number on the configuration page.",
            ["MelveVo.PhoneAndManualOrders.Licence.Expired"] = "The plug-in's licence has expired.",
            ["MelveVo.PhoneAndManualOrders.Licence.BadProof"] = "The plug-in's licence could not be verified.",
            ["MelveVo.PhoneAndManualOrders.Licence.BadSerialNumber"] = "The plug-in's serial number was refused by the licence server.",
            ["MelveVo.PhoneAndManualOrders.Licence.Development"] = "The plug-in runs with a development licence.",
            ["MelveVo.PhoneAndManualOrders.Licence.ContactToSupport"] = "The plug-in's licence needs attention: contact support.",
            ["MelveVo.PhoneAndManualOrders.Licence.TrialExpired"] = "The plug-in's trial period has expired.",
            ["PhoneAndManualOrders.Admin.Plugins.Saved"] = "The settings have been saved.",
            ["PhoneAndManualOrders.Customer.NotFound"] = "The customer was not found.",
            ["PhoneAndManualOrders.Customer.Vendor"] = "A vendor account cannot take a phone order.",
            ["PhoneAndManualOrders.Fields.Guest"] = "Guest",
            ["PhoneAndManualOrders.Fields.Missing"] = "Phone orders are switched off in the plug-in's settings.",
            ["PhoneAndManualOrders.Payment.FormConfig.PayByAdmin.Deactivated"] = "Paying on the customer's behalf is switched off.",
            ["PhoneAndManualOrders.PlaceOrder.Success.Created"] = "Order {0} has been placed.",
            ["PhoneAndManualOrders.SendPaymentLink.Success"] = "The payment link has been sent to {0}.",
            ["PhoneAndManualOrders.SendPaymentLink.Success.BrowserUrl"] = "The payment link is ready.",
            ["PhoneAndManualOrders.Service.CannotUpdateState"] = "The phone order cannot be changed in its current state.",
            ["PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.DontWorkWithAutoship"] = "Gift cards cannot be used with recurring products.",
            ["PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.EnterCode"] = "Enter a gift card code.",
            ["PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.MessageSuccess"] = "The gift card has been applied.",
            ["PhoneAndManualOrders.ManualOrder.Order.NoShippingOptionSelected"] = "Select a shipping option.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.AnonymousCheckoutNotAllowed"] = "Guest checkout is not allowed.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.Billing.InvalidEmail"] = "The billing address has no valid e-mail.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.Billing.NoAddress"] = "Select a billing address.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.CartIsEmpty"] = "The cart is empty.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.NoPaymentMethodSelected"] = "Select a payment method.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.Shipping.InvalidEmail"] = "The shipping address has no valid e-mail.",
            ["PhoneAndManualOrders.ManualOrder.Order.Warnings.Shipping.NoAddress"] = "Select a shipping address.",
            ["PhoneAndManualOrders.Orders.Shipping.NoSuitable"] = "No shipping option is available.",
            ["PhoneOrder.Warning.UnknownCalculateTOrderTotalOrPaymentMethodOrShippingAddress"] = "The order total cannot be calculated yet: check the payment method, shipping option and addresses.",
            ["PhoneOrders.Fields.Warning"] = "Phone orders are switched off in the plug-in's settings.",
            ["PhoneOrders.Products.Price.Incl"] = "Prices include tax",
            ["PhoneOrders.Products.Price.Excl"] = "Prices exclude tax",
            ["Plugins.MelveVo.PhoneAndManualOrders.Exceptions.NoPermission"] = "You have no permission to take phone orders.",
            ["Plugins.MelveVo.PhoneAndManualOrders.Order.NewCustomerGuestNotAllowed"] = "Guest customers are not allowed: guest checkout is off.",
            ["Plugins.MelveVo.PhoneAndManualOrders.Order.PickupInStoreShippingName"] = "Pickup at {0}",
            ["Plugins.MelveVo.PhoneAndManualOrders.Order.PickupPointNotAllowed"] = "Pickup in store is not allowed.",
            ["Plugins.MelveVo.PhoneAndManualOrders.PhoneOrders.Busy"] = "The order is being processed. Try again in a moment.",
            ["Plugins.MelveVo.PhoneAndManualOrders.Shipping.PickupPoint"] = "Pickup point: {0}",
            ["Plugins.MelveVo.PhoneAndManualOrders.Shipping.UnableMethod"] = "No shipping option could be calculated.",
            ["Plugins.MelveVo.PhoneAndManualOrders.Shipping.WrongCustomRate"] = "The shipping rate is not a valid amount.",
            ["Plugins.Misc.PhoneAndManualOrders.Fields.Guest"] = "Guest",
            ["Plugins.Misc.PhoneAndManualOrders.Fields.NotAvailable"] = "{0} is the primary currency",
            ["Plugins.Misc.PhoneAndManualOrders.Fields.Rate"] = "1 {1} = {2} {0}",
            ["Plugins.Misc.PhoneAndManualOrders.List.All"] = "All",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus.Draft"] = "Draft",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus.AwaitingPayment"] = "Awaiting payment",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus.Completed"] = "Completed",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus.Cancelled"] = "Cancelled",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderPaymentMode.PlaceOrder"] = "Placed by staff",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderPaymentMode.PaymentLink"] = "Payment link",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderPaymentMode.PayByAdmin"] = "Paid by staff",
            ["Plugins.Misc.PhoneAndManualOrders.PhoneOrderPaymentMode.PlacedByCustomer"] = "Placed by the customer",
            ["Plugins.Misc.PhoneAndManualOrders.Products.CustomerEntersPriceRange"] = "Enter a price from {0} to {1}.",
            ["Plugins.Misc.PhoneAndManualOrders.Products.QuantityAllowedHint"] = "Allowed quantities: {0}",
            ["Plugins.Misc.PhoneAndManualOrders.Products.QuantityMinimumHint"] = "Minimum quantity: {0}",
            ["Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.BackOrders"] = "Out of stock, back-orders allowed",
            ["Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.NoAvailable"] = "Out of stock",
            ["Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"] = "{0} in stock",
            ["Plugins.Misc.PhoneAndManualOrders.Totals.PricesExcludeTax"] = "Prices exclude tax",
            ["Plugins.Misc.PhoneAndManualOrders.Totals.PricesIncludeTax"] = "Prices include tax",
            ["ZENDATRA.PhoneAndManualOrders.PaymentLink.CartValidationFailed"] = "This order has changed since the link was sent. Please contact the store.",
            ["ZENDATRA.PhoneAndManualOrders.PaymentLink.Expired"] = "This payment link has expired.",
            ["ZENDATRA.PhoneAndManualOrders.PaymentLink.PaymentCreationInProgress"] = "The payment is being prepared. This page will refresh.",
            ["ZENDATRA.PhoneAndManualOrders.PaymentLink.ReferenceNotAvailable"] = "The payment could not be started. Please try again.",
            ["ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable"] = "This payment link is not available.",
            ["Admin.Misc.PhoneAndManualOrders.Payment.LinkExpires"] = "The link expires on {0}.",
            ["melvevo.plugin.misc.manualcreateorder.cost.shipping.hint"] = "Shipping after discounts: {0}",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.AsGuest"] = "As guest",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Company"] = "Company",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Email"] = "E-mail",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.FirstName"] = "First name",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.LastName"] = "Last name",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Customer.Fields.Phone"] = "Phone",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.List.SearchEmail"] = "Customer e-mail",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.List.SearchStatus"] = "Status",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Order.AdminComment"] = "Admin comment",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.Enabled"] = "Enabled",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.GoogleMapsApiKey"] = "Google Maps API key",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.GoogleMapsCountryRestriction"] = "Google Maps country restriction",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.DefaultCountry"] = "Default country",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowPriceOverride"] = "Allow price override",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowShippingRateOverride"] = "Allow shipping rate override",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowCustomShippingOption"] = "Allow custom shipping option",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowMarkAsPaid"] = "Allow mark as paid",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowPayByAdmin"] = "Allow pay by admin",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowChangeOrderDate"] = "Allow changing the order date",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PaymentLinkLifetimeHours"] = "Payment link lifetime (hours)",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PaymentLinkRequireLogin"] = "Payment link requires sign-in",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PhoneOrderOnlyPaymentMethods"] = "Phone-order-only payment methods",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.DraftLifetimeDays"] = "Draft lifetime (days)",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.SendWelcomeMessageToNewCustomer"] = "Send a welcome message to new customers",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.QuickSearchResults"] = "Quick search results",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.ShowProductPictures"] = "Show product pictures",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.showDebugInfo"] = "Write the debug log",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.StoreUrl"] = "Store URL",
            ["Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.SerialNumber"] = "Serial number",
        };

        /// <summary>
        /// Writes every dictionary entry in one call. Resources with an existing name get the new
        /// text and the rest are created. No language id is passed, so the platform applies the
        /// texts to all languages, and non-English languages show these English texts until they
        /// are translated. UpdateAsync reuses this method.
        /// </summary>
        public static async Task InstallAsync()
        {
            // The class is static, so the service is resolved here rather than injected; this
            // throws if the engine has not been initialized.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(_resources);
        }

        /// <summary>
        /// prefix is supplied by the caller and applied after the exact-key delete. The platform
        /// removes any resource whose name starts with it, including resources this class did not
        /// install, so a broad prefix deletes more than the plug-in's own texts.
        /// </summary>
        public static async Task UnInstallAsync(string prefix)
        {
            // One service instance serves both deletes.
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // Exact names go first, so keys that the prefix may not match are still removed, since
            // the dictionary mixes several leading segments.
            await localizationService.DeleteLocaleResourcesAsync(_resources.Keys.ToList());
            // Catches resources under the prefix that are not in the dictionary, such as ones
            // added outside this class.
            await localizationService.DeleteLocaleResourcesAsync(prefix);
        }

        /// <summary>
        /// Runs the same upsert as install. Changed texts overwrite the stored ones and new keys
        /// are added, while stored resources that are not in the dictionary are left untouched.
        /// </summary>
        public static async Task UpdateAsync()
        {
            await InstallAsync();
        }
    }
}
