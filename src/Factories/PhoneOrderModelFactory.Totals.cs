/*
 * Builds the order summary for a phone-order cart: subtotal and its discount, shipping, payment
 * fee, tax, order total, gift cards and reward points, each formatted in the order currency. The
 * figures come from the order-total, tax, payment and gift card services, and the customer's tax
 * display type decides whether they include tax. An empty cart returns a model with only IsEmpty
 * set. Discounts, gift card usage and redeemed points are formatted as negative amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Infrastructure;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;

public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
{
    public virtual async Task<TotalsModel> PrepareTotalsModelAsync(IList<ShoppingCartItem> cart, Customer customer, int storeId, Currency currency)
    {
        TotalsModel model = new()
        {
            IsEmpty = !cart.Any()
        };

        if (model.IsEmpty)
            return model;

        //tax display type
        TaxDisplayType taxDisplayType = await GetCustomerTaxDisplayTypeAsync(customer, storeId);
        // Every other display type is treated as excluding tax.
        bool withTax = taxDisplayType == TaxDisplayType.IncludingTax;
        model.TaxDisplayHint = await GetResourceAsync(withTax ? PhoneAndManualOrdersLocaleKeys.PricesIncludeTaxHintKey : PhoneAndManualOrdersLocaleKeys.PricesExcludeTaxHintKey);

        //subtotal
        (decimal subTotalDiscountAmount, _, decimal rawSubTotal, _, _) = await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart, withTax && !_taxSettings.ForceTaxExclusionFromOrderSubtotal);
        // The subtotal includes tax only when prices are shown with tax and the settings do not
        // force tax out of the subtotal. rawSubTotal is the amount before the subtotal discount.
        model.SubTotal = await FormatPriceAsync(rawSubTotal, currency);

        //subtotal with discount
        if (subTotalDiscountAmount > 0)
        {
            // The discount is negated for display, so 5 is shown as -5.
            model.SubTotalDiscount = await FormatPriceAsync(-subTotalDiscountAmount, currency);
        }

        //shipping
        model.RequiresShipping = await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart);

        if (model.RequiresShipping)
        {
            // Shipping is shown only when an option has been selected and a shipping total could
            // be computed. Otherwise model.Shipping stays null.
            ShippingOption shippingOption = await _phoneOrderProcessingService.GetSelectedShippingOptionAsync(customer, storeId);
            if (shippingOption != null)
            {
                (decimal? shipping, _, _) = await _orderTotalCalculationService.GetShoppingCartShippingTotalAsync(cart, withTax);
                if (shipping.HasValue)
                {
                    model.Shipping = await FormatPriceAsync(shipping.Value, currency);
                    model.SelectedShippingMethod = shippingOption.Name;
                }
            }
        }

        //payment method additional fee
        string paymentMethodName = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, storeId);
        // The handling fee for the stored payment method is then adjusted for tax according to the
        // same display choice.
        decimal paymentAdditionalHandlingFee = await _paymentService.GetAdditionalHandlingFeeAsync(cart, paymentMethodName);

        (decimal paymentMethodAdditionalFee, _) = await _taxService.GetPaymentMethodAdditionalFeeAsync(paymentAdditionalHandlingFee, withTax, customer);
        if (paymentMethodAdditionalFee > decimal.Zero)
            model.PaymentMethodAdditionalFee = await FormatPriceAsync(paymentMethodAdditionalFee, currency);

        // Hiding tax in the summary applies only when prices already include tax.
        if (_taxSettings.HideTaxInOrderSummary && withTax)
        {
            model.DisplayTax = false;
            model.DisplayTaxRates = false;
        }
        else
        {
            (decimal orderTotalTax, SortedDictionary<decimal, decimal> taxRates) = await _orderTotalCalculationService.GetTaxTotalAsync(cart, true);

            // A zero tax total is hidden only when the HideZeroTax setting asks for it.
            if (orderTotalTax == decimal.Zero && _taxSettings.HideZeroTax)
            {
                model.DisplayTax = false;
                model.DisplayTaxRates = false;
            }
            else
            {
                // Either the per-rate breakdown or the single tax line is shown, never both. For
                // example, rates {20: 3.40} with DisplayTaxRates on give rate rows, and DisplayTax
                // is false.
                model.DisplayTaxRates = _taxSettings.DisplayTaxRates && taxRates.Any();
                model.DisplayTax = !model.DisplayTaxRates;
                model.Tax = await FormatPriceAsync(orderTotalTax, currency);

                // Rate rows are filled even when DisplayTaxRates is false. The flags decide what
                // is shown.
                foreach (KeyValuePair<decimal, decimal> taxRate in taxRates)
                {
                    model.TaxRates.Add(new TaxRateModel { Rate = _priceFormatter.FormatTaxRate(taxRate.Key), Value = await FormatPriceAsync(taxRate.Value, currency) });
                }
            }
        }

        //order total (and applied discounts, gift cards and reward points)
        (decimal? shoppingCartTotal, decimal orderTotalDiscountAmount, _, List<AppliedGiftCard> appliedGiftCards, int redeemedRewardPoints, decimal redeemedRewardPointsAmount) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart);

        // The total is shown only when it could be computed and, for carts that need shipping, a
        // shipping amount is known. This prevents a total that silently leaves out shipping.
        if (shoppingCartTotal.HasValue && (!model.RequiresShipping || model.Shipping != null))
        {
            model.OrderTotal = await FormatPriceAsync(shoppingCartTotal.Value, currency);
            model.OrderTotalValue = shoppingCartTotal.Value;
        }

        if (orderTotalDiscountAmount > 0)
        {
            model.OrderTotalDiscount = await FormatPriceAsync(-orderTotalDiscountAmount, currency);
        }

        if (appliedGiftCards != null)
        {
            foreach (AppliedGiftCard appliedGiftCard in appliedGiftCards)
            {
                decimal remainingAmount = await _giftCardService.GetGiftCardRemainingAmountAsync(appliedGiftCard.GiftCard);
                // The amount shown as remaining is what stays on the card after this order. For
                // example, 50 remaining and 20 used leaves 30.
                remainingAmount = remainingAmount - appliedGiftCard.AmountCanBeUsed;
                TotalsGiftCardModel totalsGiftCard = new()
                {
                    Id = appliedGiftCard.GiftCard.Id,
                    CouponCode = appliedGiftCard.GiftCard.GiftCardCouponCode,
                    Amount = await FormatPriceAsync(-appliedGiftCard.AmountCanBeUsed, currency),
                    Remaining = await FormatPriceAsync(remainingAmount, currency)
                };
                model.GiftCards.Add(totalsGiftCard);
            }
        }

        // Reward points appear only when they cover a positive amount.
        if (redeemedRewardPointsAmount > 0)
        {
            model.RedeemedRewardPoints = redeemedRewardPoints;
            model.RedeemedRewardPointsAmount = await FormatPriceAsync(-redeemedRewardPointsAmount, currency);
        }

        return model;
    }
}
