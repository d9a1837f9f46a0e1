/*
 * Prepares the discounts panel and the language and currency pickers for a phone order. The
 * discounts model lists applied coupon codes with their discount names and active gift cards with
 * remaining amounts. It also shows the reward point balance when that balance may be used. The
 * options method marks the order's language and currency as selected. It builds each currency
 * entry with a label and an exchange-rate hint relative to the primary store currency.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Orders;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        /// <summary>
        /// Prepare discount with coupon codes and rewards points
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="currency">Currency</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the discounts model
        /// </returns>
        public virtual async Task<DiscountsModel> PrepareAppliedDiscountsAsync(Customer customer, Currency currency,
            int storeId)
        {
            var discounts = new DiscountsModel();

            var couponCodes = await _customerService.ParseAppliedDiscountCouponCodesAsync(customer);
            foreach (var couponCode in couponCodes)
            {
                // Hidden discounts are included in the lookup; a code with no matching discount is
                // still listed, with a null name.
                var discount = (await _discountService.GetAllDiscountsAsync(couponCode: couponCode, showHidden: true))
                    .FirstOrDefault();
                discounts.AppliedCoupons.Add(new AppliedCouponModel
                {
                    CouponCode = couponCode,
                    DiscountName = discount?.Name
                });
            }

            var orderTotalGiftCards = await _giftCardService.GetActiveGiftCardsAppliedByCustomerAsync(customer);

            foreach (var giftCard in orderTotalGiftCards)
            {
                discounts.AppliedGiftCards.Add(new AppliedGiftCardModel
                {
                    Id = giftCard.Id,
                    CouponCode = giftCard.GiftCardCouponCode,
                    Remaining = await FormatPriceAsync(
                        await _giftCardService.GetGiftCardRemainingAmountAsync(giftCard),
                        currency)
                });
            }

            // Reward points show only when enabled and the balance is positive and reaches the
            // minimum: with a minimum of 100, a balance of 80 leaves the section disabled.
            if (_rewardPointsSettings.Enabled)
            {
                var rewardPointsBalance = await _rewardPointService.GetRewardPointsBalanceAsync(customer.Id, storeId);

                if (rewardPointsBalance > 0 && rewardPointsBalance >= _rewardPointsSettings.MinimumRewardPointsToUse)
                {
                    discounts.RewardPointsEnabled = true;
                    discounts.RewardPointsBalance = rewardPointsBalance;
                    discounts.RewardPointsAmount =
                        await FormatPriceAsync(
                            await _orderTotalCalculationService.ConvertRewardPointsToAmountAsync(rewardPointsBalance),
                            currency);
                    // Reads whether the customer chose to use reward points, stored per store.
                    discounts.UseRewardPoints = await _genericAttributeService.GetAttributeAsync
                        <bool>(customer, NopCustomerDefaults.UseRewardPointsDuringCheckoutAttribute, storeId);
                }
            }

            return discounts;
        }

        /// <summary>
        /// Prepare language and currency options
        /// </summary>
        /// <param name="model">Create order model</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public virtual async Task PrepareLanguageAndCurrencyOptionsAsync(CreateOrderModel model, Customer customer, int storeId)
        {
            var orderLanguageId = await _phoneOrderProcessingService.GetOrderLanguageIdAsync(customer, storeId);

            // 0 stands for no order language, so no option is marked selected.
            model.LanguageId = orderLanguageId ?? 0;

            foreach (var language in await _phoneOrderProcessingService.GetAvailableLanguagesAsync(storeId))
            {
                model.AvailableLanguages.Add(new SelectListItem
                {
                    Value = language.Id.ToString(),
                    Text = language.Name,
                    Selected = language.Id == model.LanguageId
                });
            }

            var primaryCurrency = await GetPrimaryStoreCurrencyAsync();
            var orderCurrency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);
            // CurrencyId is set before the early return below, so it is filled even when no
            // currency options are built.
            model.CurrencyId = orderCurrency?.Id ?? 0;

            var availableCurrencies =
                (await _phoneOrderProcessingService.GetAvailableCurrenciesAsync(storeId)).ToList();

            // With fewer than two currencies or no primary currency, the currency list stays
            // empty.
            if (availableCurrencies.Count < 2 || primaryCurrency == null)
                return;

            // An order currency the store no longer offers is put first, so the current selection
            // still appears.
            if (orderCurrency != null && !availableCurrencies.Any(c => c.Id == orderCurrency.Id))
                availableCurrencies.Insert(0, orderCurrency);

            foreach (var curr in availableCurrencies)
            {
                var currencyName = await _localizationService.GetLocalizedAsync(curr, c => c.Name);
                // The label is the name alone when it equals the code ignoring case; otherwise it
                // reads code, dash, name, as in EUR - Euro. The primary currency gets the
                // not-available hint, and others show curr.Rate / primary.Rate, so 2 / 0.5 gives
                // 4.00. The #.00 pattern drops a leading zero, so 0.85 shows as .85, and a zero
                // primary rate falls back to the currency's own rate.
                model.AvailableCurrencies.Add(new CurrencyOptionModel
                {
                    Id = curr.Id,
                    Code = curr.CurrencyCode,
                    Text = String.Equals(currencyName, curr.CurrencyCode, StringComparison.InvariantCultureIgnoreCase) ? currencyName :
                        $"{curr.CurrencyCode} - {currencyName}",
                    Hint = curr.Id == primaryCurrency.Id
                        ? string.Format(
                            await GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Fields.NotAvailable"),
                            curr.CurrencyCode)
                        : string.Format(
                            await GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Fields.Rate"),
                            curr.CurrencyCode, primaryCurrency.CurrencyCode,
                            (primaryCurrency.Rate == decimal.Zero ? curr.Rate : curr.Rate / primaryCurrency.Rate)
                                .ToString("#.00")),
                    Selected = curr.Id == model.CurrencyId
                });
            }
        }
    }
}
