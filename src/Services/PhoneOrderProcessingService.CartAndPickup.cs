/*
 * Handles cart edits and pickup selection for a phone order built for a customer. The two cart
 * methods pass their work through GetFormattedErrorsAsync wrapped around
 * RunAsCustomerKeepingPaymentMethodAsync and call the platform cart service, stopping on its
 * warnings. They then call ResetPhoneOrderAsync and finally set, sync or clear a per-item price
 * override through _phoneOrderService. SelectPickupPointAsync matches the requested point against
 * GetOfferedPickupPointsAsync and saves a pickup shipping option and the point as store-scoped
 * customer attributes, then likewise resets the phone order. Rule failures come back as lists of
 * warning strings.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Helpers;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Tax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Represents the phone-and-manual-order shopping cart processing service.
    /// </summary>
    public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
    {
        #region cart

        /// <summary>
        /// Adds a product to the shopping cart.
        /// </summary>
        /// <param name="customer">Customer.</param>
        /// <param name="product">Product.</param>
        /// <param name="attributesXml">Attributes in XML format.</param>
        /// <param name="customerEnteredPrice">Customer entered price.</param>
        /// <param name="rentalStartDate">Rental start date.</param>
        /// <param name="rentalEndDate">Rental end date.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="unitPrice">Unit price (excluding tax).</param>
        /// <param name="storeId">Store ID.</param>
        /// <returns>Warnings.</returns>
        public async Task<IList<string>> AddProductAsync(Customer customer, int storeId, Product product, string attributesXml,
            decimal customerEnteredPrice, DateTime? rentalStartDate, DateTime? rentalEndDate, int quantity, decimal? unitPrice)
        {
            // The cart work is a delegate run inside RunAsCustomerKeepingPaymentMethodAsync, which
            // is itself passed to GetFormattedErrorsAsync, so the inner lambda's list reaches the
            // caller through both wrappers.
            return await GetFormattedErrorsAsync(async () => await RunAsCustomerKeepingPaymentMethodAsync(customer, storeId, async () =>
            {
                // Finds any existing line for the same product, attributes, entered price and
                // rental dates before the add, so the code knows whether the add lands on a line
                // that already carries a price override.
                var shoppingCartItem = await _shoppingCartService.FindShoppingCartItemInTheCartAsync(await GetCartAsync(customer, storeId),
                    ShoppingCartType.ShoppingCart,
                    product, attributesXml, customerEnteredPrice, rentalStartDate, rentalEndDate);

                // Captured before AddToCartAsync changes the line, so an earlier override survives
                // a repeat add that gives no new price. Example: a line overridden to 8.00 is
                // added again with unitPrice null, so hadPriceOverride is true and
                // SyncPriceOverrideAsync runs below.
                var hadPriceOverride = shoppingCartItem != null && await _phoneOrderService.GetPriceOverrideAsync(shoppingCartItem) != null;

                // A quantity of zero or less is sent as 1. With addRequiredProducts true, the
                // platform also adds the products this one requires.
                var warnings = await _shoppingCartService.AddToCartAsync(
                    customer: customer,
                    product: product,
                    shoppingCartType: ShoppingCartType.ShoppingCart,
                    storeId: storeId,
                    attributesXml: attributesXml,
                    customerEnteredPrice: customerEnteredPrice,
                    rentalStartDate: rentalStartDate,
                    rentalEndDate: rentalEndDate,
                    quantity: quantity > 0 ? quantity : 1,
                    addRequiredProducts: true);

                // A non-empty list means the platform refused the add, so nothing is reset and no
                // override is written.
                if (warnings.Any())
                    return warnings;

                // Reached only after a successful add, once the cart has really changed.
                await ResetPhoneOrderAsync(customer, storeId);

                // An override is touched only when staff gave a price that settings allow, or when
                // the line already had an override. Example: unitPrice 12.50 with
                // AllowPriceOverride false on a new line skips the block and leaves the line
                // without an override.
                if ((unitPrice.HasValue && _settings.AllowPriceOverride) || hadPriceOverride)
                {
                    // Searched again because the first lookup is null for a new line, and the cart
                    // has changed since then.
                    shoppingCartItem = await _shoppingCartService.FindShoppingCartItemInTheCartAsync(await GetCartAsync(customer, storeId),
                        ShoppingCartType.ShoppingCart,
                        product, attributesXml, customerEnteredPrice, rentalStartDate, rentalEndDate);

                    if (shoppingCartItem != null)
                    {
                        //set the specified unit price
                        if (unitPrice.HasValue && _settings.AllowPriceOverride)
                        {
                            // A new allowed price wins; otherwise the existing override is synced
                            // rather than replaced.
                            await _phoneOrderService.SetPriceOverrideAsync(shoppingCartItem, unitPrice.Value);
                        }
                        //sync the price override
                        else
                            await _phoneOrderService.SyncPriceOverrideAsync(shoppingCartItem);
                    }
                }

                // The list is empty here, since a non-empty list returned earlier.
                return warnings;
            }));
        }

        /// <summary>
        /// Edits a product in the shopping cart.
        /// </summary>
        /// <param name="customer">Customer.</param>
        /// <param name="shoppingCartItemId">Shopping cart item identifier.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="resetUnitPrice">Whether to reset unit price</param>
        /// <param name="unitPrice">Unit price (excluding tax).</param>
        /// <param name="storeId">Store ID.</param>
        /// <returns>Warnings.</returns>
        public async Task<IList<string>> EditShoppingCartItemAsync(Customer customer, int shoppingCartItemId,
            int quantity, bool resetUnitPrice, decimal? unitPrice, int storeId)
        {
            return await GetFormattedErrorsAsync(async () => await RunAsCustomerKeepingPaymentMethodAsync(customer, storeId, async () =>
            {
                // Only this customer's cart for the given store is searched, so an id from another
                // cart is not matched.
                var shoppingCartItem = (await GetCartAsync(customer, storeId)).FirstOrDefault(sci => sci.Id == shoppingCartItemId);
                // An unknown id returns null rather than a warning list.
                if (shoppingCartItem is null)
                    return null;

                // Attributes, entered price and rental dates are passed back unchanged, so only
                // the quantity changes. The final true asks the platform to reset checkout data. A
                // quantity of zero or less removes the line, which is why the override step below
                // requires quantity > 0.
                var warnings = await _shoppingCartService.UpdateShoppingCartItemAsync(customer, shoppingCartItem.Id,
                    shoppingCartItem.AttributesXml, shoppingCartItem.CustomerEnteredPrice,
                    shoppingCartItem.RentalStartDateUtc, shoppingCartItem.RentalEndDateUtc, quantity, true);

                if (warnings.Any())
                    return warnings;

                // Called only once the platform has accepted the change.
                await ResetPhoneOrderAsync(customer, storeId);

                //update product
                var product = await _productService.GetProductByIdAsync(shoppingCartItem.ProductId);
                // If the product no longer exists, the warnings are returned without touching any
                // override.
                if (product is null)
                    return warnings;

                // && binds tighter than ||, so this reads quantity > 0 && ((price given &&
                // override allowed) || resetUnitPrice). Example: quantity 3 with unitPrice null
                // and resetUnitPrice true removes the override, while quantity 0 skips the block
                // entirely.
                if (quantity > 0 && (unitPrice.HasValue && _settings.AllowPriceOverride || resetUnitPrice))
                {
                    // Reloaded after the update so the override applies to the line's current
                    // state.
                    shoppingCartItem = (await GetCartAsync(customer, storeId)).FirstOrDefault(sci => sci.Id == shoppingCartItemId);
                    if (shoppingCartItem == null)
                        return warnings;

                    //set the specified unit price
                    if (unitPrice.HasValue && _settings.AllowPriceOverride)
                    {
                        // An allowed new price takes precedence when resetUnitPrice is also true;
                        // otherwise RemovePriceOverrideAsync clears the override by item id.
                        await _phoneOrderService.SetPriceOverrideAsync(shoppingCartItem, unitPrice.Value);
                    }
                    //reset the price override
                    else
                        await _phoneOrderService.RemovePriceOverrideAsync(shoppingCartItem.Id);
                }

                return warnings;
            }));
        }

        #endregion

        #region checkout

        /// <summary>
        /// Sets pickup in store option
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="pickupPointId">Pickup point identifier</param>
        /// <param name="providerSystemName">Provider system name</param>
        /// <param name="storeId">Store identifier</param>
        public async Task<IList<string>> SelectPickupPointAsync(Customer customer, int storeId, string pickupPointId,
            string providerSystemName)
        {
            // Unlike the cart methods, this work is not wrapped in
            // RunAsCustomerKeepingPaymentMethodAsync; it writes attributes for the passed customer
            // directly.
            return await GetFormattedErrorsAsync(async () =>
            {
                var warnings = new List<string>();

                // Only points offered for this customer and store are accepted. The id and the
                // provider system name both match case-insensitively, and a null provider name on
                // either side counts as an empty string. Example: id "A1" with a null provider
                // matches an offered point "a1" whose provider is null or empty.
                var pickupPoint = (await GetOfferedPickupPointsAsync(customer, storeId))
                    .FirstOrDefault(pp=> string.Equals(pp.Id, pickupPointId, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(pp.ProviderSystemName ?? string.Empty, providerSystemName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase));

                // The store-wide AllowPickupInStore setting is checked even for a matching point,
                // so turning it off refuses any pickup selection here.
                if (pickupPoint is null || !_shippingSettings.AllowPickupInStore)
                {
                    // Nothing is saved on refusal; only the single localized warning comes back.
                    warnings.Add(await GetLocaleResourceAsync(PluginLocalizationDefaults.PickupPointNotAllowedWarning));
                    return warnings;
                }

                //store pickup option
                var pickupInStoreShippingOption = new ShippingOption
                {
                    Name = string.Format(await GetLocaleResourceAsync(PluginLocalizationDefaults.PickupInStoreShippingName), pickupPoint.Name),
                    Rate = pickupPoint.PickupFee,
                    Description = pickupPoint.Description,
                    ShippingRateComputationMethodSystemName = pickupPoint.ProviderSystemName,
                    IsPickupInStore = true
                };

                // The option's name fills {0} of the installed "Pickup at {0}" text with the
                // point's name, and its rate is the point's pickup fee. The option and then the
                // point are saved per store under the platform's own customer attribute keys.
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedShippingOptionAttribute,
                    pickupInStoreShippingOption, storeId);
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedPickupPointAttribute,
                    pickupPoint, storeId);

                // Called last, after both attributes are saved.
                await ResetPhoneOrderAsync(customer, storeId);

                // An empty list means the pickup point was stored.
                return warnings;
            });
        }


        #endregion
    }
}
