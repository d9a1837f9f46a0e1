// Stand-in for the host (nopCommerce): cart subtotal, shipping, tax and order total. Not the real host.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Payments;
using Nop.Services.Tax;

namespace Nop.Services.Orders
{
    public interface IOrderTotalCalculationService
    {
        Task<(decimal discountAmountInclTax, List<Discount> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount,
            SortedDictionary<decimal, decimal> taxRates)> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax);
        Task<(decimal? shippingTotal, decimal taxRate, List<Discount> appliedDiscounts)> GetShoppingCartShippingTotalAsync(IList<ShoppingCartItem> cart,
            bool includingTax);
        Task<(decimal adjustedShippingRate, List<Discount> appliedDiscounts)> AdjustShippingRateAsync(decimal shippingRate, IList<ShoppingCartItem> cart,
            bool applyToPickupInStore = false);
        Task<decimal> GetPaymentMethodAdditionalFeeAsync(IList<ShoppingCartItem> cart);
        Task<(decimal taxTotal, SortedDictionary<decimal, decimal> taxRates)> GetTaxTotalAsync(IList<ShoppingCartItem> cart, bool usePaymentMethodAdditionalFee = true);
        Task<(decimal? shoppingCartTotal, decimal discountAmount, List<Discount> appliedDiscounts, List<AppliedGiftCard> appliedGiftCards,
            int redeemedRewardPoints, decimal redeemedRewardPointsAmount)> GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart,
            bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true);
        Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints);
    }

    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ITaxService _taxService;
        private readonly IDiscountService _discountService;
        private readonly IGiftCardService _giftCardService;
        private readonly IRewardPointService _rewardPointService;
        private readonly IPaymentService _paymentService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly RewardPointsSettings _rewardPointsSettings;

        public OrderTotalCalculationService(IShoppingCartService shoppingCartService, IProductService productService, ICustomerService customerService,
            IGenericAttributeService genericAttributeService, ICheckoutAttributeParser checkoutAttributeParser, ITaxService taxService,
            IDiscountService discountService, IGiftCardService giftCardService, IRewardPointService rewardPointService, IPaymentService paymentService,
            IPriceCalculationService priceCalculationService, RewardPointsSettings rewardPointsSettings)
        {
            _shoppingCartService = shoppingCartService;
            _productService = productService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _checkoutAttributeParser = checkoutAttributeParser;
            _taxService = taxService;
            _discountService = discountService;
            _giftCardService = giftCardService;
            _rewardPointService = rewardPointService;
            _paymentService = paymentService;
            _priceCalculationService = priceCalculationService;
            _rewardPointsSettings = rewardPointsSettings;
        }

        private async Task<(Customer customer, int storeId)> GetCartOwnerAsync(IList<ShoppingCartItem> cart)
        {
            return (await _customerService.GetCustomerByIdAsync(cart[0].CustomerId), cart[0].StoreId);
        }

        private Task<decimal> RoundAsync(decimal value) => _priceCalculationService.RoundPriceAsync(value);

        private static void AddTax(SortedDictionary<decimal, decimal> taxRates, decimal rate, decimal amount)
        {
            if (rate <= 0)
                return;
            taxRates[rate] = (taxRates.TryGetValue(rate, out var existing) ? existing : 0) + amount;
        }

        /// <summary>
        /// This stub keeps only the single largest valid discount of the given type. The real
        /// nopCommerce service can pick a combination of cumulative discounts through its
        /// preferred-discount logic, so totals here can be lower than the host would give when
        /// several cumulative discounts apply.
        /// </summary>
        private async Task<(decimal amount, List<Discount> discounts)> GetDiscountAsync(Customer customer, DiscountType discountType, decimal amount)
        {
            var best = decimal.Zero;
            Discount bestDiscount = null;
            if (customer == null || amount <= 0)
                return (best, new List<Discount>());
            var couponCodes = await _customerService.ParseAppliedDiscountCouponCodesAsync(customer);
            foreach (var discount in await _discountService.GetAllDiscountsAsync(discountType))
            {
                if (!(await _discountService.ValidateDiscountAsync(discount, customer, couponCodes)).IsValid)
                    continue;
                var value = discount.UsePercentage ? amount * discount.DiscountPercentage / 100M : discount.DiscountAmount;
                if (discount.MaximumDiscountAmount > 0 && value > discount.MaximumDiscountAmount)
                    value = discount.MaximumDiscountAmount.Value;
                value = Math.Min(value, amount);
                if (value > best)
                    (best, bestDiscount) = (value, discount);
            }
            return (await RoundAsync(best), bestDiscount == null ? new List<Discount>() : new List<Discount> { bestDiscount });
        }

        public async Task<(decimal discountAmountInclTax, List<Discount> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount,
            SortedDictionary<decimal, decimal> taxRates)> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax)
        {
            var taxRates = new SortedDictionary<decimal, decimal>();
            if (cart == null || !cart.Any())
                return (decimal.Zero, new List<Discount>(), decimal.Zero, decimal.Zero, taxRates);
            var (customer, storeId) = await GetCartOwnerAsync(cart);

            decimal excl = 0, incl = 0;
            foreach (var sci in cart)
            {
                var (subTotal, _, _, _) = await _shoppingCartService.GetSubTotalAsync(sci, true);
                var product = await _productService.GetProductByIdAsync(sci.ProductId);
                var (itemExcl, rate) = await _taxService.GetProductPriceAsync(product, subTotal, false, customer);
                var (itemIncl, _) = await _taxService.GetProductPriceAsync(product, subTotal, true, customer);
                excl += itemExcl;
                incl += itemIncl;
                AddTax(taxRates, rate, itemIncl - itemExcl);
            }

            var checkoutAttributesXml = customer == null ? null
                : await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);
            await foreach (var (attribute, values) in _checkoutAttributeParser.ParseCheckoutAttributeValues(checkoutAttributesXml))
            {
                await foreach (var value in values)
                {
                    var (valueExcl, rate) = await _taxService.GetCheckoutAttributePriceAsync(attribute, value, false, customer);
                    var (valueIncl, _) = await _taxService.GetCheckoutAttributePriceAsync(attribute, value, true, customer);
                    excl += valueExcl;
                    incl += valueIncl;
                    AddTax(taxRates, rate, valueIncl - valueExcl);
                }
            }

            var (discountExcl, discounts) = await GetDiscountAsync(customer, DiscountType.AssignedToOrderSubTotal, excl);
            var share = excl > 0 ? discountExcl / excl : 0;
            foreach (var rate in taxRates.Keys.ToList())
                taxRates[rate] = await RoundAsync(taxRates[rate] * (1 - share));

            var withoutDiscount = await RoundAsync(includingTax ? incl : excl);
            var discountAmount = await RoundAsync(includingTax ? incl * share : discountExcl);
            return (discountAmount, discounts, withoutDiscount, Math.Max(withoutDiscount - discountAmount, decimal.Zero), taxRates);
        }

        /// <summary>
        /// The includingTax argument is ignored here, and the returned tax rate is always zero, so
        /// shipping is never taxed in this stub. The real nopCommerce service can price shipping
        /// with tax when the store's tax settings make shipping taxable.
        /// </summary>
        public async Task<(decimal? shippingTotal, decimal taxRate, List<Discount> appliedDiscounts)> GetShoppingCartShippingTotalAsync(IList<ShoppingCartItem> cart,
            bool includingTax)
        {
            if (cart == null || !cart.Any() || !await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart))
                return (decimal.Zero, decimal.Zero, new List<Discount>());
            var (customer, storeId) = await GetCartOwnerAsync(cart);
            var shippingOption = customer == null ? null
                : await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, storeId);
            if (shippingOption == null)
                return (null, decimal.Zero, new List<Discount>());
            var (rate, discounts) = await AdjustShippingRateAsync(shippingOption.Rate, cart, shippingOption.IsPickupInStore);
            return (rate, decimal.Zero, discounts);
        }

        public async Task<(decimal adjustedShippingRate, List<Discount> appliedDiscounts)> AdjustShippingRateAsync(decimal shippingRate, IList<ShoppingCartItem> cart,
            bool applyToPickupInStore = false)
        {
            if (cart == null || !cart.Any())
                return (decimal.Zero, new List<Discount>());
            var shippable = new List<(Nop.Core.Domain.Catalog.Product product, int quantity)>();
            foreach (var sci in cart)
                if (await _productService.GetProductByIdAsync(sci.ProductId) is { IsShipEnabled: true } product)
                    shippable.Add((product, sci.Quantity));
            if (shippable.Any() && shippable.All(p => p.product.IsFreeShipping))
                return (decimal.Zero, new List<Discount>());

            var adjusted = shippingRate;
            if (!applyToPickupInStore)
                adjusted += shippable.Where(p => !p.product.IsFreeShipping).Sum(p => p.product.AdditionalShippingCharge * p.quantity);
            var (customer, _) = await GetCartOwnerAsync(cart);
            var (discount, discounts) = await GetDiscountAsync(customer, DiscountType.AssignedToShipping, adjusted);
            return (await RoundAsync(Math.Max(adjusted - discount, decimal.Zero)), discounts);
        }

        public async Task<decimal> GetPaymentMethodAdditionalFeeAsync(IList<ShoppingCartItem> cart)
        {
            if (cart == null || !cart.Any())
                return decimal.Zero;
            var (customer, storeId) = await GetCartOwnerAsync(cart);
            var paymentMethodSystemName = customer == null ? null
                : await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, storeId);
            return string.IsNullOrEmpty(paymentMethodSystemName) ? decimal.Zero
                : await _paymentService.GetAdditionalHandlingFeeAsync(cart, paymentMethodSystemName);
        }

        /// <summary>
        /// The tax total here sums only cart item, checkout attribute and payment fee tax. The real
        /// nopCommerce service also adds shipping tax when shipping is taxable, so this total can
        /// be lower than the host's.
        /// </summary>
        public async Task<(decimal taxTotal, SortedDictionary<decimal, decimal> taxRates)> GetTaxTotalAsync(IList<ShoppingCartItem> cart, bool usePaymentMethodAdditionalFee = true)
        {
            var (_, _, _, _, taxRates) = await GetShoppingCartSubTotalAsync(cart, false);
            if (usePaymentMethodAdditionalFee && cart?.Any() == true)
            {
                var fee = await GetPaymentMethodAdditionalFeeAsync(cart);
                var (customer, _) = await GetCartOwnerAsync(cart);
                var (feeExcl, rate) = await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, false, customer);
                var (feeIncl, _) = await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, true, customer);
                AddTax(taxRates, rate, await RoundAsync(feeIncl - feeExcl));
            }
            return (await RoundAsync(taxRates.Values.Sum()), taxRates);
        }

        public async Task<(decimal? shoppingCartTotal, decimal discountAmount, List<Discount> appliedDiscounts, List<AppliedGiftCard> appliedGiftCards,
            int redeemedRewardPoints, decimal redeemedRewardPointsAmount)> GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart,
            bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true)
        {
            var appliedGiftCards = new List<AppliedGiftCard>();
            if (cart == null || !cart.Any())
                return (decimal.Zero, decimal.Zero, new List<Discount>(), appliedGiftCards, 0, decimal.Zero);
            var (customer, storeId) = await GetCartOwnerAsync(cart);

            var (_, _, _, subTotalWithDiscount, _) = await GetShoppingCartSubTotalAsync(cart, false);
            var (shipping, _, _) = await GetShoppingCartShippingTotalAsync(cart, false);
            var fee = usePaymentMethodAdditionalFee ? await GetPaymentMethodAdditionalFeeAsync(cart) : decimal.Zero;
            var (feeExcl, _) = await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, false, customer);
            var (tax, _) = await GetTaxTotalAsync(cart, usePaymentMethodAdditionalFee);

            var total = subTotalWithDiscount + (shipping ?? decimal.Zero) + feeExcl + tax;
            var (discountAmount, discounts) = await GetDiscountAsync(customer, DiscountType.AssignedToOrderTotal, total);
            total = Math.Max(total - discountAmount, decimal.Zero);
            if (!shipping.HasValue)
                return (null, discountAmount, discounts, appliedGiftCards, 0, decimal.Zero);

            foreach (var giftCard in await _giftCardService.GetActiveGiftCardsAppliedByCustomerAsync(customer))
            {
                if (total <= 0)
                    break;
                var amount = Math.Min(total, await _giftCardService.GetGiftCardRemainingAmountAsync(giftCard));
                total -= amount;
                appliedGiftCards.Add(new AppliedGiftCard { GiftCard = giftCard, AmountCanBeUsed = amount });
            }

            var redeemedPoints = 0;
            var redeemedAmount = decimal.Zero;
            var usePoints = useRewardPoints ?? (customer != null && await _genericAttributeService.GetAttributeAsync<bool>(customer,
                NopCustomerDefaults.UseRewardPointsDuringCheckoutAttribute, storeId));
            if (_rewardPointsSettings.Enabled && usePoints && total > 0 && customer != null)
            {
                var balance = await _rewardPointService.GetRewardPointsBalanceAsync(customer.Id, storeId);
                if (balance > 0 && balance >= _rewardPointsSettings.MinimumRewardPointsToUse)
                {
                    redeemedPoints = balance;
                    redeemedAmount = await ConvertRewardPointsToAmountAsync(balance);
                    if (redeemedAmount > total && _rewardPointsSettings.ExchangeRate > 0)
                    {
                        redeemedPoints = (int)Math.Ceiling(total / _rewardPointsSettings.ExchangeRate);
                        redeemedAmount = total;
                    }
                    total -= redeemedAmount;
                }
            }
            return (await RoundAsync(Math.Max(total, decimal.Zero)), discountAmount, discounts, appliedGiftCards, redeemedPoints, redeemedAmount);
        }

        public async Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints)
        {
            return rewardPoints <= 0 ? decimal.Zero : await RoundAsync(rewardPoints * _rewardPointsSettings.ExchangeRate);
        }
    }
}
