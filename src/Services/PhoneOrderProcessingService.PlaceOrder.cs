/*
 * Turns a prepared phone order into a store order through nopCommerce's IOrderProcessingService,
 * then records the outcome on both the phone order and the new order. PlaceOrderAsync puts
 * per-request flags into HttpContext.Items and runs the cart, payment-request and order-GUID steps
 * inside _customerContextSwitcher.RunAsAsync for the given customer. A finally block removes those
 * flags whether placement succeeds, fails or throws. Only after a successful placement does it
 * complete the phone order, add staff notes through AddPlacedOrderNotesAsync, and optionally
 * back-date the order and mark it paid. SelectShippingOptionAsync is a separate entry point that
 * saves a chosen shipping option, with an optionally overridden rate, as the customer's selected
 * option.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
{
    #region PlaceOrderAsync

    /// <summary>
    /// Both phoneOrder and customer must be non-null. On failure, nopCommerce's result is returned
    /// unchanged. createdOnUtc back-dates the order and, when marked paid, its paid date.
    /// markAsPaid takes effect only under the conditions checked near the end.
    /// </summary>
    public async Task<PlaceOrderResult> PlaceOrderAsync(PhoneOrder phoneOrder, Customer customer, ProcessPaymentRequest? processPaymentRequest, bool enteredByAdmin, bool markAsPaid = false, DateTime? createdOnUtc = null)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);
        ArgumentNullException.ThrowIfNull(customer);

        var storeId = phoneOrder.StoreId;
        string priceChangesNote = null;

        await EnsureCustomerLanguageAsync(customer, storeId);

        // True for every mode except PlaceOrder, so PaymentLink and PayByAdmin both take the
        // currency steps here and inside the closure.
        var paidOnPaymentPage = phoneOrder.PaymentMode != PhoneOrderPaymentMode.PlaceOrder;
        if (paidOnPaymentPage)
            await EnsureCustomerCurrencyAsync(customer, storeId);

        var httpContext = _httpContextAccessor.HttpContext;
        // The date is stored together with the customer id. All three Items entries are removed
        // again in the finally block, so they last only for this placement.
        if (createdOnUtc.HasValue && httpContext is not null)
            httpContext.Items[PhoneAndManualOrdersDefaults.OrderCreatedOnUtcItemName] = (customer.Id, createdOnUtc.Value);

        if (httpContext is not null)
            httpContext.Items[PhoneAndManualOrdersDefaults.PlacingPhoneOrderItemName] = phoneOrder.Id;

        // The staff flag is set for PlaceOrder mode, or for any mode when enteredByAdmin is true.
        // For example, a PaymentLink order with enteredByAdmin false gets no flag.
        if (httpContext is not null && (phoneOrder.PaymentMode == PhoneOrderPaymentMode.PlaceOrder || enteredByAdmin))
            httpContext.Items[PhoneAndManualOrdersDefaults.OrderPlacedByStaffItemName] = true;

        PlaceOrderResult result;

        try
        {
            // The closure's return value becomes result. priceChangesNote is assigned inside the
            // closure and read after it returns.
            result = await _customerContextSwitcher.RunAsAsync(customer, async () =>
            {
                if (paidOnPaymentPage)
                    await UseOrderCurrencyInWorkContextAsync(customer, storeId);

                var cart = await GetCartAsync(customer, storeId);
                // Any() short-circuits, so an empty cart never reaches
                // IsPaymentWorkflowRequiredAsync. It then gets no payment method and no
                // price-changes note.
                var isPaymentWorkflowRequired = cart.Any() && await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart);

                if (cart.Any())
                    priceChangesNote = await PreparePriceChangesNoteAsync(customer, storeId, cart);

                // A request passed in by the caller is reused and changed in place: its store,
                // customer and payment method are overwritten. Any OrderGuid it already carries
                // survives unless a saved GUID replaces it below.
                var request = processPaymentRequest ?? new ProcessPaymentRequest();
                request.StoreId = storeId;
                request.CustomerId = customer.Id;
                // When no payment workflow is required, the method name is set to null rather than
                // keeping a value the caller may have supplied.
                request.PaymentMethodSystemName = isPaymentWorkflowRequired
                    ? await GetSelectedPaymentMethodAsync(customer, storeId)
                    : null;

                // A zero or negative interval turns GUID reuse off. Example: with an interval of
                // 180 seconds, a saved GUID generated 100 seconds ago is reused, while one
                // generated 200 seconds ago is ignored.
                if (_paymentSettings.RegenerateOrderGuidInterval > 0)
                {
                    var savedPaymentRequest = await GetPaymentRequestFromAttributesAsync(customer, storeId);

                    if (savedPaymentRequest != null && savedPaymentRequest.OrderGuidGeneratedOnUtc != null)
                    {
                        var seconds = (DateTime.UtcNow - savedPaymentRequest.OrderGuidGeneratedOnUtc.Value).TotalSeconds;

                        if (seconds < _paymentSettings.RegenerateOrderGuidInterval)
                        {
                            request.OrderGuid = savedPaymentRequest.OrderGuid;
                            request.OrderGuidGeneratedOnUtc = savedPaymentRequest.OrderGuidGeneratedOnUtc;
                        }
                    }
                }

                // A fresh GUID and timestamp are made only when neither the caller nor the saved
                // request provided one.
                if (request.OrderGuid == Guid.Empty)
                {
                    request.OrderGuid = Guid.NewGuid();
                    request.OrderGuidGeneratedOnUtc = DateTime.UtcNow;
                }

                // Only the store, customer, GUID and its generation time are saved, not the custom
                // values or other payment fields of request.
                await SaveProcessPaymentRequestAttributeAsync(customer, new ProcessPaymentRequest
                {
                    StoreId = storeId,
                    CustomerId = customer.Id,
                    OrderGuid = request.OrderGuid,
                    OrderGuidGeneratedOnUtc = request.OrderGuidGeneratedOnUtc
                }, storeId);

                // These two custom values are stripped before the request reaches nopCommerce, so
                // they are not passed on to the order.
                request.CustomValues.Remove(PhoneAndManualOrdersDefaults.PhoneOrderCustomValueName);
                request.CustomValues.Remove(PhoneAndManualOrdersDefaults.MotoCustomValueName);

                var placeOrderResult = await _orderProcessingService.PlaceOrderAsync(request);
                // The saved request is cleared only on success. A failed attempt therefore leaves
                // the GUID in place for the reuse check above.
                if (placeOrderResult.Success)
                    await SaveProcessPaymentRequestAttributeAsync(customer, null, storeId);

                return placeOrderResult;
            });
        }
        finally
        {
            // These removals run even when RunAsAsync throws, so the flags cannot reach later code
            // in the same request.
            httpContext?.Items.Remove(PhoneAndManualOrdersDefaults.OrderCreatedOnUtcItemName);
            httpContext?.Items.Remove(PhoneAndManualOrdersDefaults.PlacingPhoneOrderItemName);
            httpContext?.Items.Remove(PhoneAndManualOrdersDefaults.OrderPlacedByStaffItemName);
        }

        // A success without a PlacedOrder is treated like a failure here: the phone order is left
        // untouched.
        if (!result.Success || result.PlacedOrder is null)
            return result;

        var order = result.PlacedOrder;
        // The phone order is reloaded so the update is applied to the stored copy. If the lookup
        // returns null, the caller's instance is updated instead.
        var freshPhoneOrder = await _phoneOrderService.GetPhoneOrderByIdAsync(phoneOrder.Id);
        var placedPhoneOrder = freshPhoneOrder ?? phoneOrder;
        placedPhoneOrder.Status = PhoneOrderStatus.Completed;
        placedPhoneOrder.OrderId = order.Id;
        placedPhoneOrder.OrderTotal = order.OrderTotal;
        await _phoneOrderService.UpdatePhoneOrderAsync(placedPhoneOrder);

        await _phoneOrderService.RemovePriceOverridesByCustomerAsync(customer.Id, storeId);

        // Any mode other than PaymentLink and PayByAdmin, PlaceOrder included, gets the third
        // text.
        var paymentNote = placedPhoneOrder.PaymentMode switch
        {
            PhoneOrderPaymentMode.PaymentLink => "Вказано платіжне посилання",
            PhoneOrderPaymentMode.PayByAdmin => "Вказано оплату адміністратором",
            _ => "Вказано оплату при оформленні",
        };

        // These notes are written before any back-dating, so they carry the actual entry time.
        await AddPlacedOrderNotesAsync(placedPhoneOrder, order, paymentNote, priceChangesNote);

        // A second note is added only for back-dated orders. It shows the requested date in user
        // time and in UTC, plus the moment of entry in both forms.
        if (createdOnUtc.HasValue)
        {
            var createdByName = await GetCustomerInformativeStringAsync(placedPhoneOrder);

            var realDateNote = string.Empty;
            // This is an exact DateTime comparison. The order is updated and realDateNote filled
            // only when the stored creation time differs; otherwise the note ends with an empty
            // suffix.
            if (order.CreatedOnUtc != createdOnUtc.Value)
            {
                order.CreatedOnUtc = createdOnUtc.Value;
                await _orderService.UpdateOrderAsync(order);
                realDateNote = "Замовлено на іншу дату, не поточну – встановлено дату замовлення";
            }

            var enteredOnUtc = DateTime.UtcNow;
            var orderDate = await _dateTimeHelper.ConvertToUserTimeAsync(createdOnUtc.Value, DateTimeKind.Utc);
            var enteredOn = await _dateTimeHelper.ConvertToUserTimeAsync(enteredOnUtc, DateTimeKind.Utc);

            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = $"Створено менеджером/оператором з нагоди телефонного замовлення №{placedPhoneOrder.Id} – {FormatNoteDate(orderDate)} ({FormatNoteDate(createdOnUtc.Value)} ({createdByName}), введено - {FormatNoteDate(enteredOn)} ({FormatNoteDate(enteredOnUtc)})) {realDateNote}",
                DisplayToCustomer = false,
                CreatedOnUtc = enteredOnUtc
            });
        }

        // All four conditions must hold, so markAsPaid is ignored for PaymentLink or PayByAdmin
        // orders, when the setting is off, or when nopCommerce's CanMarkOrderAsPaid refuses.
        if (markAsPaid && _settings.AllowMarkAsPaid && placedPhoneOrder.PaymentMode == PhoneOrderPaymentMode.PlaceOrder && _orderProcessingService.CanMarkOrderAsPaid(order))
        {
            await _orderProcessingService.MarkOrderAsPaidAsync(order);
            // The paid date is moved to the back-dated creation time only if MarkOrderAsPaidAsync
            // actually set one.
            if (createdOnUtc.HasValue && order.PaidDateUtc.HasValue)
            {
                order.PaidDateUtc = createdOnUtc.Value;
                await _orderService.UpdateOrderAsync(order);
            }
        }

        return result;
    }

    /// <summary>
    /// Adds the standard notes to a placed order (entered-by and payment note, price changes note, admin comment).
    /// </summary>
    /// <param name="phoneOrder">Phone order.</param>
    /// <param name="order">Placed order.</param>
    /// <param name="paymentNote">Note about the selected payment mode.</param>
    /// <param name="priceChangesNote">Note about price overrides, or null.</param>
    public async Task AddPlacedOrderNotesAsync(PhoneOrder phoneOrder, Order order, string paymentNote, string? priceChangesNote)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);
        ArgumentNullException.ThrowIfNull(order);

        // Each note below takes its own DateTime.UtcNow, so their timestamps follow insertion
        // order.
        var createdByName = await GetCustomerInformativeStringAsync(phoneOrder);

        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = $"Створено менеджером/оператором з нагоди телефонного замовлення №{phoneOrder.Id} – {createdByName}, {paymentNote}".TrimEnd(),
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });

        // IsNullOrEmpty lets a whitespace-only price note through unchanged, whereas the admin
        // comment below is checked with IsNullOrWhiteSpace and trimmed.
        if (!string.IsNullOrEmpty(priceChangesNote))
        {
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = priceChangesNote,
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
        }

        if (!string.IsNullOrWhiteSpace(phoneOrder.AdminComment))
        {
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = phoneOrder.AdminComment.Trim(),
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
        }
    }

    /// <summary>
    /// Selects an offered shipping option by shipping method name and shipping rate computation method system name.
    /// </summary>
    /// <param name="customer">The customer to retrieve offered shipping options for.</param>
    /// <param name="storeId">The identifier of the store.</param>
    /// <param name="name">The shipping method name.</param>
    /// <param name="systemName">The shipping rate computation method system name.</param>
    /// <param name="customShippingTotal">The custom shipping rate, or null.</param>
    /// <returns>The list of warnings and notes.</returns>
    public async Task<IList<string>> SelectShippingOptionAsync(Customer customer, int storeId, string name, string? systemName, decimal? customShippingTotal)
    {
        var warnings = new List<string>();
        var shippingOptions = await GetOfferedShippingOptionsAsync(customer, storeId);
        // Names are compared case-insensitively with the invariant culture, and a null system name
        // on either side counts as an empty string. When several options match, the first offered
        // one wins.
        var foundSo = shippingOptions.FirstOrDefault(so =>
            string.Equals(so.Name, name, StringComparison.InvariantCultureIgnoreCase) &&
            string.Equals(so.ShippingRateComputationMethodSystemName ?? string.Empty, systemName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase));

        // With no match, the only entry returned is a localized warning, and nothing is saved or
        // reset.
        if (foundSo is null)
        {
            warnings.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.Orders.Shipping.NoSuitable"));

            return warnings;
        }

        // A new object is built so that overriding Rate below leaves the offered option itself
        // unchanged.
        var selectedOption = new ShippingOption
        {
            Name = foundSo.Name,
            Description = foundSo.Description,
            Rate = foundSo.Rate,
            ShippingRateComputationMethodSystemName = foundSo.ShippingRateComputationMethodSystemName,
            TransitDays = foundSo.TransitDays,
            IsPickupInStore = foundSo.IsPickupInStore
        };

        selectedOption.DisplayOrder = foundSo.DisplayOrder;

        // When AllowShippingRateOverride is off, customShippingTotal is silently ignored and the
        // offered rate is kept.
        if (customShippingTotal.HasValue && _settings.AllowShippingRateOverride)
        {
            var cart = await GetCartAsync(customer, storeId);
            // The note returned alongside the adjusted rate goes into the same list as warnings,
            // which the caller receives together.
            var (overriddenRate, priceOverrideNote) = await AdjustShippingAsync(cart, selectedOption.IsPickupInStore, customShippingTotal.Value, customer, storeId);

            selectedOption.Rate = overriddenRate;

            if (!string.IsNullOrEmpty(priceOverrideNote))
                warnings.Add(priceOverrideNote);
        }

        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, selectedOption, storeId);
        // Any previously selected pickup point is cleared, so only the shipping option stays
        // selected.
        await _genericAttributeService.SaveAttributeAsync<PickupPoint>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, null, storeId);

        // ResetPhoneOrderAsync runs after every successful selection, whether or not the rate was
        // overridden.
        await ResetPhoneOrderAsync(customer, storeId);

        return warnings;
    }

    #endregion
}
