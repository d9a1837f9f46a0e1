using System.Net;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models.Extensions;
using PaymentState = Nop.Core.Domain.Orders.PaymentStatus;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;

/// <summary>
/// Represents the phone order model factory implementation
/// </summary>
public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
{
    #region Methods

    /// <summary>
    /// Prepare the phone order product search model
    /// </summary>
    /// <param name="searchModel">Phone order product search model</param>
    /// <param name="customer">The target customer</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the phone order product search model
    /// </returns>
    public async Task<ProductLookupSearchModel> PrepareProductSearchModelAsync(ProductLookupSearchModel searchModel, Customer customer)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.CustomerId = customer?.Id ?? 0;

        //prepare available categories
        await _baseAdminModelFactory.PrepareCategoriesAsync(searchModel.AvailableCategories);

        //prepare available manufacturers
        await _baseAdminModelFactory.PrepareManufacturersAsync(searchModel.AvailableManufacturers);

        //prepare available vendors
        await _baseAdminModelFactory.PrepareVendorsAsync(searchModel.AvailableVendors);

        //prepare grid
        searchModel.SetPopupGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepare paged phone order product list model
    /// </summary>
    /// <param name="searchModel">Phone order product search model</param>
    /// <param name="customer">The target customer</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the phone order product list model
    /// </returns>
    public async Task<ProductLookupListModel> PrepareProductLookupListModelAsync(ProductLookupSearchModel searchModel, Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(searchModel);
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var store = await _storeService.GetStoreByIdAsync(storeId);
            var currency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);

            //include subcategories
            var categoryIds = new List<int>();
            if (searchModel.SearchCategoryId > 0)
            {
                categoryIds.Add(searchModel.SearchCategoryId);
                categoryIds.AddRange(await _categoryService.GetChildCategoryIdsAsync(searchModel.SearchCategoryId, showHidden: true));
            }

            //get products
            var products = await _productService.SearchProductsAsync(pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                categoryIds: categoryIds,
                manufacturerIds: searchModel.SearchManufacturerId > 0 ? new List<int> { searchModel.SearchManufacturerId } : null,
                storeId: storeId,
                vendorId: searchModel.SearchVendorId,
                productType: ProductType.SimpleProduct,
                keywords: searchModel.SearchProductName,
                orderBy: ProductSortingEnum.NameAsc);

            //prepare grid model
            var model = await new ProductLookupListModel().PrepareToGridAsync(searchModel, products, () =>
            {
                return products.SelectAwait(async product => await PrepareProductLookupModelAsync(product, customer, currency));
            });

            if (searchModel.SearchInStockOnly)
                model.Data = model.Data.Where(p => p.InStock).ToList();

            return model;
        });
    }

    /// <summary>
    /// Prepare product configure model
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="customer">Customer</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the product configure model
    /// </returns>
    public async Task<ProductConfigureModel> PrepareProductConfigureModelAsync(Product product, Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(product);
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var order = new Order { CustomerId = customer.Id, StoreId = storeId };
            var productModel = await _orderModelFactory.PrepareAddProductToOrderModelAsync(new AddProductToOrderModel(), order, product);

            //set the default values for some fields
            productModel.Quantity = _phoneOrderProcessingService.GetMinimumQuantity(product);

            var quantityHints = new List<string>();
            if (product.OrderMinimumQuantity > 1)
                quantityHints.Add(string.Format(await GetResourceAsync(PhoneAndManualOrdersLocaleKeys.QuantityMinimumHint), product.OrderMinimumQuantity));

            var allowedQuantities = _productService.ParseAllowedQuantities(product);
            if (allowedQuantities.Any())
                quantityHints.Add(string.Format(await GetResourceAsync(PhoneAndManualOrdersLocaleKeys.QuantityAllowedHint), string.Join(", ", allowedQuantities)));

            //prepare customer and enter prices
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, decimal.Zero, true, productModel.Quantity);

            //prepare stock message
            var (stockMessage, _) = await PrepareProductStockInfoAsync(product, null);

            //format prices
            var currency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);
            if (currency is not null && currency.Id != (await GetWorkingCurrencyAsync())?.Id)
            {
                foreach (var attributeValue in productModel.ProductAttributes.SelectMany(attribute => attribute.Values))
                {
                    if (string.IsNullOrEmpty(attributeValue.PriceAdjustment) || attributeValue.PriceAdjustment.EndsWith('%'))
                        continue;

                    attributeValue.PriceAdjustment = attributeValue.PriceAdjustmentValue > decimal.Zero
                        ? $"+{await FormatPriceAsync(attributeValue.PriceAdjustmentValue, currency)}"
                        : $"-{await FormatPriceAsync(-attributeValue.PriceAdjustmentValue, currency)}";
                }
            }

            var model = new ProductConfigureModel
            {
                CustomerId = customer.Id,
                Product = productModel,
                Sku = product.Sku,
                PictureUrl = await GetProductThumbnailUrlAsync(product, null, 100),
                Price = await FormatPriceAsync(finalPrice, currency),
                StockMessage = stockMessage,
                QuantityHint = string.Join(" ", quantityHints),
                AllowPriceOverride = _phoneOrderSettings.AllowPriceOverride && !product.CustomerEntersPrice,
                CustomerEntersPrice = product.CustomerEntersPrice,
                CurrencyCode = await GetCurrencyCodeAsync(currency, storeId)
            };

            model.Product.UnitPriceInclTax = finalPrice;

            if (product.CustomerEntersPrice)
            {
                model.CustomerEnteredPrice = await ConvertPriceToCurrencyAsync(product.MinimumCustomerEnteredPrice, currency);
                model.CustomerEnteredPriceRange = string.Format(await GetResourceAsync(PhoneAndManualOrdersLocaleKeys.CustomerEntersPriceRange), await FormatPriceAsync(product.MinimumCustomerEnteredPrice, currency), await FormatPriceAsync(product.MaximumCustomerEnteredPrice, currency));
            }

            return model;
        });
    }

    /// <summary>
    /// Prepare the phone order search model
    /// </summary>
    /// <param name="searchModel">Phone order search model</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the order search model
    /// </returns>
    public async Task<PhoneOrderSearchModel> PreparePhoneOrderSearchModelAsync(PhoneOrderSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        //prepare available statuses
        searchModel.AvailableStatuses.Add(new SelectListItem
        {
            Text = await GetResourceAsync(PhoneAndManualOrdersLocaleKeys.All),
            Value = "0"
        });

        foreach (var status in Enum.GetValues<PhoneOrderStatus>())
        {
            searchModel.AvailableStatuses.Add(new SelectListItem
            {
                Text = await GetResourceAsync($"{PhoneAndManualOrdersLocaleKeys.PhoneOrderStatus}.{status}"),
                Value = ((int)status).ToString()
            });
        }

        //prepare grid
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepare paged order list model
    /// </summary>
    /// <param name="searchModel">Phone order search model</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the order list model
    /// </returns>
    public async Task<PhoneOrderListModel> PreparePhoneOrderListModelAsync(PhoneOrderSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var customerId = 0;
        if (!string.IsNullOrWhiteSpace(searchModel.SearchEmail))
        {
            customerId = (await _customerService.GetCustomerByEmailAsync(searchModel.SearchEmail.Trim()))?.Id ?? -1;
        }
        IPagedList<PhoneOrder> phoneOrders;
        if (customerId < 0)
        {
            phoneOrders = new PagedList<PhoneOrder>(new List<PhoneOrder>(), searchModel.Page - 1, searchModel.PageSize);
        }
        else
        {
            phoneOrders = await _phoneOrderService.SearchPhoneOrdersAsync(0, customerId, 0,
                searchModel.SearchStatusId > 0 ? (PhoneOrderStatus?)searchModel.SearchStatusId : null,
                null, null, searchModel.Page - 1, searchModel.PageSize);
        }

        //prepare grid model
        return await new PhoneOrderListModel().PrepareToGridAsync(searchModel, phoneOrders, () =>
        {
            return phoneOrders.SelectAwait(async phoneOrder => await PreparePhoneOrderModelAsync(phoneOrder));
        });
    }

    /// <summary>
    /// Prepares a URL to be used for initiating an order payment
    /// </summary>
    /// <param name="phoneOrder">Phone order</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the payment URL
    /// </returns>
    public async Task<string> GetPaymentUrlAsync(PhoneOrder phoneOrder)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);

        var store = await _storeService.GetStoreByIdAsync(phoneOrder.StoreId) ?? await _storeContext.GetCurrentStoreAsync();
        var storeUrl = string.IsNullOrEmpty(store?.Url) ? _webHelper.GetStoreLocation() : store.Url;
        if (!storeUrl.EndsWith('/'))
            storeUrl += "/";

        return $"{storeUrl}{PhoneAndManualOrdersRoutes.PaymentPagePath}/{phoneOrder.PhoneOrderGuid}";
    }

    /// <summary>
    /// Get an customer shopping cart total
    /// </summary>
    /// <param name="customer">The target customer</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public async Task<decimal?> GetOrderTotalAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var shoppingCart = await _phoneOrderProcessingService.GetCartAsync(customer, storeId);
            if (!shoppingCart.Any())
                return null;

            var (shoppingCartTotal, _, _, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart);

            return shoppingCartTotal;
        });
    }

    internal static string Encode(string value) => WebUtility.HtmlEncode(value ?? string.Empty);

    #endregion
}
