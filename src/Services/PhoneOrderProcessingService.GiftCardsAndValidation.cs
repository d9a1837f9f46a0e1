/*
 * Applies and removes gift card codes, turns reward point use on or off, and checks whether a
 * manual order is ready to be placed, each for one customer and store. Every method that changes
 * what the customer will pay ends with ResetPhoneOrderAsync, which moves an open phone order that
 * is awaiting payment back to the draft state. ValidateOrderAsync runs as the customer through the
 * context switcher. It collects localized warnings for the account, cart, addresses, shipping and
 * payment instead of stopping at the first one, and an empty list means the order may go ahead.
 */
using System.Collections;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{ 
    /// <summary>
    /// Represents the life way of the phone order processing
    /// </summary>
    public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
    {
        #region Methods

        /// <summary>
        /// Applies the giftcard for a specified customer and store
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="giftCardCouponCode">Giftcard coupon code</param>
        /// <returns>If not error so returns true and empty string, and if error returns false and error message</returns>
        public async Task<(bool Applied, string Error)> ApplyGiftCardAsync(Customer customer, int storeId,
            string giftCardCouponCode)
        {
            // A null customer throws here, before any lookup or attribute write happens.
            ArgumentNullException.ThrowIfNull(customer);

            // Surrounding whitespace is trimmed, so " ABC " is looked up as "ABC". A null code
            // stays null and is caught by the next check.
            giftCardCouponCode = giftCardCouponCode?.Trim();

            if (string.IsNullOrEmpty(giftCardCouponCode))
            {
                // A missing code gets the same "enter code" message as an unknown or invalid card
                // further down.
                var resultMessage = await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.EnterCode");
                return (false, resultMessage);
            }

            var cart = await GetCartAsync(customer, storeId);
            // Gift cards are refused for recurring carts, and no coupon code is stored for them.
            if (await _shoppingCartService.ShoppingCartIsRecurringAsync(cart))
            {
                var resultMessage =
                    await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.DontWorkWithAutoship");
                return (false, resultMessage);
            }

            // The code is used as a filter and only the first page of size 1 is read, so only one
            // card is checked even if several share the code.
            var giftCard = (await _giftCardService.GetAllGiftCardsAsync(giftCardCouponCode: giftCardCouponCode, pageIndex: 0, pageSize: 1))
                .FirstOrDefault();

            // Both an unknown code and a card that IsGiftCardValidAsync rejects return the same
            // message.
            if (giftCard is null || !await _giftCardService.IsGiftCardValidAsync(giftCard))
            {
                var resultMessage = await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.EnterCode");
                return (false, resultMessage);
            }

            // The code is written to the customer only after every check has passed, and the phone
            // order is then reset so its payment state matches the new total.
            await _customerService.ApplyGiftCardCouponCodeAsync(customer, giftCardCouponCode);
            await ResetPhoneOrderAsync(customer, storeId);

            var message = await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.ApplyGiftCardCoupon.MessageSuccess");
            return (true, message);
        }

        /// <summary>
        /// Removes a gift card from the customer by looking up the card's coupon code from its id.
        /// An unknown id returns without changing anything and without resetting the phone order.
        /// </summary>
        public async Task RemoveGiftCardAsync(Customer customer, int storeId, int giftCardId)
        {
            ArgumentNullException.ThrowIfNull(customer);

            var giftCard = await _giftCardService.GetGiftCardByIdAsync(giftCardId);
            if (giftCard is null)
                return;

            // The customer record holds coupon codes, not card ids, which is why the card is
            // loaded first.
            await _customerService.RemoveGiftCardCouponCodeAsync(customer, giftCard.GiftCardCouponCode);
            await ResetPhoneOrderAsync(customer, storeId);
        }

        /// <summary>
        /// Sets whether to use reward points during checkout process
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="useRewardPoints">Whether to use reward points</param>
        public async Task SetUseRewardPointsAsync(Customer customer, int storeId, bool useRewardPoints)
        {
            ArgumentNullException.ThrowIfNull(customer);

            // The flag is stored per store, so turning it on for one store leaves the customer's
            // other stores unchanged.
            await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.UseRewardPointsDuringCheckoutAttribute, useRewardPoints, storeId);
            await ResetPhoneOrderAsync(customer, storeId);
        }

        /// <summary>
        /// Validate the manual order for a specified customer and store
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="paymentMethodRequired">Set to false to "skip" validation of required payment method; otherwise, set to true</param>
        /// <returns>List of validation warnings</returns>
        public async Task<IList<string>> ValidateOrderAsync(Customer customer, int storeId, bool paymentMethodRequired = true)
        {
            ArgumentNullException.ThrowIfNull(customer);

            // The whole check runs as the customer, so the cart and the helpers read that
            // customer's data. Empty and whitespace messages and duplicates are removed just
            // before the list is returned.
            return await _customerContextSwitcher.RunAsAsync<IList<string>>(customer, async () =>
            {
                //result warnings array
                var errors = new List<string>();

                // Guests get this warning only when the order settings forbid anonymous checkout.
                if (await _customerService.IsGuestAsync(customer, true) && !_orderSettings.AnonymousCheckoutAllowed)
                    errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.AnonymousCheckoutNotAllowed"));

                //cart
                var cart = await GetCartAsync(customer, storeId);

                // An empty cart returns only the warnings gathered so far, skipping the address,
                // shipping and payment checks because they all depend on cart contents.
                if (!cart.Any())
                {
                    errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.CartIsEmpty"));
                    return errors;
                }

                // Item warnings come back grouped per cart item, and SelectMany flattens every
                // group into the single list.
                var (cartErrors, itemWarnings) = await GetCartWarningsAsync(customer, storeId, cart);

                errors.AddRange(cartErrors);
                errors.AddRange(itemWarnings.SelectMany(w => w.Value));

                // Add Billing address warning
                var customerBillingAddress = await _customerService.GetCustomerBillingAddressAsync(customer);
                // The billing address must exist and carry an email that CommonHelper accepts, and
                // each case has its own message.
                if (customerBillingAddress is null)
                    errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.Billing.NoAddress"));
                else if (!CommonHelper.IsValidEmail(customerBillingAddress.Email))
                {
                    errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.Billing.InvalidEmail"));
                }

                // Shipping checks run only for carts that need shipping, so a cart with only
                // non-shipped items skips both the shipping option and the shipping address
                // checks.
                if (await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart))
                {
                    //check whether selected shipping method active
                    if (await GetSelectedShippingOptionAsync(customer, storeId) is null)
                        errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.NoShippingOptionSelected"));

                    //shipping address is checked unless a pickup point is selected and pickup in store is allowed
                    if (await _genericAttributeService.GetAttributeAsync<PickupPoint>(customer,
                            NopCustomerDefaults.SelectedPickupPointAttribute, storeId) is null ||
                        !_shippingSettings.AllowPickupInStore)
                    {
                    
                        // Add Shipping address warning
                        var customerShippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
                        // This is reached when no pickup point is stored or pickup in store is
                        // turned off, and it checks the shipping address the same way as the
                        // billing address.
                        if (customerShippingAddress is null)
                            errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.Shipping.NoAddress"));
                        else if (!CommonHelper.IsValidEmail(customerShippingAddress.Email))
                        {
                            errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.Shipping.InvalidEmail"));
                        }
                    }
                }

                //payment
                if (paymentMethodRequired && await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart))
                {
                    var paymentMethodSystemName = await GetSelectedPaymentMethodAsync(customer, storeId);
                    // The stored payment method must be non-empty and active for this customer and
                    // store. This check is made only when the caller requires a payment method and
                    // the cart needs the payment workflow.
                    if (string.IsNullOrEmpty(paymentMethodSystemName) ||
                        !await _paymentPluginManager.IsPluginActiveAsync(paymentMethodSystemName, customer, storeId))
                        errors.Add(await GetLocaleResourceAsync("PhoneAndManualOrders.ManualOrder.Order.Warnings.NoPaymentMethodSelected"));
                }

                //distinct non-empty errors
                return errors.Where(e => !string.IsNullOrWhiteSpace(e)).Distinct().ToList();
            });
        }
        #endregion
    }
}
