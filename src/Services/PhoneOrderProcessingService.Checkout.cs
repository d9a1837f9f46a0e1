/*
 * Keeps a phone order's cart, addresses, checkout attributes, shipping choice and payment method
 * list in step with the storefront checkout for one customer and store. Most operations run inside
 * _customerContextSwitcher.RunAsAsync for the given customer. They read or write per-store generic
 * attributes on that customer: the checkout attribute XML, the offered shipping options and pickup
 * points, and the selected option and pickup point. CalculateShippingAsync stores what was
 * offered, and SelectOfferedShippingOptionAsync and SetPickupInStoreAsync accept only entries
 * found in that stored list, so shipping must be calculated first. Methods that change state the
 * order depends on finish with ResetPhoneOrderAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

/// <summary>
/// Builds and processes POS orders with full parity with the storefront checkout
/// for checkout attributes and shipping.
/// </summary>
public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
{
    #region Methods

    #region Shopping cart

    /// <inheritdoc />
    public async Task<IList<string>> EditCartItemAsync(Customer customer, int storeId, int shoppingCartItemId,
        int quantity, decimal? unitPrice, bool resetUnitPrice)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // The whole edit runs as the given customer, and the warnings from the cart service are
        // returned from inside that scope.
        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var cart = await GetCartAsync(customer, storeId);
            // shoppingCartItemId is first looked up as a cart item id; when no item in this
            // store's cart matches, the else branch below reuses the same number as a product id.
            var cartItem = cart.FirstOrDefault(item => item.Id == shoppingCartItemId);
            var errors = new List<string>();

            // Quantity zero means removal; when no cart item matched, nothing is deleted and the
            // id is not treated as a product, so the result is an empty list.
            if (quantity == 0)
            {
                //remove the cart item
                if (cartItem is not null && customer.Id > 0)
                    await _shoppingCartService.DeleteShoppingCartItemAsync(cartItem, ensureOnlyActiveCheckoutAttributes: true);

                return errors;
            }

            if (cartItem is not null)
            {
                var product = await _productService.GetProductByIdAsync(cartItem.ProductId);
                if (product is null)
                    return errors;

                // An update is sent only for a customer with a positive Id; otherwise the item is
                // left unchanged and no warning is added.
                if (customer.Id > 0)
                {
                    // The price argument resolves as resetUnitPrice ? 0 : (unitPrice ?? stored
                    // entered price); e.g. with reset false, unitPrice null and a stored entered
                    // price of 12.50, 12.50 is kept, while reset true sends 0 whatever unitPrice
                    // is. The existing attributes and rental dates are carried over unchanged.
                    errors.AddRange(await _shoppingCartService.UpdateShoppingCartItemAsync(customer,
                        cartItem.Id,
                        cartItem.AttributesXml ?? string.Empty,
                        resetUnitPrice ? decimal.Zero : unitPrice ?? cartItem.CustomerEnteredPrice,
                        cartItem.RentalStartDateUtc,
                        cartItem.RentalEndDateUtc,
                        quantity,
                        true));
                }
            }
            else
            {
                //the product is not yet in the cart: add it
                var product = await _productService.GetProductByIdAsync(shoppingCartItemId);
                // A number that matches neither a cart item nor a product is ignored silently,
                // with no warning.
                if (product is null)
                    return errors;

                // Adds to the regular shopping cart of the requested store with only the quantity
                // given; no attributes or price are passed here.
                var addToCartWarnings = await _shoppingCartService.AddToCartAsync(customer,
                    product, ShoppingCartType.ShoppingCart,
                    storeId, quantity: quantity);

                errors.AddRange(addToCartWarnings);
            }

            return errors;
        });
    }

    /// <inheritdoc />
    public async Task RemoveCartItemAsync(Customer customer, int storeId, int shoppingCartItemId)
    {
        // Removal is passed on as quantity zero, with no unit price and no price reset.
        await UpdateCartItemAsync(customer, storeId, shoppingCartItemId, 0, null, false);
    }

    /// <inheritdoc />
    public async Task<(IList<string> Errors, IDictionary<int, IList<string>> Warnings)> GetCartWarningsAsync(
        Customer customer, int storeId, IList<ShoppingCartItem> cart)
    {
        var itemWarnings = new Dictionary<int, IList<string>>();
        // A null or empty cart returns empty results without entering the customer context or
        // reading attributes.
        if (cart is null || !cart.Any())
            return (new List<string>(), itemWarnings);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            // The cart-level check validates the stored checkout attribute XML, so attributes
            // saved by SaveCheckoutAttributesAsync feed these warnings.
            var checkoutAttributesXml = await _genericAttributeService
                .GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);

            //cart level warnings (rental issues, attribute conditions, attributes completeness)
            var cartWarnings = await _shoppingCartService.GetShoppingCartWarningsAsync(cart, checkoutAttributesXml, true);

            //item level warnings
            foreach (var sci in cart)
            {
                var product = await _productService.GetProductByIdAsync(sci.ProductId);
                // Items whose product can no longer be loaded are skipped and get no warning
                // entry.
                if (product is null)
                    continue;

                var warnings = await _shoppingCartService.GetShoppingCartItemWarningsAsync(customer,
                    sci.ShoppingCartType,
                    product,
                    storeId,
                    sci.AttributesXml,
                    sci.CustomerEnteredPrice,
                    sci.RentalStartDateUtc,
                    sci.RentalEndDateUtc,
                    sci.Quantity,
                    false,
                    sci.Id,
                    true,
                    true,
                    true,
                    true,
                    true);

                // Only items with at least one warning appear in the dictionary, keyed by shopping
                // cart item Id, so an empty dictionary means every checked item passed.
                if (warnings.Any())
                    itemWarnings[sci.Id] = warnings;
            }

            return (cartWarnings, itemWarnings);
        });
    }

    #endregion

    #region Addresses

    /// <inheritdoc />
    public async Task SetBillingAddressAsync(Customer customer, int storeId, int addressId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // The lookup is scoped to the customer's own id, so an address id that is not among this
        // customer's addresses yields null and the call does nothing.
        var address = await _customerService.GetCustomerAddressAsync(customer.Id, addressId);
        // Choosing the address that is already set returns early, which skips both the save and
        // the order reset.
        if (address is null || customer.BillingAddressId == address.Id)
            return;

        customer.BillingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);

        // Any actual billing change resets the phone order so that its derived state is rebuilt
        // from the new address.
        await ResetPhoneOrderAsync(customer, storeId);
    }

    /// <inheritdoc />
    public async Task SetShippingAddressAsync(Customer customer, int storeId, int addressId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var address = await _customerService.GetCustomerAddressAsync(customer.Id, addressId);
        // The same ownership lookup and no-change guard apply as in the billing setter.
        if (address is null || customer.ShippingAddressId == address.Id)
            return;

        customer.ShippingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);

        //the previously offered/selected shipping options and pickup points are no longer valid
        await _customerService.ResetCheckoutDataAsync(customer, storeId, false, false, false, true, false);
        // The plugin keeps offered pickup points under its own key, so that list is cleared here
        // as well; SetPickupInStoreAsync then accepts nothing until shipping is recalculated.
        await _genericAttributeService.SaveAttributeAsync<string>(customer, PhoneAndManualOrdersDefaults.OfferedPickupPointsAttribute,
            null, storeId);

        await ResetPhoneOrderAsync(customer, storeId);
    }

    #endregion

    #region Checkout attributes

    /// <inheritdoc />
    public async Task SaveCheckoutAttributesAsync(Customer customer, int storeId, IFormCollection form)
    {
        ArgumentNullException.ThrowIfNull(customer);
        ArgumentNullException.ThrowIfNull(form);

        // The cart decides which attribute set is read: only a non-empty cart that needs no
        // shipping excludes shippable attributes, and an empty cart gets all of them.
        var cart = await GetCartAsync(customer, storeId);
        var attributesXml = string.Empty;

        var excludeShippableAttributes = cart.Any() && !await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart);
        var checkoutAttributes = await _checkoutAttributeService
            .GetAllCheckoutAttributesAsync(storeId, excludeShippableAttributes);

        //gather the attributes from the submitted form
        foreach (var attribute in checkoutAttributes)
        {
            // Form field names are built from the attribute id through the core control name
            // pattern; Datepicker adds _year, _month and _day suffixes to that name.
            var controlId = string.Format(NopCatalogDefaults.CheckoutAttributeControlName, attribute.Id);
            switch (attribute.AttributeControlType)
            {
                case AttributeControlType.DropdownList:
                case AttributeControlType.RadioList:
                case AttributeControlType.ColorSquares:
                case AttributeControlType.ImageSquares:
                    // Only a value that parses as a positive integer is stored, so an empty,
                    // non-numeric or "0" selection leaves the attribute out.
                    if (!StringValues.IsNullOrEmpty(form[controlId]) &&
                        int.TryParse(form[controlId], out var selectedValueId) && selectedValueId > 0)
                        attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                            attribute, selectedValueId.ToString());

                    break;

                case AttributeControlType.Checkboxes:
                    var cblAttributes = form[controlId];
                    if (!StringValues.IsNullOrEmpty(cblAttributes))
                    {
                        // Checkbox values arrive as one comma-joined string; e.g. "3,,7" gives 3
                        // and 7, each added as a separate value of the same attribute. Empty parts
                        // are dropped, and non-positive or non-numeric parts are ignored.
                        foreach (var item in cblAttributes.ToString().Split(_checkboxValueSeparators, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (int.TryParse(item, out var selectedAttributeId) && selectedAttributeId > 0)
                                attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                                    attribute, selectedAttributeId.ToString());
                        }
                    }

                    break;

                case AttributeControlType.ReadonlyCheckboxes:
                    //load read-only (already server-side selected) values
                    var attributeValues = await _checkoutAttributeService.GetCheckoutAttributeValuesAsync(attribute.Id);
                    // Read-only checkboxes ignore the form entirely and take every pre-selected
                    // value from the database, so the submitted form cannot change them.
                    foreach (var selectedAttributeId in attributeValues
                        .Where(v => v.IsPreSelected)
                        .Select(v => v.Id)
                        .ToList())
                    {
                        attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                            attribute, selectedAttributeId.ToString());
                    }

                    break;

                case AttributeControlType.TextBox:
                case AttributeControlType.MultilineTextbox:
                    if (!StringValues.IsNullOrEmpty(form[controlId]))
                    {
                        // Text is trimmed, so whitespace-only input is treated as no value.
                        var enteredText = form[controlId].ToString().Trim();
                        if (!string.IsNullOrEmpty(enteredText))
                            attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                                attribute, enteredText);
                    }

                    break;

                case AttributeControlType.Datepicker:
                    DateTime? selectedDate = null;
                    try
                    {
                        // A missing or non-numeric part, or an impossible date such as month 13,
                        // throws and is swallowed, leaving the attribute unset.
                        selectedDate = new DateTime(int.Parse(form[controlId + "_year"]),
                            int.Parse(form[controlId + "_month"]), int.Parse(form[controlId + "_day"]));
                    }
                    catch
                    {
                        //ignored: invalid date
                    }

                    // The date is stored as text in the current culture's long date pattern, not
                    // as a numeric value.
                    if (selectedDate.HasValue)
                        attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                            attribute, selectedDate.Value.ToString("D"));

                    break;
                case AttributeControlType.FileUpload:
                    // The parse result is not checked here; the attribute is added only when a
                    // download is actually found for the resulting guid, and then the download's
                    // own guid is stored.
                    Guid.TryParse(form[controlId], out var downloadGuid);
                    var download = await _downloadService.GetDownloadByGuidAsync(downloadGuid);
                    if (download is not null)
                        attributesXml = _checkoutAttributeParser.AddCheckoutAttribute(attributesXml,
                            attribute, download.DownloadGuid.ToString());

                    break;
            }
        }

        //validate conditional attributes (only the visible ones are valid)
        foreach (var attribute in checkoutAttributes)
        {
            // This second pass runs after all values are gathered because a condition depends on
            // other attributes' selections; a null result means the attribute has no condition, so
            // it is kept.
            var conditionMet = await _checkoutAttributeParser.IsConditionMetAsync(attribute, attributesXml);
            if (conditionMet.HasValue && !conditionMet.Value)
                attributesXml = _checkoutAttributeParser.RemoveCheckoutAttribute(attributesXml, attribute);
        }

        // A missing stored value counts as empty, so saving an empty selection over no stored
        // value is not a change.
        var existingAttributesXml = await _genericAttributeService
            .GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId) ?? string.Empty;

        //save checkout attributes only when there are changes
        if (!string.Equals(existingAttributesXml, attributesXml ?? string.Empty, StringComparison.Ordinal))
        {
            // The ordinal comparison guards both the write and the reset, so resubmitting an
            // identical form does not reset the phone order.
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.CheckoutAttributes,
                attributesXml,
                storeId);

            await ResetPhoneOrderAsync(customer, storeId);
        }
    }

    /// <inheritdoc />
    public async Task<IList<int>> GetHiddenCheckoutAttributeIdsAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // The attribute set is chosen with the same cart rule as SaveCheckoutAttributesAsync, so
        // the hidden ids line up with the saved attributes.
        var cart = await GetCartAsync(customer, storeId);
        var excludeShippableAttributes = cart.Any() && !await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart);
        var checkoutAttributes = await _checkoutAttributeService
            .GetAllCheckoutAttributesAsync(storeId, excludeShippableAttributes);

        var attributesXml = await _genericAttributeService
            .GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);

        var hiddenIds = new List<int>();
        foreach (var attribute in checkoutAttributes)
        {
            // Conditions are checked against the stored XML, not form input, so the result
            // reflects the last save; an attribute without a condition is never reported as
            // hidden.
            var conditionMet = await _checkoutAttributeParser.IsConditionMetAsync(attribute, attributesXml);
            if (conditionMet.HasValue && !conditionMet.Value)
                hiddenIds.Add(attribute.Id);
        }

        return hiddenIds;
    }

    #endregion

    #region Shipping and payment

    /// <inheritdoc />
    public async Task<(IList<ShippingOption> ShippingOptions, IList<PickupPoint> PickupPoints, IList<string> Warnings)> CalculateShippingAsync(
        Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var shippingOptions = new List<ShippingOption>();
            var pickupPoints = new List<PickupPoint>();
            var errors = new List<string>();

            var cart = await GetCartAsync(customer, storeId);
            // When the cart is empty or nothing needs shipping, the method returns before the
            // offered lists are saved, so previously stored offers stay in place.
            if (!cart.Any() || !await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart))
                return (shippingOptions, pickupPoints, errors);

            //pickup points
            if (_shippingSettings.AllowPickupInStore)
            {
                // Pickup points are looked up by the billing address id, falling back to the
                // shipping address, and to 0 when the customer has neither.
                var pickupPointsResponse = await _shippingService
                    .GetPickupPointsAsync((await _customerService.GetCustomerBillingAddressAsync(customer) ?? await _customerService.GetCustomerShippingAddressAsync(customer))?.Id ?? 0,
                        customer, null, storeId);
                // A failed pickup lookup adds its errors but does not stop the shipping option
                // lookup below.
                if (pickupPointsResponse.Success)
                    pickupPoints.AddRange(pickupPointsResponse.PickupPoints);
                else
                    errors.AddRange(pickupPointsResponse.Errors);
            }

            //shipping options for the customer's shipping address
            var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
            if (shippingAddress is null)
            {
                // A missing shipping address is reported only when no pickup point was found,
                // because pickup alone can still complete the order.
                if (!pickupPoints.Any())
                    errors.Add(await GetLocaleResourceAsync("Checkout.ShippingAddress.NotProvided"));
            }
            else
            {
                var shippingOptionsResponse = await _shippingService.GetShippingOptionsAsync(cart,
                    shippingAddress, customer, string.Empty, storeId);

                // Provider errors are collected rather than thrown, so the caller gets whichever
                // options, pickup points and errors were produced.
                if (shippingOptionsResponse.Success)
                    shippingOptions.AddRange(shippingOptionsResponse.ShippingOptions);
                else
                    errors.AddRange(shippingOptionsResponse.Errors);
            }

            //offered shipping options / pickup points are remembered for later selection
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.OfferedShippingOptionsAttribute,
                shippingOptions,
                storeId);
            // Pickup points are stored as a JSON string, or as null when none were found, which
            // clears any earlier list.
            await _genericAttributeService.SaveAttributeAsync(customer,
                PhoneAndManualOrdersDefaults.OfferedPickupPointsAttribute,
                pickupPoints.Any() ? JsonConvert.SerializeObject(pickupPoints) : null,
                storeId);

            return (shippingOptions, pickupPoints, errors);
        });
    }

    /// <inheritdoc />
    public async Task<IList<ShippingOption>> GetOfferedShippingOptionsAsync(Customer customer, int storeId)
    {
        // A customer with no stored offers gets a new empty list, never null.
        return await _genericAttributeService.GetAttributeAsync<List<ShippingOption>>(customer,
            NopCustomerDefaults.OfferedShippingOptionsAttribute, storeId) ?? new List<ShippingOption>();
    }

    /// <inheritdoc />
    public async Task<ShippingOption> GetSelectedShippingOptionAsync(Customer customer, int storeId)
    {
        // Returns null when nothing has been selected for this store.
        return await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer,
            NopCustomerDefaults.SelectedShippingOptionAttribute, storeId);
    }

    /// <inheritdoc />
    public async Task<IList<string>> SelectOfferedShippingOptionAsync(Customer customer, int storeId, string name,
        string systemName, decimal? customShippingTotal)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var warnings = new List<string>();

            //reject options that were not offered to the customer
            var offeredShippingOptions = await GetOfferedShippingOptionsAsync(customer, storeId);
            // A choice is accepted only if both its name and system name exactly match an offered
            // entry, so shipping must have been calculated for this store first.
            if (!offeredShippingOptions.Any(option => option.Name == name && option.ShippingRateComputationMethodSystemName == systemName))
            {
                warnings.Add(await GetLocaleResourceAsync("Checkout.ShippingOptionCouldNotBeLoaded"));
                return warnings;
            }

            // First cannot throw here, because the Any check above already found a match.
            var selectedOption = offeredShippingOptions
                .First(option => option.Name == name && option.ShippingRateComputationMethodSystemName == systemName);

            decimal? appliedRate = null;
            // A custom total replaces the offered rate only when the plugin setting allows custom
            // shipping.
            if (customShippingTotal.HasValue)
            {
                //double check that the user is allowed to set a custom shipping total
                if (!_settings.AllowCustomShippingOption)
                    return warnings;

                var (priceValue, getTotalWarning) = await AdjustShippingAsync(
                    await GetCartAsync(customer, storeId), false, customShippingTotal.Value, customer, storeId);

                if (!string.IsNullOrEmpty(getTotalWarning))
                    warnings.Add(getTotalWarning);

                // The amount returned by AdjustShippingAsync becomes the rate, not the raw
                // customShippingTotal.
                appliedRate = priceValue;
            }

            // A new option is built rather than storing the offered one; it keeps the system name
            // but takes the trimmed name and the resolved rate.
            var selectedShippingOption = new ShippingOption
            {
                Name = name.Trim(),
                Rate = appliedRate ?? selectedOption.Rate,
                ShippingRateComputationMethodSystemName = systemName
            };

            //save the selected shipping method
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.SelectedShippingOptionAttribute,
                selectedShippingOption,
                storeId);

            //selecting a regular shipping option resets an in-store pickup selection
            await _genericAttributeService.SaveAttributeAsync<PickupPoint>(customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                null,
                storeId);

            await ResetPhoneOrderAsync(customer, storeId);

            return warnings;
        });
    }

    /// <summary>
    /// Stores a manually entered (custom) shipping option.
    /// </summary>
    /// <param name="customer">Customer</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="name">Shipping method name (or title)</param>
    /// <param name="shippingTotal">Shipping total</param>
    /// <returns>Warnings</returns>
    public async Task<IList<string>> SelectCustomShippingOptionAsync(Customer customer, int storeId,
        string name, decimal shippingTotal)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var warnings = new List<string>();
            if (!_settings.AllowCustomShippingOption)
                return warnings;

            // A blank name falls back to the localized "Admin.Common.Other" text.
            if (string.IsNullOrWhiteSpace(name))
                name = await GetLocaleResourceAsync("Admin.Common.Other");

            var cart = await GetCartAsync(customer, storeId);
            // Unlike offered options, this rate is not checked against any calculated offer; only
            // AdjustShippingAsync shapes the amount.
            var (priceValue, totalWarning) = await AdjustShippingAsync(cart, false, shippingTotal, customer, storeId);
            if (!string.IsNullOrEmpty(totalWarning))
                warnings.Add(totalWarning);

            // An empty system name sets this option apart from provider-computed options.
            var selectedShippingOption = new ShippingOption
            {
                Name = name.Trim(),
                Rate = priceValue,
                ShippingRateComputationMethodSystemName = string.Empty
            };

            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.SelectedShippingOptionAttribute,
                selectedShippingOption,
                storeId);

            // Clearing the pickup point keeps a manual shipping choice from being paired with an
            // earlier in-store pickup.
            await _genericAttributeService.SaveAttributeAsync<PickupPoint>(customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                null,
                storeId);

            await ResetPhoneOrderAsync(customer, storeId);

            return warnings;
        });
    }

    /// <inheritdoc />
    public async Task<IList<string>> SetPickupInStoreAsync(Customer customer, int storeId,
        string pickupPointId, string providerSystemName)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var warnings = new List<string>();

            //reject pickup points that were not offered to the customer
            var offeredPickupPoints = await GetOfferedPickupPointsAsync(customer, storeId);

            // Both the point id and the provider system name must match an entry stored by
            // CalculateShippingAsync.
            var pickupPoint = offeredPickupPoints
                .FirstOrDefault(point => point.Id == pickupPointId && point.ProviderSystemName == providerSystemName);
            if (pickupPoint is null)
            {
                warnings.Add(await GetLocaleResourceAsync("Checkout.ShippingOptionCouldNotBeLoaded"));
                return warnings;
            }

            // The pickup point's fee becomes the shipping rate, and IsPickupInStore marks the
            // option as a pickup.
            var selectedShippingOption = new ShippingOption
            {
                Name = pickupPoint.Name,
                Rate = pickupPoint.PickupFee,
                ShippingRateComputationMethodSystemName = pickupPoint.ProviderSystemName,
                IsPickupInStore = true
            };

            //save the selected shipping method and pickup point
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.SelectedShippingOptionAttribute,
                selectedShippingOption,
                storeId);

            // Saving the point alongside the option keeps the two selections consistent.
            await _genericAttributeService.SaveAttributeAsync(customer,
                NopCustomerDefaults.SelectedPickupPointAttribute,
                pickupPoint,
                storeId);

            await ResetPhoneOrderAsync(customer, storeId);

            return warnings;
        });
    }

    /// <inheritdoc />
    public async Task<IList<IPaymentMethod>> GetPaymentMethodsAsync(Customer customer, int storeId,
        IList<ShoppingCartItem> cart)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            // Zero means no country filter; it is used when country fields are disabled or when
            // the billing address is missing or has no country.
            var filterByCountryId = 0;
            if (_addressSettings.CountryEnabled)
            {
                var address = await _customerService.GetCustomerBillingAddressAsync(customer);
                filterByCountryId = address?.CountryId ?? 0;
            }

            // A null or empty cart is treated as non-recurring.
            var isRecurring = cart is not null && cart.Any() && await _shoppingCartService.ShoppingCartIsRecurringAsync(cart);

            var result = new List<IPaymentMethod>();
            foreach (var paymentMethod in await _paymentPluginManager.LoadActivePluginsAsync(customer, storeId, filterByCountryId))
            {
                // Only standard and redirection payment types are offered; any other type is
                // skipped.
                if (paymentMethod.PaymentMethodType != PaymentMethodType.Standard &&
                    paymentMethod.PaymentMethodType != PaymentMethodType.Redirection)
                    continue;

                // A recurring cart drops methods whose recurring support is NotSupported.
                if (isRecurring && paymentMethod.RecurringPaymentType == RecurringPaymentType.NotSupported)
                    continue;

                // A null cart is passed as an empty list; an exception from the plugin is
                // swallowed, so the method stays in the list.
                try
                {
                    //payment methods hidden for this cart are excluded
                    if (await paymentMethod.HidePaymentMethodAsync(cart ?? new List<ShoppingCartItem>()))
                        continue;
                }
                catch
                {
                    //a failing visibility check keeps the payment method visible
                }

                result.Add(paymentMethod);
            }

            return result;
        });
    }

    #endregion

    #endregion
}
