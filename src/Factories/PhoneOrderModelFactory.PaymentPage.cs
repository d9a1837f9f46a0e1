/*
 * Builds the payment page model for a phone order: store name, cart items, totals, checkout
 * attributes, billing and shipping details and the selected payment method. The cart, currency,
 * shipping option and payment method all come from the phone order processing service for the
 * order's customer and store. Shipping details are filled only when the totals say shipping is
 * needed. Payment details are filled only when the cart needs payment and the chosen method is
 * active. That includes the view component to render and any widgets from the payment method's own
 * assembly that must be placed on the page.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Cms;
using Nop.Web.Framework.Infrastructure;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;

/// <summary>
/// Represents the order model factory implementation
/// </summary>
public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
{
    /// <summary>
    /// Prepare payment page model
    /// </summary>
    /// <param name="phoneOrder">Phone order</param>
    /// <param name="customer">Current customer</param>
    /// <param name="openedByAdmin">Whether it opened by admin</param>
    /// <returns>Task with payment page model</returns>
    public async Task<PaymentPageModel> PreparePaymentPageModelAsync(PhoneOrder phoneOrder, Customer customer, bool openedByAdmin)
    {
        var store = await _storeService.GetStoreByIdAsync(phoneOrder.StoreId);
        var cart = await _phoneOrderProcessingService.GetCartAsync(customer, phoneOrder.StoreId);
        var currency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, phoneOrder.StoreId);

        var model = new PaymentPageModel
        {
            Token = phoneOrder.PhoneOrderGuid,
            StoreName = await _localizationService.GetLocalizedAsync(store, store => store.Name),
            OpenedByAdmin = openedByAdmin,
            CustomerFullName = await _customerService.GetCustomerFullNameAsync(customer),
            Items = await PrepareCartItemModelsAsync(cart, customer, 80, currency),
            Totals = await PrepareTotalsModelAsync(cart, customer, phoneOrder.StoreId, currency),
            TermsOfServiceEnabled = _orderSettings.TermsOfServiceOnOrderConfirmPage && !openedByAdmin
        };

        //existing attributes
        var checkoutAttributesXml = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, phoneOrder.StoreId);
        // Attributes are HTML-encoded with their prices, so the view can render the result as
        // markup.
        model.CheckoutAttributeInfo = await _checkoutAttributeFormatter.FormatAttributesAsync(checkoutAttributesXml, customer, htmlEncode: true, renderPrices: true);

        //prepare billing info model
        model.BillingAddressHtml = await FormatAddressAsStringAsync(await _customerService.GetCustomerBillingAddressAsync(customer));

        //prepare shipping info model
        model.RequiresShipping = model.Totals.RequiresShipping;
        if (model.RequiresShipping)
        {
            var shippingOption = await _phoneOrderProcessingService.GetSelectedShippingOptionAsync(customer, phoneOrder.StoreId);
            model.ShippingMethod = shippingOption?.Name;
            model.IsPickupInStore = shippingOption?.IsPickupInStore ?? false;

            // For pickup, the shipping address shows the pickup point's name, address, city and
            // postal code, leaving out blank parts, and is HTML-encoded here. With no stored
            // pickup point, the address stays unset.
            if (model.IsPickupInStore)
            {
                //customer.SelectedPickupPoint model
                var pickupPoint = await _genericAttributeService.GetAttributeAsync<PickupPoint>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, phoneOrder.StoreId);
                if (pickupPoint != null)
                    model.ShippingAddressHtml = System.Net.WebUtility.HtmlEncode(
                        string.Join(", ", new[] { pickupPoint.Name, pickupPoint.Address, pickupPoint.City, pickupPoint.ZipPostalCode }.Where(s => !string.IsNullOrWhiteSpace(s))));
            }
            else
            {
                // FormatAddressAsStringAsync encodes each part itself, so no further encoding is
                // done here.
                model.ShippingAddressHtml = await FormatAddressAsStringAsync(await _customerService.GetCustomerShippingAddressAsync(customer));
            }
        }

        //payment info model
        model.PaymentRequired = cart.Any() && await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart);
        if (model.PaymentRequired)
        {
            model.PaymentMethodSystemName = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, phoneOrder.StoreId);
            var paymentMethod = string.IsNullOrEmpty(model.PaymentMethodSystemName)
                ? null
                : await _paymentPluginManager.LoadPluginBySystemNameAsync(model.PaymentMethodSystemName, customer, phoneOrder.StoreId);

            // An inactive or missing method leaves the name, description, view component and
            // widgets unset.
            if (paymentMethod is not null && _paymentPluginManager.IsPluginActive(paymentMethod))
            {
                model.PaymentMethodName = await _localizationService.GetLocalizedFriendlyNameAsync(paymentMethod, (await _workContext.GetWorkingLanguageAsync()).Id);
                model.PaymentMethodDescription = await paymentMethod.GetPaymentMethodDescriptionAsync();

                // No payment form is set if the method skips payment info, or if it is a
                // redirection method and the store skips that step for redirection methods.
                if (!paymentMethod.SkipPaymentInfo && !(paymentMethod.PaymentMethodType == PaymentMethodType.Redirection && _paymentSettings.SkipPaymentInfoStepForRedirectionPaymentMethods))
                    model.PaymentViewComponent = (openedByAdmin
                        ? _phoneOrderProcessingService.GetAdminPhoneOrderViewComponent(paymentMethod)
                        : null) ?? paymentMethod.GetPublicViewComponentName();

                var paymentMethodAssembly = paymentMethod.GetType().Assembly;
                var widgetZones = new[] { PublicWidgetZones.HeadHtmlTag, PublicWidgetZones.BodyStartHtmlTagAfter, PublicWidgetZones.BodyEndHtmlTagBefore };
                foreach (var widgetZone in widgetZones)
                {
                    foreach (var widget in await _widgetPluginManager.LoadActivePluginsAsync(customer, phoneOrder.StoreId, widgetZone))
                    {
                        //only widgets provided by the payment method itself
                        if (widget.GetType().Assembly != paymentMethodAssembly)
                            continue;

                        var viewComponentName = widget.GetWidgetViewComponentName(widgetZone);
                        if (!string.IsNullOrEmpty(viewComponentName))
                            model.PaymentWidgets.Add(new PaymentWidgetModel { WidgetZone = widgetZone, ViewComponent = viewComponentName });
                    }
                }
            }
        }

        return model;
    }
}
