/*
 * Admin actions for finding products and editing the phone order's cart, plus the address edit
 * form. The read-only lookups (search, browse list, configure form and address form) resolve the
 * customer through GetCustomerByIdAsync and call the model factory directly. Cart changes go
 * through EditAsync, so they run the access check and the exclusive section and return refreshed
 * content. Prices are parsed before that and handed to the service through the conversion helpers.
 * Refresh only rebuilds the content, with addresses included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers
{
    public partial class PhoneOrderController : BaseAdminController
    {
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> ProductSearch(int customerId, string term)
        {
            var customer = await GetCustomerByIdAsync(customerId);
            // A term shorter than two characters after trimming, e.g. " a ", returns an empty
            // array; the untrimmed term is what reaches the search.
            if (customer == null || string.IsNullOrWhiteSpace(term) || term.Trim().Length < 2)
                return Json(Array.Empty<object>());

            var store = await _storeContext.GetCurrentStoreAsync();
            var products = await _phoneOrderModelFactory.SearchProductsAsync(term, customer, store.Id);
            return Json(products.Select(p => new
            {
                id = p.Id,
                name = p.Name,
                sku = p.Sku,
                pictureUrl = p.PictureUrl,
                price = p.Price,
                priceValue = p.PriceValue,
                stockMessage = p.StockMessage,
                inStock = p.InStock,
                published = p.Published,
                requiresConfiguration = p.RequiresConfiguration,
                combinationId = p.CombinationId
            }));
        }

        [HttpPost]
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> ProductBrowseList(ProductLookupSearchModel searchModel)
        {
            var customer = await GetCustomerByIdAsync(searchModel.CustomerId);
            // An invalid customer yields an empty list model rather than an error.
            if (customer == null)
                return Json(new ProductLookupListModel());

            var store = await _storeContext.GetCurrentStoreAsync();
            var model = await _phoneOrderModelFactory.PrepareProductLookupListModelAsync(searchModel, customer, store.Id);
            return Json(model);
        }

        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> ProductConfigure(int customerId, int productId)
        {
            var customer = await GetCustomerByIdAsync(customerId);
            var product = await _productService.GetProductByIdAsync(productId);
            // A missing customer and a missing or deleted product both return the same not-found
            // text as plain content, not JSON.
            if (customer == null || product == null || product.Deleted)
            {
                var message = await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.ProductNotFound");
                return Content(message);
            }

            var store = await _storeContext.GetCurrentStoreAsync();
            var model = await _phoneOrderModelFactory.PrepareProductConfigureModelAsync(product, customer, store.Id);
            return PartialView(PhoneAndManualOrdersConstants.ProductConfigureViewPath, model);
        }

        [HttpPost]
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> AddProduct(int customerId, int productId, int quantity, string unitPrice, string customerEnteredPrice, int combinationId, IFormCollection form)
        {
            // Both prices are parsed before EditAsync. If either text is rejected, the request
            // fails with the invalid price text and the cart is untouched.
            if (!TryParseNullableDecimal(unitPrice, out var unitPriceValue) || !TryParseNullableDecimal(customerEnteredPrice, out var customerEnteredPriceValue))
            {
                var message = await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.InvalidPrice");
                return ErrorJson(message);
            }

            return await EditAsync(customerId, async (customer, storeId) =>
            {
                var product = await _productService.GetProductByIdAsync(productId);
                // A missing or deleted product ends the change with one error.
                if (product == null || product.Deleted)
                {
                    var errors = new List<string>
                    {
                        await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.ProductNotFound")
                    };
                    return (errors, new List<string>());
                }

                DateTime? rentalStartDate = null;
                DateTime? rentalEndDate = null;
                var warnings = new List<string>();
                string attributesXml;

                // A combination id takes its attribute XML from that combination, which must
                // belong to the product. This path parses no rental dates, so they stay null.
                if (combinationId > 0)
                {
                    var combination = await _productAttributeService.GetProductAttributeCombinationByIdAsync(combinationId);
                    if (combination == null || combination.ProductId != product.Id)
                    {
                        var errors = new List<string>
                        {
                            await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.ProductNotFound")
                        };
                        return (errors, new List<string>());
                    }

                    attributesXml = combination.AttributesXml;
                }
                else
                {
                    // Without a combination, attributes and rental dates are parsed from the
                    // posted form; parser warnings stop the add and are returned as errors.
                    attributesXml = await _productAttributeParser.ParseProductAttributesAsync(product, form, warnings);
                    _productAttributeParser.ParseRentalDates(product, form, out rentalStartDate, out rentalEndDate);
                }

                if (warnings.Any())
                {
                    return (warnings, new List<string>());
                }

                // For a customer-entered price, the entered value (null treated as 0) is converted
                // and no unit price override is passed. Otherwise the entered price is 0 and the
                // unit price goes through ConvertToPrimaryAsync.
                var enteredPrice = product.CustomerEntersPrice
                    ? await _phoneOrderProcessingService.ConvertCustomerEnteredPriceAsync(customer, storeId, product, customerEnteredPriceValue ?? 0)
                    : 0m;
                var unitPricePrimary = product.CustomerEntersPrice
                    ? null
                    : await _phoneOrderProcessingService.ConvertToPrimaryAsync(customer, storeId, unitPriceValue);

                var messages = new List<string>();
                // A quantity of zero or less lets the service choose the quantity. For example, if
                // it returns (3, 2), quantity becomes 3 and 2 fills the already-in-cart text.
                if (quantity <= 0)
                {
                    (quantity, var itemQuantity) = await _phoneOrderProcessingService.GetQuantityToAddAsync(
                        customer,
                        storeId,
                        product,
                        attributesXml,
                        enteredPrice,
                        rentalStartDate,
                        rentalEndDate);

                    // Explanations are added only when the chosen quantity is above 1: the cart
                    // count, the minimum when that is above 1, and any allowed quantities joined
                    // with commas, e.g. "5, 10".
                    if (quantity > 1)
                    {
                        messages.Add(string.Format(await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.AlreadyInCart"), itemQuantity));
                        if (product.OrderMinimumQuantity > 1)
                            messages.Add(string.Format(await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.MinimumQuantity"), product.OrderMinimumQuantity));

                        var allowedQuantities = _productService.ParseAllowedQuantities(product);
                        if (allowedQuantities.Any())
                            messages.Add(string.Format(await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.AllowedQuantities"), string.Join(", ", allowedQuantities)));
                    }
                }

                // quantity is either the posted value or the one the service chose above;
                // unitPricePrimary is null for customer-entered prices.
                var addWarnings = await _phoneOrderProcessingService.AddProductAsync(customer, storeId, product, attributesXml,
                    enteredPrice, rentalStartDate, rentalEndDate, quantity, unitPricePrimary);

                await LogDebugInfoAsync($"PhoneOrder.AddProduct: CustomerId={customerId}, ProductId={productId}, CombinationId={combinationId}, Quantity={quantity}, UnitPrice={unitPriceValue}, UnitPricePrimary={unitPricePrimary}, Warnings={string.Join(" | ", addWarnings)}");
                // Warnings from the add go out as errors, and the explanatory messages are then
                // dropped so the two never show together.
                return (addWarnings, addWarnings.Any() ? new List<string>() : messages);
            }, false, false);
        }

        [HttpPost]
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> UpdateCartItem(int customerId, int itemId, int quantity, string unitPrice, bool resetUnitPrice)
        {
            // unitPrice is parsed before EditAsync; a rejected text returns the invalid price
            // error.
            if (!TryParseNullableDecimal(unitPrice, out var unitPriceValue))
            {
                var message = await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.Products.InvalidPrice");
                return ErrorJson(message);
            }

            return await EditAsync(customerId, async (customer, storeId) =>
            {
                var unitPricePrimary = await _phoneOrderProcessingService.ConvertToPrimaryAsync(customer, storeId, unitPriceValue);
                // resetUnitPrice is passed on unchanged next to the converted price; update
                // warnings are returned as errors.
                var warnings = await _phoneOrderProcessingService.UpdateCartItemAsync(customer, storeId, itemId, quantity, unitPricePrimary, resetUnitPrice);
                return (warnings, new List<string>());
            }, false, false);
        }

        [HttpPost]
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> RemoveCartItem(int customerId, int itemId)
        {
            // withAddresses is true here, unlike the other cart edits.
            return await EditAsync(customerId, async (customer, storeId) =>
            {
                await _phoneOrderProcessingService.RemoveCartItemAsync(customer, storeId, itemId);
                return NoMessages();
            }, true, false);
        }

        [HttpPost]
        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> Refresh(int customerId)
        {
            // Refresh makes no change and uses no exclusive section; it only checks access and the
            // customer, then rebuilds the content with addresses.
            var accessError = await CheckAccessAsync();
            if (!string.IsNullOrEmpty(accessError))
                return ErrorJson(accessError);

            var (customer, error) = await ValidateCustomerAsync(customerId);
            if (customer == null)
            {
                // A null error, as for an id of zero or less, falls back to the customer required
                // text.
                var message = error ?? await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.PhoneOrders.Customer.Required");
                return ErrorJson(message);
            }

            return await GetUpdatedContentOpenPhoneOrder(customer, null, true, false, null, null);
        }

        [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
        public async Task<IActionResult> AddressEdit(int customerId, int addressId, string addressType)
        {
            var customer = await GetCustomerByIdAsync(customerId);
            if (customer == null)
            {
                var message = await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.PhoneOrders.Customer.Required");
                return Content(message);
            }

            // A zero or negative address id, or one not found for this customer, gives a null
            // address, which the factory receives as the address to edit. The form is returned as
            // a partial view.
            var address = addressId > 0
                ? await _customerService.GetCustomerAddressAsync(customer.Id, addressId)
                : null;
            var model = await _phoneOrderModelFactory.PrepareAddressModelAsync(new PhoneOrderAddressModel { AddressType = addressType }, customer, address, false);
            return PartialView(PhoneAndManualOrdersConstants.AddressEditViewPath, model);
        }
    }
}
