/*
 * Builds models for the phone order screens' product search results and payment method list. A
 * product result carries its final price for the customer at the product's minimum quantity, its
 * stock state and flags that say whether it can be added directly. The payment model lists every
 * available payment method with its localized name, logo, fee and flags, marks the customer's
 * saved choice, and says whether an admin can take the payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Services.Localization;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone and manual order model factory implementation
    /// </summary>
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        #region Methods

        /// <summary>
        /// Prepare the product model as the search product result
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="customer">Customer</param>
        /// <param name="currency">Currency</param>
        /// <returns>Product lookup model</returns>
        public async Task<ProductLookupModel> PrepareProductLookupModelAsync(Product product, Customer customer, Currency currency)
        {
            // The price is calculated for the minimum quantity the processing service gives for
            // the product. Additional charge 0 and true are passed, so attribute charges are not
            // included.
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, decimal.Zero, true, _phoneOrderProcessingService.GetMinimumQuantity(product));
            // Stock is checked without attributes, so it reflects the base product.
            var (stockMessage, inStock) = await PrepareProductStockInfoAsync(product, null);
            var productAttributes = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);

            var productModel = new ProductLookupModel
            {
                Id = product.Id,
                Name = product.Name,
                Sku = product.Sku,
                PictureUrl = await GetProductThumbnailUrlAsync(product, null, 60),
                PriceValue = await ConvertPriceToCurrencyAsync(finalPrice, currency),
                Price = product.CallForPrice ? await GetResourceAsync("Order.Product(s).CallForPrice") :
                    await FormatPriceAsync(finalPrice, currency),
                StockMessage = stockMessage,
                InStock = inStock,
                Published = product.Published,
                RequiresConfiguration = productAttributes.Any() || product.IsGiftCard || product.IsRental || product.CustomerEntersPrice,
                CanBeAdded = product.ProductType == ProductType.SimpleProduct && !product.CallForPrice
            };
            return productModel;
        }
        /// <summary>
        /// Prepare the store payment model
        /// </summary>
        /// <param name="cart">Cart items</param>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="currency">Currency</param>
        /// <returns>Store payment model</returns>
        public async Task<PaymentModel> PreparePaymentModelAsync(IList<ShoppingCartItem> cart, Customer customer, int storeId, Currency currency)
        {
            var model = new PaymentModel
            {
                PaymentRequired = cart.Any() && await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart)
            };

            var selectedPaymentSystemName = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, storeId);
            var language = await _workContext.GetWorkingLanguageAsync();
            var paymentMethods = await _phoneOrderProcessingService.GetPaymentMethodsAsync(customer, storeId, cart);

            foreach (var pm in paymentMethods)
            {
                var pmModel = new PaymentMethodModel
                {
                    SystemName = pm.PluginDescriptor.SystemName,
                    Name = await _localizationService.GetLocalizedFriendlyNameAsync(pm, language.Id),
                    LogoUrl = await _paymentPluginManager.GetPluginLogoUrlAsync(pm),
                    IsRedirection = pm.PaymentMethodType == PaymentMethodType.Redirection,
                    SkipPaymentInfo = pm.SkipPaymentInfo || pm.PaymentMethodType == PaymentMethodType.Redirection && _paymentSettings.SkipPaymentInfoStepForRedirectionPaymentMethods,
                    SupportsAdminPhoneOrderPayment = _phoneOrderProcessingService.SupportsAdminPhoneOrderPayment(pm),
                    PhoneOrderOnly = _phoneOrderProcessingService.IsPhoneOrderOnlyPaymentMethod(pm.PluginDescriptor.SystemName),
                    Selected = string.Equals(pm.PluginDescriptor.SystemName, selectedPaymentSystemName, StringComparison.InvariantCultureIgnoreCase)
                };
                // Description, fee and online payment flag are loaded inside the try. If any of
                // these calls throws, the remaining fields keep their defaults and the method is
                // still listed.
                try
                {
                    pmModel.Description = _paymentSettings.ShowPaymentMethodDescriptions
                        ? await pm.GetPaymentMethodDescriptionAsync()
                        : string.Empty;

                    //payment method additional fee
                    var paymentMethodAdditionalFee = await _paymentService.GetAdditionalHandlingFeeAsync(cart, pm.PluginDescriptor.SystemName);

                    // A zero fee leaves Fee unset, so no fee is shown.
                    if (paymentMethodAdditionalFee > decimal.Zero)
                        pmModel.Fee = await FormatPriceAsync(paymentMethodAdditionalFee, currency);

                    // The online payment check runs only for the selected method. Other methods
                    // keep the default value.
                    if (pmModel.Selected)
                        pmModel.RequiresOnlinePayment = await _phoneOrderProcessingService.RequiresOnlinePaymentAsync(pm);
                }
                catch { }
                model.Methods.Add(pmModel);
            }
            // Admin payment is offered only when payment is needed and the selected method
            // supports admin phone order payment. With no method selected, it is false.
            model.PayByAdminSupported = model.PaymentRequired && model.Methods.Any(m => m.Selected && m.SupportsAdminPhoneOrderPayment);

            return model;
        }

        #endregion
    }
}
