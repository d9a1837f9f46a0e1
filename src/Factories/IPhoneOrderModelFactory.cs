using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Web.Areas.Admin.Factories;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone order model factory
    /// </summary>
    public interface IPhoneOrderModelFactory
    {
        /// <summary>
        /// Prepare the create order model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>
        /// The task result contains the create order model
        /// </returns>
        Task<CreateOrderModel> PrepareCreateOrderModelAsync(Customer customer, PhoneOrder phoneOrder);

        /// <summary>
        /// Prepare the customer info model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <returns>
        /// The task result contains the customer info model
        /// </returns>
        Task<CustomerInfoModel> PrepareCustomerInfoModelAsync(Customer customer);

        /// <summary>
        /// Prepare the order panels model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="shippingMessages">Shipping messages</param>
        /// <returns>
        /// The task result contains the order panels model
        /// </returns>
        Task<OrderPanelsModel> PrepareOrderPanelsModelAsync(Customer customer, int storeId, IList<string> shippingMessages = null);

        /// <summary>
        /// Prepare the addresses model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the addresses model
        /// </returns>
        Task<AddressesModel> PrepareAddressesModelAsync(Customer customer, int storeId);

        /// <summary>
        /// Prepare the checkout attribute models
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the checkout attribute models
        /// </returns>
        Task<IList<PhoneOrderCheckoutAttributeModel>> PrepareCheckoutAttributeModelsAsync(Customer customer, int storeId);

        /// <summary>
        /// Prepare the address model
        /// </summary>
        /// <param name="model">Address model</param>
        /// <param name="customer">Customer</param>
        /// <param name="address">Address</param>
        /// <param name="excludeProperties">Whether to exclude properties</param>
        /// <returns>
        /// The task result contains the address model
        /// </returns>
        Task<PhoneOrderAddressModel> PrepareAddressModelAsync(PhoneOrderAddressModel model, Customer customer, Address address, bool excludeProperties = false);

        /// <summary>
        /// Prepare the found products models
        /// </summary>
        /// <param name="term">Search term</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the found products models
        /// </returns>
        Task<IList<ProductLookupModel>> SearchProductsAsync(string term, Customer customer, int storeId);

        /// <summary>
        /// Prepare the product search model
        /// </summary>
        /// <param name="searchModel">Product lookup search model</param>
        /// <param name="customer">Customer</param>
        /// <returns>
        /// The task result contains the product search model
        /// </returns>
        Task<ProductLookupSearchModel> PrepareProductSearchModelAsync(ProductLookupSearchModel searchModel, Customer customer);

        /// <summary>
        /// Prepare the product lookup list model
        /// </summary>
        /// <param name="searchModel">Product lookup search model</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the product lookup list model
        /// </returns>
        Task<ProductLookupListModel> PrepareProductLookupListModelAsync(ProductLookupSearchModel searchModel,
        Customer customer, int storeId);

        /// <summary>
        /// Prepare the product configure model
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the product configure model
        /// </returns>
        Task<ProductConfigureModel> PrepareProductConfigureModelAsync(Nop.Core.Domain.Catalog.Product product, Customer customer, int storeId);

        /// <summary>
        /// Prepare the phone order search model
        /// </summary>
        /// <param name="searchModel">Phone order search model</param>
        /// <returns>
        /// The task result contains the phone order search model
        /// </returns>
        Task<PhoneOrderSearchModel> PreparePhoneOrderSearchModelAsync(PhoneOrderSearchModel searchModel);

        /// <summary>
        /// Prepare the phone order list model
        /// </summary>
        /// <param name="searchModel">Phone order search model</param>
        /// <returns>
        /// The task result contains the phone order list model
        /// </returns>
        Task<PhoneOrderListModel> PreparePhoneOrderListModelAsync(PhoneOrderSearchModel searchModel);

        /// <summary>
        /// Prepare the payment page model
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <param name="customer">Customer</param>
        /// <param name="openedByAdmin">Whether the payment page is opened by admin</param>
        /// <returns>
        /// The task result contains the payment page model
        /// </returns>
        Task<PaymentPageModel> PreparePaymentPageModelAsync(PhoneOrder phoneOrder, Customer customer, bool openedByAdmin);

        /// <summary>
        /// Prepare the payment completed model
        /// </summary>
        /// <param name="order">Order</param>
        /// <param name="openedByAdmin">Whether the payment page is opened by admin</param>
        /// <returns>
        /// The task result contains the payment completed model
        /// </returns>
        Task<PaymentCompletedModel> PreparePaymentCompletedModelAsync(Order order, bool openedByAdmin);

        /// <summary>
        /// Get the payment URL
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>
        /// The task result contains the payment URL
        /// </returns>
        Task<string> GetPaymentUrlAsync(PhoneOrder phoneOrder);

        /// <summary>
        /// Get the order total
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>
        /// The task result contains the order total value
        /// </returns>
        Task<decimal?> GetOrderTotalAsync(Customer customer, int storeId);
    }
}
