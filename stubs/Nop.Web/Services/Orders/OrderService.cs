// Stand-in for the host (nopCommerce): orders, order items and order notes. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int pageIndex = 0, int pageSize = int.MaxValue);
        Task UpdateOrderAsync(Order order);
        Task InsertOrderNoteAsync(OrderNote orderNote);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<OrderNote> _orderNoteRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<OrderNote> orderNoteRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _orderNoteRepository = orderNoteRepository;
        }

        public async Task<Order> GetOrderByIdAsync(int orderId)
        {
            return orderId > 0 ? await _orderRepository.GetByIdAsync(orderId) : null;
        }

        /// <summary>
        /// The host's order search takes many more filters, such as order, payment and shipping
        /// status, dates, product and vendor. This stub filters only by store and customer, and it
        /// always hides deleted orders.
        /// </summary>
        public async Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _orderRepository.Table.Where(o => !o.Deleted);
            if (storeId > 0)
                query = query.Where(o => o.StoreId == storeId);
            if (customerId > 0)
                query = query.Where(o => o.CustomerId == customerId);
            return await query.OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).ToPagedListAsync(pageIndex, pageSize);
        }

        public Task UpdateOrderAsync(Order order)
        {
            return _orderRepository.UpdateAsync(order);
        }

        public Task InsertOrderNoteAsync(OrderNote orderNote)
        {
            return _orderNoteRepository.InsertAsync(orderNote);
        }
    }
}
