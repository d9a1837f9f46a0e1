using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Represents the phone order processing service
    /// </summary>
    public interface IPhoneOrderProcessingService
    {
        #region Customer

        /// <summary>
        /// Searches the customers
        /// </summary>
        /// <param name="term">Search term</param>
        /// <param name="count">Count</param>
        /// <returns>
        /// The task result contains the customers
        /// </returns>
        Task<IList<Customer>> SearchCustomersAsync(string term, int count);

        /// <summary>
        /// Creates the customer
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="firstName">First name</param>
        /// <param name="lastName">Last name</param>
        /// <param name="phone">Phone</param>
        /// <param name="company">Company</param>
        /// <param name="asGuest">Whether to store the customer as a guest</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the customer and the errors
        /// </returns>
        Task<(Customer Customer, IList<string> Errors)> CreateCustomerAsync(string email, string firstName, string lastName, string phone, string company, bool asGuest
        , int storeId);

        /// <summary>
        /// Runs the action exclusively for the customer and the store
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="action">Action to run</param>
        /// <returns>
        /// The task result indicates whether the action has run
        /// </returns>
        Task<bool> RunExclusiveAsync(int customerId, int storeId, Func<Task> action);

        /// <summary>
        /// Checks whether another thread is running the exclusive action for the customer and the store
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result indicates whether another thread is running the exclusive action
        /// </returns>
        Task<bool> IsExclusiveRunningAsync(int customerId, int storeId);

        #endregion

        #region Order

        /// <summary>
        /// Gets the phone order or creates the phone order if it does not exist
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the phone order
        /// </returns>
        Task<PhoneOrder> GetOrCreatePhoneOrderAsync(Customer customer, int storeId);

        /// <summary>
        /// Marks the phone order as changed
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task MarkOrderChangedAsync(Customer customer, int storeId);

        #endregion

        #region Language and currency

        /// <summary>
        /// Ensures the customer language has been set
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task EnsureCustomerLanguageAsync(Customer customer, int storeId);

        /// <summary>
        /// Gets the store whose host matches the current request URL
        /// </summary>
        /// <returns>
        /// The task result contains the store
        /// </returns>
        Task<Store> GetStoreOfCurrentAddressAsync();

        /// <summary>
        /// Gets the available languages
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the languages
        /// </returns>
        Task<IList<Language>> GetAvailableLanguagesAsync(int storeId);

        /// <summary>
        /// Gets the order language identifier
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the order language identifier
        /// </returns>
        Task<int?> GetOrderLanguageIdAsync(Customer customer, int storeId);

        /// <summary>
        /// Sets the customer language
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="languageId">Language identifier</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SetCustomerLanguageAsync(Customer customer, int storeId, int languageId);

        /// <summary>
        /// Gets the available currencies
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the currencies
        /// </returns>
        Task<IList<Currency>> GetAvailableCurrenciesAsync(int storeId);

        /// <summary>
        /// Gets the order currency
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the order currency
        /// </returns>
        Task<Currency> GetOrderCurrencyAsync(Customer customer, int storeId);

        /// <summary>
        /// Sets the customer currency
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="currencyId">Currency identifier</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SetCustomerCurrencyAsync(Customer customer, int storeId, int currencyId);

        /// <summary>
        /// Ensures the customer currency has been set
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task EnsureCustomerCurrencyAsync(Customer customer, int storeId);

        /// <summary>
        /// Uses the order currency in the work context
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task UseOrderCurrencyInWorkContextAsync(Customer customer, int storeId);

        /// <summary>
        /// Converts the amount to the primary store currency
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="amount">Amount</param>
        /// <returns>
        /// The task result contains the amount converted to the primary store currency
        /// </returns>
        Task<decimal?> ConvertToPrimaryAsync(Customer customer, int storeId, decimal? amount);

        /// <summary>
        /// Converts the customer entered price to the primary store currency
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="product">Product</param>
        /// <param name="amount">Amount</param>
        /// <returns>
        /// The task result contains the amount converted to the primary store currency
        /// </returns>
        Task<decimal> ConvertCustomerEnteredPriceAsync(Customer customer, int storeId, Product product, decimal amount);

        #endregion

        #region Cart

        /// <summary>
        /// Gets the cart
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the cart
        /// </returns>
        Task<IList<ShoppingCartItem>> GetCartAsync(Customer customer, int storeId);

        /// <summary>
        /// Adds the product to the cart
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="product">Product</param>
        /// <param name="attributesXml">XML of the product attributes</param>
        /// <param name="customerEnteredPrice">Customer entered price</param>
        /// <param name="rentalStartDate">Rental start date</param>
        /// <param name="rentalEndDate">Rental end date</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="unitPrice">Unit price</param>
        /// <returns>
        /// The task result contains the warnings
        /// </returns>
        Task<IList<string>> AddProductAsync(Customer customer, int storeId, Product product, string attributesXml, decimal customerEnteredPrice,
        DateTime? rentalStartDate, DateTime? rentalEndDate, int quantity, decimal? unitPrice);

        /// <summary>
        /// Gets the product's minimum quantity
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>
        /// The product's minimum quantity
        /// </returns>
        int GetMinimumQuantity(Product product);

        /// <summary>
        /// Gets the quantities to add
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="product">Product</param>
        /// <param name="attributesXml">XML of the product attributes</param>
        /// <param name="customerEnteredPrice">Customer entered price</param>
        /// <param name="rentalStartDate">Rental start date</param>
        /// <param name="rentalEndDate">Rental end date</param>
        /// <returns>
        /// The task result contains the quantities to add
        /// </returns>
        Task<(int QuantityToAdd, int RequiredQuantity)> GetQuantityToAddAsync(Customer customer, int storeId, Product product, string attributesXml,
        decimal customerEnteredPrice, DateTime? rentalStartDate, DateTime? rentalEndDate);

        /// <summary>
        /// Updates the cart item
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="shoppingCartItemId">Shopping cart item identifier</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="unitPrice">Unit price</param>
        /// <param name="resetUnitPrice">Whether to reset the unit price</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> UpdateCartItemAsync(Customer customer, int storeId, int shoppingCartItemId, int quantity, decimal? unitPrice, bool resetUnitPrice);

        /// <summary>
        /// Removes the cart item
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="shoppingCartItemId">Shopping cart item identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemoveCartItemAsync(Customer customer, int storeId, int shoppingCartItemId);

        /// <summary>
        /// Gets the cart warnings
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="cart">Cart</param>
        /// <returns>
        /// The task result contains the errors and the warnings
        /// </returns>
        Task<(IList<string> Errors, IDictionary<int, IList<string>> Warnings)> GetCartWarningsAsync(Customer customer, int storeId, IList<ShoppingCartItem> cart);

        #endregion

        #region Address

        /// <summary>
        /// Sets the billing address
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="addressId">Address identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SetBillingAddressAsync(Customer customer, int storeId, int addressId);

        /// <summary>
        /// Sets the shipping address
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="addressId">Address identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SetShippingAddressAsync(Customer customer, int storeId, int addressId);

        #endregion

        #region Checkout attribute

        /// <summary>
        /// Saves the checkout attributes
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="form">Checkout attributes from a form</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SaveCheckoutAttributesAsync(Customer customer, int storeId, IFormCollection form);

        /// <summary>
        /// Gets the hidden checkout attribute identifiers
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the hidden checkout attribute identifiers
        /// </returns>
        Task<IList<int>> GetHiddenCheckoutAttributeIdsAsync(Customer customer, int storeId);

        #endregion

        #region Shipping

        /// <summary>
        /// Calculates the shipping
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the shipping options, the pickup points and the shipping method warnings
        /// </returns>
        Task<(IList<ShippingOption> ShippingOptions, IList<PickupPoint> PickupPoints, IList<string> Warnings)> CalculateShippingAsync(Customer customer,
        int storeId);

        /// <summary>
        /// Gets the offered shipping options
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the shipping options
        /// </returns>
        Task<IList<ShippingOption>> GetOfferedShippingOptionsAsync(Customer customer, int storeId);

        /// <summary>
        /// Gets the offered pickup points
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the pickup points
        /// </returns>
        Task<IList<PickupPoint>> GetOfferedPickupPointsAsync(Customer customer, int storeId);

        /// <summary>
        /// Gets the selected shipping option
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the shipping option
        /// </returns>
        Task<ShippingOption> GetSelectedShippingOptionAsync(Customer customer, int storeId);

        /// <summary>
        /// Selects the shipping option
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="name">Name</param>
        /// <param name="systemName">System name</param>
        /// <param name="customShippingTotal">Custom shipping total</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SelectShippingOptionAsync(Customer customer, int storeId, string name, string systemName, decimal? customShippingTotal);

        /// <summary>
        /// Selects the custom shipping option
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="name">Name</param>
        /// <param name="shippingTotal">Shipping total</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SelectCustomShippingOptionAsync(Customer customer, int storeId, string name, decimal shippingTotal);

        /// <summary>
        /// Selects the pickup point
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="pickupPointId">Pickup point identifier</param>
        /// <param name="providerSystemName">Provider system name</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SelectPickupPointAsync(Customer customer, int storeId, string pickupPointId, string providerSystemName);

        #endregion

        #region Payment method

        /// <summary>
        /// Gets the payment methods
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="cart">Cart</param>
        /// <returns>
        /// The task result contains the payment methods
        /// </returns>
        Task<IList<IPaymentMethod>> GetPaymentMethodsAsync(Customer customer, int storeId, IList<ShoppingCartItem> cart);

        /// <summary>
        /// Gets the selected payment method
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the payment method
        /// </returns>
        Task<string> GetSelectedPaymentMethodAsync(Customer customer, int storeId);

        /// <summary>
        /// Selects the payment method
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="paymentMethodSystemName">Payment method system name</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> SelectPaymentMethodAsync(Customer customer, int storeId, string paymentMethodSystemName);

        /// <summary>
        /// Uses the phone order only payment methods
        /// </summary>
        void UsePhoneOrderOnlyPaymentMethods();

        /// <summary>
        /// Checks whether the specified payment method is a phone order only payment method
        /// </summary>
        /// <param name="paymentMethodSystemName">Payment method system name</param>
        /// <returns>
        /// The value indicating whether the specified payment method is a phone order only payment method
        /// </returns>
        bool IsPhoneOrderOnlyPaymentMethod(string paymentMethodSystemName);

        /// <summary>
        /// Checks whether the specified payment method supports the admin phone order payment
        /// </summary>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The value indicating whether the specified payment method supports the admin phone order payment
        /// </returns>
        bool SupportsAdminPhoneOrderPayment(IPaymentMethod paymentMethod);

        /// <summary>
        /// Checks whether the specified payment method supports the admin phone order payment
        /// </summary>
        /// <param name="paymentMethodSystemName">Payment method system name</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result indicates whether the specified payment method supports the admin phone order payment
        /// </returns>
        Task<bool> SupportsAdminPhoneOrderPaymentAsync(string paymentMethodSystemName, Customer customer, int storeId);

        /// <summary>
        /// Validates the phone order admin payment
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> ValidatePayByAdminAsync(Customer customer, int storeId);

        /// <summary>
        /// Checks whether the specified payment method supports the phone order payment via page
        /// </summary>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The value indicating whether the specified payment method supports the phone order payment via page
        /// </returns>
        bool SupportsPhoneOrderPaymentPage(IPaymentMethod paymentMethod);

        /// <summary>
        /// Gets the admin phone order view component name
        /// </summary>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The admin phone order view component name
        /// </returns>
        string GetAdminPhoneOrderViewComponent(IPaymentMethod paymentMethod);

        /// <summary>
        /// Checks whether the specified payment method places an order after the payment
        /// </summary>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The value indicating whether the specified payment method places an order after the payment
        /// </returns>
        bool PlacesOrderAfterPayment(IPaymentMethod paymentMethod);

        /// <summary>
        /// Gets the payment URL
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <param name="customer">Customer</param>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The task result contains the payment URL
        /// </returns>
        Task<string> GetPaymentUrlAsync(PhoneOrder phoneOrder, Customer customer, IPaymentMethod paymentMethod);

        /// <summary>
        /// Checks whether the phone order requires an online payment
        /// </summary>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>
        /// The task result indicates whether the phone order requires an online payment
        /// </returns>
        Task<bool> RequiresOnlinePaymentAsync(IPaymentMethod paymentMethod);

        /// <summary>
        /// Prepares the offline payment request
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the payment request and the errors
        /// </returns>
        Task<(ProcessPaymentRequest PaymentRequest, IList<string> Errors)> PrepareOfflinePaymentRequestAsync(Customer customer, int storeId);

        #endregion

        #region Other

        /// <summary>
        /// Applies the discount coupon code
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="couponCode">Coupon code</param>
        /// <returns>
        /// The task result indicates whether the discount was applied and the error
        /// </returns>
        Task<(bool Applied, IList<string> Error)> ApplyDiscountCouponAsync(Customer customer, int storeId, string couponCode);

        /// <summary>
        /// Removes the discount coupon code
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="couponCode">Coupon code</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemoveDiscountCouponAsync(Customer customer, int storeId, string couponCode);

        /// <summary>
        /// Applies the gift card
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="giftCardCouponCode">Gift card coupon code</param>
        /// <returns>
        /// The task result indicates whether the gift card was applied and the error
        /// </returns>
        Task<(bool Applied, string Error)> ApplyGiftCardAsync(Customer customer, int storeId, string giftCardCouponCode);

        /// <summary>
        /// Removes the gift card
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="giftCardId">Gift card identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemoveGiftCardAsync(Customer customer, int storeId, int giftCardId);

        /// <summary>
        /// Sets whether to use reward points
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="useRewardPoints">Whether to use reward points</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SetUseRewardPointsAsync(Customer customer, int storeId, bool useRewardPoints);

        #endregion

        #region Order processing

        /// <summary>
        /// Validates the order
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="paymentMethodRequired">Whether the payment method is required</param>
        /// <returns>
        /// The task result contains the errors
        /// </returns>
        Task<IList<string>> ValidateOrderAsync(Customer customer, int storeId, bool paymentMethodRequired = true);

        /// <summary>
        /// Places the phone order
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <param name="customer">Customer</param>
        /// <param name="processPaymentRequest">Process payment request</param>
        /// <param name="enteredByAdmin">Whether the phone order is entered by admin</param>
        /// <param name="markAsPaid">Whether to mark the order as paid</param>
        /// <param name="createdOnUtc">Entered date</param>
        /// <returns>
        /// The task result contains the place order result
        /// </returns>
        Task<PlaceOrderResult> PlaceOrderAsync(PhoneOrder phoneOrder, Customer customer, ProcessPaymentRequest processPaymentRequest, bool enteredByAdmin,
        bool markAsPaid = false, DateTime? createdOnUtc = null);

        /// <summary>
        /// Prepares the price changes note
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="cart">Cart</param>
        /// <returns>
        /// The task result contains the price changes note
        /// </returns>
        Task<string> PreparePriceChangesNoteAsync(Customer customer, int storeId, IList<ShoppingCartItem> cart);

        /// <summary>
        /// Adds the placed order notes
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <param name="order">Order</param>
        /// <param name="paymentNote">Payment note</param>
        /// <param name="priceChangesNote">Price changes note</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task AddPlacedOrderNotesAsync(PhoneOrder phoneOrder, Order order, string paymentNote, string priceChangesNote);

        #endregion
    }
}
