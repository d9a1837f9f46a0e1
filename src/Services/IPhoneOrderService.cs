using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Represents the phone order service
    /// </summary>
    public interface IPhoneOrderService
    {
        /// <summary>
        /// Gets the phone order
        /// </summary>
        /// <param name="phoneOrderId">Phone order identifier</param>
        /// <returns>
        /// The task result contains the phone order
        /// </returns>
        Task<PhoneOrder> GetPhoneOrderByIdAsync(int phoneOrderId);

        /// <summary>
        /// Gets the phone order
        /// </summary>
        /// <param name="phoneOrderGuid">Phone order GUID</param>
        /// <returns>
        /// The task result contains the phone order
        /// </returns>
        Task<PhoneOrder> GetPhoneOrderByGuidAsync(Guid phoneOrderGuid);

        /// <summary>
        /// Gets the phone order with the open status
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the phone order
        /// </returns>
        Task<PhoneOrder> GetOpenPhoneOrderAsync(int customerId, int storeId);

        /// <summary>
        /// Checks whether the phone order with the open status exists
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result indicates whether the phone order with the open status exists
        /// </returns>
        Task<bool> IsPhoneOrderActiveAsync(int customerId, int storeId);

        /// <summary>
        /// Searches the phone orders
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="createdByCustomerId">Created by customer identifier</param>
        /// <param name="status">Phone order status</param>
        /// <param name="createdFromUtc">Date created from (UTC)</param>
        /// <param name="createdToUtc">Date created to (UTC)</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>
        /// The task result contains the paged list of phone orders
        /// </returns>
        Task<IPagedList<PhoneOrder>> SearchPhoneOrdersAsync(int storeId = 0, int customerId = 0, int createdByCustomerId = 0, PhoneOrderStatus? status = null,
        DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int pageIndex = 0, int pageSize = int.MaxValue);

        /// <summary>
        /// Inserts the phone order
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task InsertPhoneOrderAsync(PhoneOrder phoneOrder);

        /// <summary>
        /// Updates the phone order
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task UpdatePhoneOrderAsync(PhoneOrder phoneOrder);

        /// <summary>
        /// Deletes the phone order
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task DeletePhoneOrderAsync(PhoneOrder phoneOrder);

        /// <summary>
        /// Gets the price overrides
        /// </summary>
        /// <returns>
        /// The task result contains the dictionary of the shopping cart item identifier and the price override
        /// </returns>
        Task<IDictionary<int, PhoneOrderPriceOverride>> GetAllPriceOverridesAsync();

        /// <summary>
        /// Gets the shopping cart item price override
        /// </summary>
        /// <param name="shoppingCartItem">Shopping cart item</param>
        /// <returns>
        /// The task result contains the price override
        /// </returns>
        Task<decimal?> GetPriceOverrideAsync(ShoppingCartItem shoppingCartItem);

        /// <summary>
        /// Sets the shopping cart item price override
        /// </summary>
        /// <param name="shoppingCartItem">Shopping cart item</param>
        /// <param name="unitPrice">Price override</param>
        /// <param name="quantity">Quantity</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SetPriceOverrideAsync(ShoppingCartItem shoppingCartItem, decimal unitPrice, int? quantity = null);

        /// <summary>
        /// Syncs the shopping cart item price override quantity
        /// </summary>
        /// <param name="shoppingCartItem">Shopping cart item</param>
        /// <param name="quantity">Quantity</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SyncPriceOverrideAsync(ShoppingCartItem shoppingCartItem, int? quantity = null);

        /// <summary>
        /// Removes the shopping cart item price override
        /// </summary>
        /// <param name="shoppingCartItemId">Shopping cart item identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemovePriceOverrideAsync(int shoppingCartItemId);

        /// <summary>
        /// Removes the shopping cart item price overrides
        /// </summary>
        /// <param name="shoppingCartItemIds">Shopping cart item identifiers</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemovePriceOverridesAsync(IEnumerable<int> shoppingCartItemIds);

        /// <summary>
        /// Removes the phone order cart item price overrides
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemovePriceOverridesByCustomerAsync(int customerId, int storeId);
    }
}
