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
            var (_, finalPrice, _, _) = await priceCalculationService.GetFinalPriceAsync(product, customer, decimal.Zero, true, phoneOrderService.GetMinimumQuantity(product));
            var (stockMessage, inStock) = await GetStockStatusAsync(product, null);
            var productAttributes = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);

            var productModel = new ProductLookupModel
            {
                Id = product.Id,
                Name = product.Name,
                Sku = product.Sku,
                PictureUrl = await GetProductPictureUrlAsync(product, null, 60),
                PriceValue = await ConvertPriceAsync(finalPrice, currency),
                Price = product.CallForPrice ? await GetLocaleStringAsync("Order.Product(s).CallForPrice") :
                    await GetFormattedPriceAsync(finalPrice, currency),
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
                PaymentRequired = cart.Any() && await shoppingCartService.IsPaymentWorkflowRequiredAsync(cart)
            };

            var selectedPaymentSystemName = await phoneOrderService.GetSelectedPaymentMethodAsync(customer, storeId);
            var language = await workContext.GetWorkingLanguageAsync();
            var paymentMethods = await phoneOrderService.GetPaymentMethodsAsync(customer, storeId, cart);

            foreach (var pm in paymentMethods)
            {
                var pmModel = new PaymentMethodModel
                {
                    SystemName = pm.PluginDescriptor.SystemName,
                    Name = await localizationService.GetLocalizedFriendlyNameAsync(pm, language.Id),
                    LogoUrl = await pluginManager.GetPluginLogoUrlAsync(pm),
                    IsRedirection = pm.PaymentMethodType == PaymentMethodType.Redirection,
                    SkipPaymentInfo = pm.SkipPaymentInfo || pm.PaymentMethodType == PaymentMethodType.Redirection && paymentSettings.SkipPaymentInfoStepForRedirectionPaymentMethods,
                    SupportsAdminPhoneOrderPayment = phoneOrderService.SupportsAdminPhoneOrderPayment(pm),
                    PhoneOrderOnly = phoneOrderService.IsPhoneOrderOnlyPaymentMethod(pm.PluginDescriptor.SystemName),
                    Selected = string.Equals(pm.PluginDescriptor.SystemName, selectedPaymentSystemName, StringComparison.InvariantCultureIgnoreCase)
                };
                try
                {
                    pmModel.Description = paymentSettings.ShowPaymentMethodDescriptions
                        ? await pm.GetPaymentMethodDescriptionAsync()
                        : string.Empty;

                    //payment method additional fee
                    var paymentMethodAdditionalFee = await paymentService.GetAdditionalHandlingFeeAsync(cart, pm.PluginDescriptor.SystemName);

                    if (paymentMethodAdditionalFee > decimal.Zero)
                        pmModel.Fee = await GetFormattedPriceAsync(paymentMethodAdditionalFee, currency);

                    if (pmModel.Selected)
                        pmModel.RequiresOnlinePayment = await phoneOrderService.RequiresOnlinePaymentAsync(pm);
                }
                catch { }
                model.Methods.Add(pmModel);
            }
            model.PayByAdminSupported = model.PaymentRequired && model.Methods.Any(m => m.Selected && m.SupportsAdminPhoneOrderPayment);

            return model;
        }

        #endregion
    }
}
