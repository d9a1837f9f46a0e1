/*
 * Admin AJAX actions that edit the checkout side of an open phone order: addresses, shipping,
 * payment method, coupons and gift cards. Most actions pass a lambda to EditAsync, which checks
 * access, validates the customer, runs the lambda inside RunExclusiveAsync keyed by customer and
 * store, and returns refreshed content. The tuple the lambda returns is (errors, messages). Input
 * that needs no customer, such as address validation or rate parsing, is checked before EditAsync,
 * so bad input never enters the exclusive section. CalculateShipping repeats those checks itself
 * so it can put shipping messages into the refreshed content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Mvc.ModelBinding;
using Address = Nop.Core.Domain.Common.Address;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

/// <summary>
/// Represents the phone order controller
/// </summary>
public partial class PhoneOrderController : BaseAdminController
{
    #region Methods

    /// <summary>
    /// Validates the posted address and its custom attributes first. It then creates or updates the
    /// address and assigns it as billing or shipping inside EditAsync.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> AddressSave(PhoneOrderAddressModel model, IFormCollection form)
    {
        // Validator errors and attribute warnings are merged and de-duplicated, so a text reported
        // by both shows only once.
        var errors = new List<string>();

        var validationResult = await _addressValidator.ValidateAsync(model.Address);
        errors.AddRange(validationResult.Errors.Select(e => e.ErrorMessage));

        var customAttributes = await _addressAttributeParser.ParseCustomAddressAttributesAsync(form);

        errors.AddRange(await _addressAttributeParser.GetAttributeWarningsAsync(customAttributes));

        if (errors.Any())
            return ErrorJson(errors.Distinct().ToArray());

        return await EditAsync(model.CustomerId, async (customer, storeId) =>
        {
            // The lookup is scoped to this customer's id; an id of zero, or one not found for this
            // customer, goes to the insert branch.
            var address = model.Address.Id > 0 ? await _customerService.GetCustomerAddressAsync(customer.Id, model.Address.Id) : null;
            if (address == null)
            {
                address = model.Address.ToEntity<Address>();
                // Id is reset so the insert creates a new row instead of reusing the posted id.
                address.Id = 0;
                address.CustomAttributes = customAttributes;
                address.CreatedOnUtc = DateTime.UtcNow;

                // A zero country or state, such as the id 0 entry that GetStates offers when a
                // country has no states, is stored as null.
                if (address.CountryId == 0)
                    address.CountryId = null;

                if (address.StateProvinceId == 0)
                    address.StateProvinceId = null;

                await _addressService.InsertAddressAsync(address);
                await _customerService.InsertCustomerAddressAsync(customer, address);
            }
            else
            {
                address = model.Address.ToEntity(address);
                address.CustomAttributes = customAttributes;

                if (address.CountryId == 0)
                    address.CountryId = null;

                if (address.StateProvinceId == 0)
                    address.StateProvinceId = null;

                await _addressService.UpdateAddressAsync(address);

                // Only the update branch calls MarkOrderChangedAsync; a new address reaches the
                // order through the billing or shipping assignment below.
                await _phoneOrderProcessingService.MarkOrderChangedAsync(customer, storeId);
            }

            // Names are copied from the address only for a guest with neither a first nor a last
            // name saved. A registered customer makes hasFirstName true, and a guest with either
            // name set makes hasLastName true.
            var hasFirstName = !await _customerService.IsGuestAsync(customer) || !string.IsNullOrEmpty(await _genericAttributeService.GetCustomerFirstNameAsync(customer));
            var hasLastName = hasFirstName || !string.IsNullOrEmpty(await _genericAttributeService.GetCustomerLastNameAsync(customer));

            if (!hasLastName)
            {
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.FirstNameAttribute, address.FirstName);
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.LastNameAttribute, address.LastName);
            }

            // Any address type other than shipping, compared case-insensitively, is treated as
            // billing.
            if (string.Equals(model.AddressType, "shipping", StringComparison.InvariantCultureIgnoreCase))
            {
                await SaveShippingAddressAsync(customer, storeId, address.Id, true);
            }
            else
            {
                // This is read before the billing change. With billing 5 and shipping 5 (or no
                // shipping), saving billing 9 also moves shipping to 9; with shipping 7, shipping
                // stays 7.
                var shipToSameAddress = !customer.ShippingAddressId.HasValue || customer.ShippingAddressId == customer.BillingAddressId;
                await _phoneOrderProcessingService.SetBillingAddressAsync(customer, storeId, address.Id);

                if (shipToSameAddress)
                    await SaveShippingAddressAsync(customer, storeId, address.Id, true);
            }

            return NoMessages();
        }, true, false);
    }

    /// <summary>
    /// Returns the states of a country for a dropdown; a country id of zero or less gives no
    /// states.
    /// </summary>
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> GetStates(int countryId)
    {
        var states = countryId > 0 ?
            await _stateProvinceService.GetStateProvincesByCountryIdAsync(countryId) :
            new List<StateProvince>();
        var result = states
            .Select(s => new { id = s.Id, name = s.Name, abbreviation = s.Abbreviation })
            .ToList();

        // An empty list gets one entry with id 0 and a null abbreviation, so the list is never
        // empty; AddressSave stores that 0 as a null state.
        if (!result.Any())
            result.Add(new { id = 0, name = await GetResourceStringAsync("Admin.Address.OtherNonUS"), abbreviation = (string)null });

        return Json(result);
    }

    /// <summary>
    /// For a billing address type, shipToSameAddress also assigns the same address as shipping; a
    /// shipping type changes only shipping.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> SelectAddress(int customerId, string addressType, int addressId, bool shipToSameAddress)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            if (string.Equals(addressType, "shipping", StringComparison.InvariantCultureIgnoreCase))
            {
                await _phoneOrderProcessingService.SetShippingAddressAsync(customer, storeId, addressId);
            }
            else
            {
                await _phoneOrderProcessingService.SetBillingAddressAsync(customer, storeId, addressId);
                if (shipToSameAddress)
                    await _phoneOrderProcessingService.SetShippingAddressAsync(customer, storeId, addressId);
            }

            return NoMessages();
        }, true, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> ShipToSameAddress(int customerId)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            // Without a billing address nothing changes, but the content is still refreshed.
            if (customer.BillingAddressId.HasValue)
                await _phoneOrderProcessingService.SetShippingAddressAsync(customer, storeId, customer.BillingAddressId.Value);

            return NoMessages();
        }, true, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> SaveCheckoutAttributes(int customerId)
    {
        // The change itself is empty. The save happens because EditAsync calls
        // SaveCheckoutAttributesAsync inside the exclusive section before any change runs.
        return await EditAsync(customerId, (customer, storeId) => Task.FromResult(NoMessages()), false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> CalculateShipping(int customerId)
    {
        // Unlike EditAsync, this action passes shipping messages into the refreshed content and
        // does not call SaveCheckoutAttributesAsync.
        var accessError = await CheckAccessAsync();
        if (!string.IsNullOrEmpty(accessError))
            return ErrorJson(new[] { accessError });

        var (customer, error) = await ValidateCustomerAsync(customerId);
        // A null error, as for an id of zero or less, falls back to the invalid session text.
        if (customer == null)
            return ErrorJson(new[] { error ?? await GetResourceStringAsync("Admin.Orders.Draft.ErrorMessage.InvalidSession") });

        var store = await _storeContext.GetCurrentStoreAsync();

        try
        {
            var shippingMessages = new List<string>();
            // When RunExclusiveAsync returns false, the busy text is shown as an error instead of
            // the shipping messages.
            var canContinue = await _phoneOrderProcessingService.RunExclusiveAsync(customer.Id, store.Id, async () =>
            {
                // Order of steps: ensure the phone order exists, reset the addresses, then
                // calculate shipping.
                await _phoneOrderProcessingService.GetOrCreatePhoneOrderAsync(customer, store.Id);

                await ResetAddressesAsync(customer, store.Id);

                var (options, pickupPoints, errors) = await _phoneOrderProcessingService.CalculateShippingAsync(customer, store.Id);

                await LogDebugInfoAsync($"Customer {customerId}: Loaded {options.Count} shipping options and {pickupPoints.Count} pickup points. Errors: {string.Join("\r\n", errors)}");

                shippingMessages.AddRange(errors);

                // Shipping errors are passed on as messages. When there are no options, no pickup
                // points and no errors, a generic unable text is added so the list is never
                // silently empty.
                if (!options.Any() && !pickupPoints.Any() && !errors.Any())
                    shippingMessages.Add(await GetResourceStringAsync("Plugins.MelveVo.PhoneAndManualOrders.Shipping.UnableMethod"));
            });

            return canContinue ?
                await GetUpdatedContentOpenPhoneOrder(customer, shippingMessages, false, false, null, null) :
                await GetUpdatedContentOpenPhoneOrder(customer, null, false, false, new List<string> { await GetResourceStringAsync("Plugins.MelveVo.PhoneAndManualOrders.PhoneOrders.Busy") }, null);

        }
        catch (Exception exc)
        {
            // Any exception is logged and its message returned as the only error.
            await _logger.ErrorAsync("MelveVo.PhoneAndManualOrders: CalculateShipping has errors: " + exc.Message, exc);
            return ErrorJson(new[] { exc.Message });
        }
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> SelectShippingOption(int customerId, string name, string systemName, bool isPickupPoint, string pickupPointId, string customRate)
    {
        // Text that TryParseNullableDecimal rejects is refused before EditAsync runs.
        if (!TryParseNullableDecimal(customRate, out var customRateValue))
        {
            var errorMessage = await GetResourceStringAsync("Plugins.MelveVo.PhoneAndManualOrders.Shipping.WrongCustomRate");

            return ErrorJson(new[] { errorMessage });
        }

        return await EditAsync(customerId, async (customer, storeId) =>
        {
            // For a pickup point the custom rate is ignored; otherwise the parsed rate goes
            // through ConvertToPrimaryAsync. Warnings are returned as messages, not errors.
            var shippingWarnings = isPickupPoint
                ? await _phoneOrderProcessingService.SelectPickupPointAsync(customer, storeId, pickupPointId, systemName)
                : await _phoneOrderProcessingService.SelectShippingOptionAsync(customer, storeId, name, systemName, await _phoneOrderProcessingService.ConvertToPrimaryAsync(customer, storeId, customRateValue));

            return (new List<string>(), shippingWarnings);
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> SelectCustomShippingOption(int customerId, string name, string rate)
    {
        // Unlike SelectShippingOption, the rate is required here, so a null parse result is
        // refused too.
        if (!TryParseNullableDecimal(rate, out var rateValue) || !rateValue.HasValue)
        {
            var errorMessage = await GetResourceStringAsync("Plugins.MelveVo.PhoneAndManualOrders.Shipping.WrongCustomRate");

            return ErrorJson(new[] { errorMessage });
        }

        return await EditAsync(customerId, async (customer, storeId) =>
        {
            var rateInPrimary = await _phoneOrderProcessingService.ConvertToPrimaryAsync(customer, storeId, rateValue);

            // rateInPrimary.Value expects ConvertToPrimaryAsync to return a value for the non-null
            // rate.
            var shippingWarnings = await _phoneOrderProcessingService.SelectCustomShippingOptionAsync(customer, storeId, name, rateInPrimary.Value);

            return (new List<string>(), shippingWarnings);
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> SelectPaymentMethod(int customerId, string systemName)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            var paymentWarnings = await _phoneOrderProcessingService.SelectPaymentMethodAsync(customer, storeId, systemName);

            // Payment warnings go in the error slot, whereas shipping warnings go in the message
            // slot.
            return (paymentWarnings, new List<string>());
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> ApplyDiscountCoupon(int customerId, string couponCode)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            var (success, errors) = await _phoneOrderProcessingService.ApplyDiscountCouponAsync(customer, storeId, couponCode);

            // The service's list is shown as messages on success and as errors on failure.
            return success
                ? (new List<string>(), errors)
                : (errors, new List<string>());
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> RemoveDiscountCoupon(int customerId, string couponCode)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            await _phoneOrderProcessingService.RemoveDiscountCouponAsync(customer, storeId, couponCode);

            return NoMessages();
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> ApplyGiftCard(int customerId, string giftCardCouponCode)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            var (success, error) = await _phoneOrderProcessingService.ApplyGiftCardAsync(customer, storeId, giftCardCouponCode);

            // The single text from the service goes to messages on success and to errors on
            // failure.
            return success
                ? (new List<string> { }, new List<string> { error })
                : (new List<string> { error }, new List<string> { });
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public virtual async Task<IActionResult> RemoveGiftCard(int customerId, int giftCardId)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            await _phoneOrderProcessingService.RemoveGiftCardAsync(customer, storeId, giftCardId);

            return NoMessages();
        }, false, false);
    }

    #endregion
}
