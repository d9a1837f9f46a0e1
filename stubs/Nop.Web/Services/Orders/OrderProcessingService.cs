// Stand-in for the host (nopCommerce): order placement from the cart, payment workflow and marking orders paid. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Payments;
using Nop.Services.Tax;

namespace Nop.Services.Orders
{
    public class PlaceOrderResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();
        public Order PlacedOrder { get; set; }
    }

    public interface IOrderProcessingService
    {
        Task<bool> IsPaymentWorkflowRequiredAsync(IList<ShoppingCartItem> cart, bool? useRewardPoints = null);
        Task<PlaceOrderResult> PlaceOrderAsync(ProcessPaymentRequest processPaymentRequest);
        bool CanMarkOrderAsPaid(Order order);
        Task MarkOrderAsPaidAsync(Order order);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IProductService _productService;
        private readonly IProductAttributeParser _productAttributeParser;
        private readonly IProductAttributeFormatter _productAttributeFormatter;
        private readonly ICheckoutAttributeFormatter _checkoutAttributeFormatter;
        private readonly IPaymentService _paymentService;
        private readonly ITaxService _taxService;
        private readonly ICurrencyService _currencyService;
        private readonly IOrderService _orderService;
        private readonly IEventPublisher _eventPublisher;
        private readonly IWorkContext _workContext;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<ShoppingCartItem> _sciRepository;
        private readonly IRepository<Address> _addressRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;
        private readonly IRepository<GiftCardUsageHistory> _giftCardUsageRepository;
        private readonly IRepository<RewardPointsHistory> _rewardPointsRepository;
        private readonly CurrencySettings _currencySettings;

        public OrderProcessingService(IShoppingCartService shoppingCartService, IOrderTotalCalculationService orderTotalCalculationService,
            ICustomerService customerService, IGenericAttributeService genericAttributeService, IProductService productService,
            IProductAttributeParser productAttributeParser, IProductAttributeFormatter productAttributeFormatter,
            ICheckoutAttributeFormatter checkoutAttributeFormatter, IPaymentService paymentService, ITaxService taxService,
            ICurrencyService currencyService, IOrderService orderService, IEventPublisher eventPublisher, IWorkContext workContext,
            IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<ShoppingCartItem> sciRepository,
            IRepository<Address> addressRepository, IRepository<Product> productRepository,
            IRepository<ProductAttributeCombination> combinationRepository, IRepository<GiftCardUsageHistory> giftCardUsageRepository,
            IRepository<RewardPointsHistory> rewardPointsRepository, CurrencySettings currencySettings)
        {
            _shoppingCartService = shoppingCartService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _productService = productService;
            _productAttributeParser = productAttributeParser;
            _productAttributeFormatter = productAttributeFormatter;
            _checkoutAttributeFormatter = checkoutAttributeFormatter;
            _paymentService = paymentService;
            _taxService = taxService;
            _currencyService = currencyService;
            _orderService = orderService;
            _eventPublisher = eventPublisher;
            _workContext = workContext;
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _sciRepository = sciRepository;
            _addressRepository = addressRepository;
            _productRepository = productRepository;
            _combinationRepository = combinationRepository;
            _giftCardUsageRepository = giftCardUsageRepository;
            _rewardPointsRepository = rewardPointsRepository;
            _currencySettings = currencySettings;
        }

        public async Task<bool> IsPaymentWorkflowRequiredAsync(IList<ShoppingCartItem> cart, bool? useRewardPoints = null)
        {
            var (total, _, _, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart, useRewardPoints);
            return !(total.HasValue && total.Value == decimal.Zero);
        }

        private async Task<Address> CopyAddressAsync(Address source)
        {
            var copy = new Address
            {
                FirstName = source.FirstName, LastName = source.LastName, Email = source.Email, Company = source.Company,
                CountryId = source.CountryId, StateProvinceId = source.StateProvinceId, County = source.County, City = source.City,
                Address1 = source.Address1, Address2 = source.Address2, ZipPostalCode = source.ZipPostalCode,
                PhoneNumber = source.PhoneNumber, FaxNumber = source.FaxNumber, CustomAttributes = source.CustomAttributes,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _addressRepository.InsertAsync(copy);
            return copy;
        }

        public async Task<PlaceOrderResult> PlaceOrderAsync(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new PlaceOrderResult();
            try
            {
                var request = processPaymentRequest ?? throw new NopException("Payment request is not set");
                if (request.OrderGuid == Guid.Empty)
                {
                    request.OrderGuid = Guid.NewGuid();
                    request.OrderGuidGeneratedOnUtc = DateTime.UtcNow;
                }
                var customer = await _customerService.GetCustomerByIdAsync(request.CustomerId) ?? throw new NopException("Customer is not set");
                var storeId = request.StoreId;
                var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId);
                if (!cart.Any())
                    throw new NopException("Cart is empty");

                //warnings
                var checkoutAttributesXml = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);
                var warnings = (await _shoppingCartService.GetShoppingCartWarningsAsync(cart, checkoutAttributesXml, true)).ToList();
                foreach (var sci in cart)
                    warnings.AddRange(await _shoppingCartService.GetShoppingCartItemWarningsAsync(customer, sci.ShoppingCartType,
                        await _productService.GetProductByIdAsync(sci.ProductId), storeId, sci.AttributesXml, sci.CustomerEnteredPrice,
                        sci.RentalStartDateUtc, sci.RentalEndDateUtc, sci.Quantity, false, sci.Id));
                if (warnings.Any())
                {
                    foreach (var warning in warnings.Distinct())
                        result.Errors.Add(warning);
                    return result;
                }

                //addresses and shipping
                var billingAddress = await _customerService.GetCustomerBillingAddressAsync(customer)
                    ?? throw new NopException("Billing address is not provided");
                Address shippingAddress = null;
                PickupPoint pickupPoint = null;
                ShippingOption shippingOption = null;
                var requiresShipping = await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart);
                if (requiresShipping)
                {
                    shippingOption = await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, storeId)
                        ?? throw new NopException("Shipping method is not selected");
                    if (shippingOption.IsPickupInStore)
                        pickupPoint = await _genericAttributeService.GetAttributeAsync<PickupPoint>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, storeId)
                            ?? throw new NopException("Pickup point is not selected");
                    else
                        shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer)
                            ?? throw new NopException("Shipping address is not provided");
                }

                //totals
                var (subDiscountExcl, _, subTotalExcl, _, _) = await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart, false);
                var (subDiscountIncl, _, subTotalIncl, _, _) = await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart, true);
                var (shipping, _, _) = await _orderTotalCalculationService.GetShoppingCartShippingTotalAsync(cart, false);
                var fee = await _orderTotalCalculationService.GetPaymentMethodAdditionalFeeAsync(cart);
                var (feeExcl, _) = await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, false, customer);
                var (feeIncl, _) = await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, true, customer);
                var (tax, _) = await _orderTotalCalculationService.GetTaxTotalAsync(cart);
                var (total, orderDiscount, _, appliedGiftCards, redeemedPoints, redeemedAmount) =
                    await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart);
                if (!total.HasValue)
                    throw new NopException("Order total couldn't be calculated");

                //payment
                request.OrderTotal = total.Value;
                if (request.OrderTotal == decimal.Zero)
                    request.PaymentMethodSystemName = string.Empty;
                var paymentResult = await _paymentService.ProcessPaymentAsync(request);
                if (!paymentResult.Success)
                {
                    foreach (var error in paymentResult.Errors)
                        result.Errors.Add(error);
                    return result;
                }

                var currency = await _workContext.GetWorkingCurrencyAsync();
                var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
                var paid = paymentResult.NewPaymentStatus == PaymentStatus.Paid;
                var now = DateTime.UtcNow;
                // OrderShippingInclTax gets the same tax-excluded shipping total as
                // OrderShippingExclTax. nopCommerce computes the tax-included shipping separately.
                var order = new Order
                {
                    OrderGuid = request.OrderGuid,
                    StoreId = storeId,
                    CustomerId = customer.Id,
                    BillingAddressId = (await CopyAddressAsync(billingAddress)).Id,
                    ShippingAddressId = shippingAddress == null ? null : (await CopyAddressAsync(shippingAddress)).Id,
                    PickupInStore = pickupPoint != null,
                    OrderStatus = paid ? OrderStatus.Processing : OrderStatus.Pending,
                    ShippingStatus = requiresShipping ? ShippingStatus.NotYetShipped : ShippingStatus.ShippingNotRequired,
                    PaymentStatus = paymentResult.NewPaymentStatus,
                    PaidDateUtc = paid ? now : null,
                    PaymentMethodSystemName = request.PaymentMethodSystemName,
                    CustomerCurrencyCode = (currency ?? primaryCurrency)?.CurrencyCode,
                    CurrencyRate = currency != null && primaryCurrency is { Rate: > 0 } ? currency.Rate / primaryCurrency.Rate : 1,
                    CustomerLanguageId = (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0,
                    OrderSubtotalExclTax = subTotalExcl,
                    OrderSubtotalInclTax = subTotalIncl,
                    OrderSubTotalDiscountExclTax = subDiscountExcl,
                    OrderSubTotalDiscountInclTax = subDiscountIncl,
                    OrderShippingExclTax = shipping ?? decimal.Zero,
                    OrderShippingInclTax = shipping ?? decimal.Zero,
                    PaymentMethodAdditionalFeeExclTax = feeExcl,
                    PaymentMethodAdditionalFeeInclTax = feeIncl,
                    OrderTax = tax,
                    OrderDiscount = orderDiscount,
                    OrderTotal = total.Value,
                    RedeemedRewardPoints = redeemedPoints,
                    RedeemedRewardPointsAmount = redeemedAmount,
                    CheckoutAttributesXml = checkoutAttributesXml,
                    CheckoutAttributeDescription = await _checkoutAttributeFormatter.FormatAttributesAsync(checkoutAttributesXml, customer),
                    ShippingMethod = shippingOption?.Name,
                    ShippingRateComputationMethodSystemName = shippingOption?.ShippingRateComputationMethodSystemName,
                    CreatedOnUtc = now
                };
                if (pickupPoint != null)
                {
                    var pickupAddress = new Address { Address1 = pickupPoint.Address, City = pickupPoint.City, ZipPostalCode = pickupPoint.ZipPostalCode, CreatedOnUtc = now };
                    await _addressRepository.InsertAsync(pickupAddress);
                    order.PickupAddressId = pickupAddress.Id;
                }
                await _orderRepository.InsertAsync(order);
                // The custom order number is always the plain Id. nopCommerce formats it through
                // OrderSettings.CustomOrderNumberMask.
                order.CustomOrderNumber = order.Id.ToString();
                await _orderRepository.UpdateAsync(order);

                //items and stock
                foreach (var sci in cart)
                {
                    var product = await _productService.GetProductByIdAsync(sci.ProductId);
                    var (unitPrice, _, _) = await _shoppingCartService.GetUnitPriceAsync(sci, true);
                    var (subTotal, discountAmount, _, _) = await _shoppingCartService.GetSubTotalAsync(sci, true);
                    await _orderItemRepository.InsertAsync(new OrderItem
                    {
                        OrderItemGuid = Guid.NewGuid(),
                        OrderId = order.Id,
                        ProductId = sci.ProductId,
                        Quantity = sci.Quantity,
                        UnitPriceExclTax = (await _taxService.GetProductPriceAsync(product, unitPrice, false, customer)).price,
                        UnitPriceInclTax = (await _taxService.GetProductPriceAsync(product, unitPrice, true, customer)).price,
                        PriceExclTax = (await _taxService.GetProductPriceAsync(product, subTotal, false, customer)).price,
                        PriceInclTax = (await _taxService.GetProductPriceAsync(product, subTotal, true, customer)).price,
                        DiscountAmountExclTax = (await _taxService.GetProductPriceAsync(product, discountAmount, false, customer)).price,
                        DiscountAmountInclTax = (await _taxService.GetProductPriceAsync(product, discountAmount, true, customer)).price,
                        AttributesXml = sci.AttributesXml,
                        AttributeDescription = await _productAttributeFormatter.FormatAttributesAsync(product, sci.AttributesXml, customer),
                        RentalStartDateUtc = sci.RentalStartDateUtc,
                        RentalEndDateUtc = sci.RentalEndDateUtc
                    });

                    // Stock is lowered straight on the product or combination, with no stock
                    // quantity history and no low-stock handling. nopCommerce adjusts it through
                    // ProductService.AdjustInventoryAsync instead.
                    if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
                    {
                        product.StockQuantity -= sci.Quantity;
                        await _productRepository.UpdateAsync(product);
                    }
                    else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes
                        && await _productAttributeParser.FindProductAttributeCombinationAsync(product, sci.AttributesXml) is { } combination)
                    {
                        combination.StockQuantity -= sci.Quantity;
                        await _combinationRepository.UpdateAsync(combination);
                    }
                }

                //gift cards and reward points
                foreach (var appliedGiftCard in appliedGiftCards)
                    await _giftCardUsageRepository.InsertAsync(new GiftCardUsageHistory
                    {
                        GiftCardId = appliedGiftCard.GiftCard.Id,
                        UsedWithOrderId = order.Id,
                        UsedValue = appliedGiftCard.AmountCanBeUsed,
                        CreatedOnUtc = now
                    });
                if (redeemedPoints > 0)
                    await _rewardPointsRepository.InsertAsync(new RewardPointsHistory
                    {
                        CustomerId = customer.Id,
                        StoreId = storeId,
                        Points = -redeemedPoints,
                        UsedAmount = redeemedAmount,
                        UsedWithOrderId = order.Id,
                        Message = $"Redeemed for order #{order.CustomOrderNumber}",
                        CreatedOnUtc = now
                    });

                //notes
                await _orderService.InsertOrderNoteAsync(new OrderNote { OrderId = order.Id, Note = "Order placed", CreatedOnUtc = now });
                foreach (var (key, value) in request.CustomValues)
                    await _orderService.InsertOrderNoteAsync(new OrderNote { OrderId = order.Id, Note = $"{key}: {value}", CreatedOnUtc = now });

                //clear the cart and the checkout data
                foreach (var sci in cart)
                    await _sciRepository.DeleteAsync(sci);
                await _customerService.ResetCheckoutDataAsync(customer, storeId, true, true, true, true, true);

                // Only OrderPlacedEvent is published. No order notification e-mails are queued,
                // and an order placed as paid gets no OrderPaidEvent, unlike nopCommerce.
                await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));
                result.PlacedOrder = order;
            }
            catch (Exception exc)
            {
                // Failures only come back as error text. nopCommerce also logs the exception.
                result.Errors.Add(exc.Message);
            }
            return result;
        }

        public bool CanMarkOrderAsPaid(Order order)
        {
            return order != null && order.OrderStatus != OrderStatus.Cancelled
                && order.PaymentStatus is not (PaymentStatus.Paid or PaymentStatus.Refunded or PaymentStatus.Voided);
        }

        /// <summary>
        /// Only the payment status, paid date, pending status and a note change here. nopCommerce
        /// also runs its order status check and its order-paid processing (OrderPaidEvent,
        /// notifications, reward points).
        /// </summary>
        public async Task MarkOrderAsPaidAsync(Order order)
        {
            if (!CanMarkOrderAsPaid(order))
                throw new NopException("You can't mark this order as paid");
            order.PaymentStatus = PaymentStatus.Paid;
            order.PaidDateUtc = DateTime.UtcNow;
            if (order.OrderStatus == OrderStatus.Pending)
                order.OrderStatus = OrderStatus.Processing;
            await _orderRepository.UpdateAsync(order);
            await _orderService.InsertOrderNoteAsync(new OrderNote { OrderId = order.Id, Note = "Order has been marked as paid", CreatedOnUtc = DateTime.UtcNow });
        }
    }
}
