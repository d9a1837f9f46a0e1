using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Infrastructure
{
    /// <summary>
    /// Represents the event consumer of the phone orders
    /// </summary>
    public class PhoneOrderEventConsumer : IConsumer<GetShoppingCartItemUnitPriceEvent>,
        IConsumer<EntityDeletedEvent<ShoppingCartItem>>,
        IConsumer<EntityInsertedEvent<Order>>,
        IConsumer<OrderPlacedEvent>,
        IConsumer<EntityDeletedEvent<GenericAttribute>>
    {
        #region Fields

        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPhoneOrderProcessingService _phoneOrderProcessingService;
        private readonly IPhoneOrderService _phoneOrderService;
        private readonly PhoneAndManualOrdersSettings _pluginSettings;

        #endregion

        #region Ctor

        public PhoneOrderEventConsumer(
            ICustomerService customerService,
            IGenericAttributeService genericAttributeService,
            IHttpContextAccessor httpContextAccessor,
            IPaymentPluginManager paymentPluginManager,
            IPhoneOrderProcessingService phoneOrderProcessingService,
            IPhoneOrderService phoneOrderService,
            PhoneAndManualOrdersSettings pluginSettings)
        {
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _httpContextAccessor = httpContextAccessor;
            _paymentPluginManager = paymentPluginManager;
            _phoneOrderProcessingService = phoneOrderProcessingService;
            _phoneOrderService = phoneOrderService;
            _pluginSettings = pluginSettings;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Gets a value indicating whether the order of the customer was placed outside the phone order placing process
        /// </summary>
        /// <param name="customerId">Customer ID</param>
        /// <returns>True if the cart of the customer was cleared outside the phone order placing process, otherwise false</returns>
        private bool IsPlacedOutsidePlugin(int customerId)
        {
            var httpContext = _httpContextAccessor.HttpContext;

            //if there is no phone order placing in the current request
            if (httpContext?.Items.ContainsKey(PhoneAndManualOrdersDefaults.PlacingPhoneOrderItemName) == false
                //and the cart of the customer was cleared
                && httpContext.Items[PhoneAndManualOrdersDefaults.ClearedCartsItemName] is HashSet<int> clearedCarts
                && clearedCarts.Contains(customerId))
                return true;

            return false;
        }

        /// <summary>
        /// Keeps the price changes note of the customer's open phone order in the current request
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="cart">List of cart items to be processed</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        private async Task KeepPriceChangesNoteAsync(int customerId, int storeId, IList<ShoppingCartItem>? cart)
        {
            try
            {
                if ((await _customerService.GetCustomerByIdAsync(customerId) is not { } customer) ||
                    await _phoneOrderService.GetOpenPhoneOrderAsync(customer.Id, storeId) is null)
                    return;

                cart ??= await _phoneOrderProcessingService.GetCartAsync(customer, storeId);

                if (cart.Any())
                    _httpContextAccessor.HttpContext.Items[PhoneAndManualOrdersDefaults.PriceChangesNoteItemName] =
                        await _phoneOrderProcessingService.PreparePriceChangesNoteAsync(customer, storeId, cart);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks whether the current request holds the PhoneOrderCustomValueName value of the phone order
        /// </summary>
        /// <param name="phoneOrder">Phone order log entity</param>
        /// <returns>True if the value matches the phone order identifier, otherwise false</returns>
        private bool HasPhoneOrderCustomValue(PhoneOrder phoneOrder)
        {
            if (_httpContextAccessor.HttpContext?.Items[PhoneAndManualOrdersDefaults.PhoneOrderCustomValueName] is { } value)
                return Convert.ToString(value) == phoneOrder.Id.ToString();

            return false;
        }

        /// <summary>
        /// Adds notes to the phone order whose order was placed outside the phone order placing process
        /// </summary>
        /// <param name="phoneOrder">Phone order log entity</param>
        /// <param name="order">Order entity</param>
        private async Task HandleOrderPlacedByCustomerAsync(PhoneOrder phoneOrder, Order order)
        {
            string message;

            if (HasPhoneOrderCustomValue(phoneOrder))
            {
                IPaymentMethod? paymentMethod = default;

                if (!string.IsNullOrEmpty(order.PaymentMethodSystemName))
                    paymentMethod = await _paymentPluginManager
                        .LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);

                var paymentMethodName = paymentMethod?.PluginDescriptor?.FriendlyName
                    ?? order.PaymentMethodSystemName;

                message = $"Order placed by shop. Payment method - {paymentMethodName}";
            }
            else
                message = "Order placed by shop";

            string? priceChangesNote = _httpContextAccessor.HttpContext?.Items[PhoneAndManualOrdersDefaults.PriceChangesNoteItemName] as string;
            _httpContextAccessor.HttpContext?.Items.Remove(PhoneAndManualOrdersDefaults.PriceChangesNoteItemName);

            await _phoneOrderProcessingService.AddPlacedOrderNotesAsync(phoneOrder, order, message, priceChangesNote);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handle the product price calculation event
        /// </summary>
        /// <param name="eventMessage">The event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(GetShoppingCartItemUnitPriceEvent eventMessage)
        {
            if (eventMessage == null || eventMessage.StopProcessing || !_pluginSettings.Enabled)
                return;

            var shoppingCartItem = eventMessage.ShoppingCartItem;
            if (shoppingCartItem == null ||
                shoppingCartItem.Id <= 0 ||
                shoppingCartItem.ShoppingCartType != ShoppingCartType.ShoppingCart)
                return;

            if (await _phoneOrderService.GetPriceOverrideAsync(shoppingCartItem) is not { } priceOverride)
                return;

            eventMessage.UnitPrice = priceOverride;
            eventMessage.DiscountAmount = decimal.Zero;
            eventMessage.AppliedDiscounts = new List<Discount>();
            eventMessage.StopProcessing = true;
        }

        /// <summary>
        /// Handle delete entity event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(EntityDeletedEvent<ShoppingCartItem> eventMessage)
        {
            if (eventMessage?.Entity is not { } shoppingCartItem)
                return;

            if (_httpContextAccessor.HttpContext is { } httpContext)
            {
                if (httpContext.Items[PhoneAndManualOrdersDefaults.ClearedCartsItemName] is not HashSet<int> clearedCarts)
                    httpContext.Items[PhoneAndManualOrdersDefaults.ClearedCartsItemName] = clearedCarts = new HashSet<int>();
                clearedCarts.Add(shoppingCartItem.CustomerId);
            }

            var priceOverrides = await _phoneOrderService.GetAllPriceOverridesAsync();
            if (priceOverrides.ContainsKey(shoppingCartItem.Id))
                await _phoneOrderService.RemovePriceOverrideAsync(shoppingCartItem.Id);
        }

        /// <summary>
        /// Handle entity inserted event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(EntityInsertedEvent<Order> eventMessage)
        {
            if (eventMessage?.Entity is not { } order || _httpContextAccessor.HttpContext is not { } httpContext)
                return;

            if (httpContext.Items[PhoneAndManualOrdersDefaults.OrderCreatedOnUtcItemName] is ValueTuple<int, DateTime> orderCreatedOnUtc
                && orderCreatedOnUtc.Item1 == order.CustomerId)
            {
                httpContext.Items.Remove(PhoneAndManualOrdersDefaults.OrderCreatedOnUtcItemName);

                order.CreatedOnUtc = orderCreatedOnUtc.Item2;
            }

            if (_pluginSettings.Enabled && !httpContext.Items.ContainsKey(PhoneAndManualOrdersDefaults.PlacingPhoneOrderItemName))
                await KeepPriceChangesNoteAsync(order.CustomerId, order.StoreId, cart: null);
        }

        /// <summary>
        /// Handle order placed event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            if (eventMessage?.Order is not { } order)
                return;

            if (_httpContextAccessor.HttpContext?.Items[PhoneAndManualOrdersDefaults.ClearedCartsItemName] is not HashSet<int> clearedCarts
                || !clearedCarts.Contains(order.CustomerId))
                return;

            if (await _phoneOrderService.GetOpenPhoneOrderAsync(order.CustomerId, order.StoreId) is not { } phoneOrder)
                return;

            var isPlacedOutsidePlugin = IsPlacedOutsidePlugin(order.CustomerId);

            phoneOrder.Status = PhoneOrderStatus.Completed;
            phoneOrder.OrderId = order.Id;
            phoneOrder.OrderTotal = order.OrderTotal;

            if (isPlacedOutsidePlugin && !HasPhoneOrderCustomValue(phoneOrder))
                phoneOrder.PaymentMode = PhoneOrderPaymentMode.PlacedByCustomer;

            await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);

            if (!isPlacedOutsidePlugin)
                return;

            await _phoneOrderService.RemovePriceOverridesByCustomerAsync(order.CustomerId, order.StoreId);

            await HandleOrderPlacedByCustomerAsync(phoneOrder, order);
        }

        /// <summary>
        /// Handle entity deleted event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(EntityDeletedEvent<GenericAttribute> eventMessage)
        {
            if (eventMessage?.Entity is not { } attribute
                || attribute.KeyGroup != nameof(Customer)
                || !string.Equals(attribute.Key, NopCustomerDefaults.OfferedShippingOptionsAttribute, StringComparison.InvariantCultureIgnoreCase))
                return;

            var customerAttributes = await _genericAttributeService.GetAttributesForEntityAsync(attribute.EntityId, attribute.KeyGroup);

            var pickupPointsAttribute = customerAttributes.FirstOrDefault(ga => ga.StoreId == attribute.StoreId
                && string.Equals(ga.Key, PhoneAndManualOrdersDefaults.OfferedPickupPointsAttribute, StringComparison.InvariantCultureIgnoreCase));

            if (pickupPointsAttribute is not null)
                await _genericAttributeService.DeleteAttributeAsync(pickupPointsAttribute);
        }

        #endregion
    }
}
