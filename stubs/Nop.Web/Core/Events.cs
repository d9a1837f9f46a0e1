// Stand-in for the host (nopCommerce): event messages (entity events, order placed, cart unit price, system warnings). Not the real host.
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class GetShoppingCartItemUnitPriceEvent
    {
        public ShoppingCartItem ShoppingCartItem { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal DiscountAmount { get; set; }
        public List<Discount> AppliedDiscounts { get; set; }
        public bool StopProcessing { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class OrderPlacedEvent
    {
        public OrderPlacedEvent(Order order) => Order = order;
        public Order Order { get; }
    }
}

namespace Nop.Services.Events
{
    public class SystemWarningCreatedEvent
    {
        public IList<Nop.Web.Areas.Admin.Models.Common.SystemWarningModel> SystemWarnings { get; } = new List<Nop.Web.Areas.Admin.Models.Common.SystemWarningModel>();
    }
}

namespace Nop.Core.Http
{
    public static class NopCookieDefaults
    {
        public const string Prefix = ".Nop.";
        public const string CustomerCookie = "Customer";
    }
}
