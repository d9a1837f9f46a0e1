/*
 * Builds the confirmation model shown after an order is paid. It resolves the store name, order
 * date, order total in the customer's currency and payment method name. When an admin opened the
 * page, it also adds the customer's display name and a link to the admin order edit page.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using System;
using System.Collections.Concurrent;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        public async Task<PaymentCompletedModel> PreparePaymentCompletedModelAsync(Order order, bool openedByAdmin)
        {

            // A null order throws before any lookups run.
            ArgumentNullException.ThrowIfNull(order);

            #region Fill model
            // If the order's store can no longer be found, the current store is used so the name
            // is never taken from a null store.
            var store = await _storeService.GetStoreByIdAsync(order.StoreId) ?? await _storeContext.GetCurrentStoreAsync();
        var model = new PaymentCompletedModel
            {
                StoreName = await _localizationService.GetLocalizedAsync(store, x => x.Name)
        };
            model.OrderId = order.Id;

            model.CustomOrderNumber = order.CustomOrderNumber;
        model.OrderDate = (await _dateTimeHelper.ConvertToUserTimeAsync(order.CreatedOnUtc, DateTimeKind.Utc)).ToString("D");
        // The stored total is in the primary currency. It is multiplied by the order's own
        // CurrencyRate and formatted with the customer's currency code, so it matches what the
        // customer was charged even if rates have changed since.
        model.OrderTotal = await _priceFormatter.FormatPriceAsync(_currencyService.ConvertCurrency(order.OrderTotal, order.CurrencyRate), true, order.CustomerCurrencyCode, false, (await _workContext.GetWorkingLanguageAsync()).Id);
            model.OpenedByAdmin = openedByAdmin;

            if (!string.IsNullOrEmpty(order.PaymentMethodSystemName))
            {
                var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);

            // If the payment plugin cannot be loaded, for example after it was uninstalled, the
            // raw system name is shown instead.
            model.PaymentMethodName = paymentMethod != null
                    ? await _localizationService.GetLocalizedFriendlyNameAsync(paymentMethod, (await _workContext.GetWorkingLanguageAsync()).Id, true)
                    : order.PaymentMethodSystemName;
            }

            if (openedByAdmin)
            {
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            if (customer != null)
            {
                model.CustomerFullName = await _customerService.GetCustomerFullNameAsync(customer);

                // Name fallback chain: the customer's full name, then the billing address name,
                // then the email.
                if (string.IsNullOrWhiteSpace(model.CustomerFullName))
                {
                    var billingAddress = await _customerService.GetCustomerBillingAddressAsync(customer);
                    model.CustomerFullName = $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim();
                }

                if (string.IsNullOrWhiteSpace(model.CustomerFullName))
                    model.CustomerFullName = customer.Email;
            }

            // The link is built from the store location and the admin order edit route. It is set
            // whenever an admin opened the page, even if the customer is not found.
            model.AdminOrderUrl = $"{_webHelper.GetStoreLocation()}Admin/Order/Edit/{order.Id}";
            }
            #endregion

            return model;
        }
    }
}
