using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Http;
using Nop.Core.Http.Extensions;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Controllers;
using IAddressModelFactory = Nop.Web.Areas.Admin.Factories.IAddressModelFactory;
using NopCustomerDefaults = Nop.Core.Domain.Customers.NopCustomerDefaults;
using AddressModel = Nop.Web.Areas.Admin.Models.Common.AddressModel;
using AddressSettings = Nop.Core.Domain.Common.AddressSettings;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone order model factory
    /// </summary>
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        #region Methods

        /// <summary>
        /// Prepare phone order index model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>Create order model</returns>
        public async Task<CreateOrderModel> PrepareCreateOrderModelAsync(Customer customer, PhoneOrder phoneOrder)
        {
            var store = await aj.GetCurrentStoreAsync();

            var model = new CreateOrderModel
            {
                AllowPriceOverride = ax.AllowPriceOverride,
                AllowMarkAsPaid = ax.AllowMarkAsPaid,
                AllowPayByAdmin = ax.AllowPayByAdmin,
                AllowChangeOrderDate = ax.AllowChangeOrderDate,
                ShowProductPictures = ax.ShowProductPictures,
                AnonymousCheckoutAllowed = @as.AnonymousCheckoutAllowed,
                GoogleMapsApiKey = ax.GoogleMapsApiKey,
                GoogleMapsCountryRestriction = ax.GoogleMapsCountryRestriction
            };

            try
            {
                var licenceStatus = await ay.GetLicenseStatusAsync();
                if (licenceStatus == LicenseStatus.Expired || licenceStatus == LicenseStatus.TrialExpired)
                {
                    model.Warnings.Add(await ay.GetMessageAboutLicenceAsync());
                }
            }
            catch { }

            if (!ax.Enabled)
                model.Warnings.Add(await GetLocaleResourceAsync("PhoneOrders.Fields.Warning"));

            model.StoreId = store.Id;
            model.AvailableStores = await PrepareStoreModelsAsync(store);

            model.StoreInUrl = model.AvailableStores.Any();

            if (customer == null)
                return model;


            model.PayByAdminInWindow = model.StoreInUrl && model.AllowPayByAdmin &&
                                       (await v.GetStoreOfCurrentAddressAsync())?.Id != store.Id;

            if (model.PayByAdminInWindow)
                model.PaymentHost = Uri.TryCreate(store.Url, UriKind.Absolute, out var host) ? host.Authority : store.Url;

            model.CustomerId = customer.Id;

            //prepare customer info model
            model.Customer = await PrepareCustomerInfoModelAsync(customer);

            //prepare model for the current active tab
            await PreparePhoneOrderTabModelAsync(model, customer, store.Id);

            //prepare default order date
            if (model.AllowChangeOrderDate)
            {
                model.DefaultOrderDate = (await byh.ConvertToUserTimeAsync(DateTime.UtcNow, DateTimeKind.Utc)).ToString("g", CultureInfo.InvariantCulture);
                model.TimeZoneName = (await byh.GetCurrentTimeZoneAsync())?.DisplayName;
            }

            //prepare phone order model
            if (phoneOrder != null)
            {
                model.PhoneOrderId = phoneOrder.Id;
                model.AdminComment = phoneOrder.AdminComment;
                model.AwaitingPayment = phoneOrder.Status == PhoneOrderStatus.AwaitingPayment;
                if (model.AwaitingPayment)
                    model.PaymentUrl = await GetPaymentUrlAsync(phoneOrder);
            }

            //prepare countries grouping model
            if (!String.IsNullOrEmpty(ax.GoogleMapsApiKey))
            {
                var countries = await byd.GetAllCountriesAsync(showHidden: true);
                model.Countries = countries.Select(c => new CountryLookupModel { Id = c.Id, IsoCode = c.TwoLetterIsoCode }).ToList();
            }

            //prepare order panels model
            model.Panels = await PrepareOrderPanelsModelAsync(customer, store.Id);

            //prepare address model
            model.Addresses = await PrepareAddressesModelAsync(customer, store.Id);

            //prepare checkout attributes model
            model.CheckoutAttributes = await PrepareCheckoutAttributeModelsAsync(customer, store.Id);
            model.SaveCheckoutAttributesOnLoad = model.CheckoutAttributes.Any() && model.Panels.Cart.Items.Any() &&
                                                 string.IsNullOrEmpty(await byj.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, store.Id));

            //prepare product search model
            model.ProductSearch = await PrepareProductSearchModelAsync(new ProductLookupSearchModel(), customer);
            model.ProductSearch.StoreId = model.StoreInUrl ? store.Id : 0;

            return model;
        }

        /// <summary>
        /// Prepare customer info model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <returns>Customer info model</returns>
        public async Task<CustomerInfoModel> PrepareCustomerInfoModelAsync(Customer customer)
        {
            ArgumentNullException.ThrowIfNull(customer);

            //get customer orders
            var orders = await byo.SearchOrdersAsync(customerId: customer.Id, pageIndex: 0, pageSize: 1);
            var lastOrder = orders.FirstOrDefault();

            //get customer roles
            var roles = await byg.GetCustomerRolesAsync(customer);

            return new CustomerInfoModel
            {
                Id = customer.Id,
                FullName = await byg.GetCustomerFullNameAsync(customer),
                Email = customer.Email,
                Phone = await byj.GetCustomerPhoneAsync(customer),
                Company = await byj.GetCustomerCompanyAsync(customer),
                IsGuest = await byg.IsGuestAsync(customer),
                CustomerRoles = string.Join(", ", roles.Select(r => r.Name)),
                OrderCount = orders.TotalCount,
                LastOrderDate = lastOrder != null ? (await byh.ConvertToUserTimeAsync(lastOrder.CreatedOnUtc, DateTimeKind.Utc)).ToString("f") : null,
                RegisteredOn = (await byh.ConvertToUserTimeAsync(customer.CreatedOnUtc, DateTimeKind.Utc)).ToString("f"),
            };
        }

        /// <summary>
        /// Prepare order panels model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <returns>Order panels model</returns>
        public async Task<OrderPanelsModel> PrepareOrderPanelsModelAsync(Customer customer, int storeId, IList<string> shippingMessages = null)
        {
            ArgumentNullException.ThrowIfNull(customer);

            return await byf.RunAsAsync(customer, async () =>
            {
                var store = await al.GetStoreByIdAsync(storeId);

                //get current cart and check it
                var cart = await v.GetCartAsync(customer, storeId);
                var (cartWarnings, itemWarnings) = await v.GetCartWarningsAsync(customer, storeId, cart);

                //get currency
                var currency = await v.GetOrderCurrencyAsync(customer, storeId);
                var inputCurrencyCode = await PrepareCurrencyCodeForTranslate(storeId, currency);

                var model = new OrderPanelsModel
                {
                    CustomerId = customer.Id,
                    Cart = new CartModel
                    {
                        Items = await PrepareCartItemModelsAsync(customer, store, cart, itemWarnings, 60, currency),
                        Warnings = cartWarnings,
                        AllowPriceOverride = ax.AllowPriceOverride,
                        ShowProductPictures = ax.ShowProductPictures,
                        PriceHint = await GetLocaleResourceAsync(aw.PricesIncludeTax ?
                            "PhoneOrders.Products.Price.Incl" : "PhoneOrders.Products.Price.Excl"),
                        CurrencyCode = inputCurrencyCode
                    },
                    Shipping = await PrepareShippingModelAsync(customer, storeId, cart, shippingMessages, currency),
                    Payment = await PreparePaymentModelAsync(customer, storeId, cart, currency),
                    Discounts = await PrepareDiscountsModelAsync(customer, storeId, currency),
                    Totals = await PrepareTotalsModelAsync(customer, storeId, cart, currency)
                };
                model.Shipping.CurrencyCode = inputCurrencyCode;

                return model;
            });
        }

        /// <summary>
        /// Prepare addresses model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>Addresses model</returns>
        public async Task<AddressesModel> PrepareAddressesModelAsync(Customer customer, int storeId)
        {
            ArgumentNullException.ThrowIfNull(customer);

            //check whether the cart contains any items that need delivery
            var cart = await v.GetCartAsync(customer, storeId);

            var model = new AddressesModel
            {
                CustomerId = customer.Id,
                RequiresShipping = cart.Any() && await ag.ShoppingCartRequiresShippingAsync(cart)
            };

            //existing address
            var addresses = await byg.GetAddressesByCustomerIdAsync(customer.Id);
            foreach (var address in addresses.OrderByDescending(a => a.Id))
            {
                model.AvailableAddresses.Add(new SelectListItem
                {
                    Value = address.Id.ToString(),
                    Text = await FormatAddressTextAsync(address)
                });
            }

            //form fields
            var billingAddress = await byg.GetCustomerBillingAddressAsync(customer);
            var shippingAddress = await byg.GetCustomerShippingAddressAsync(customer);

            model.BillingAddressId = billingAddress?.Id ?? 0;
            model.BillingAddressHtml = await FormatAddressHtmlAsync(billingAddress);

            model.ShippingAddressId = shippingAddress?.Id ?? 0;
            model.ShippingAddressHtml = await FormatAddressHtmlAsync(shippingAddress);

            model.ShipToSameAddress = model.ShippingAddressId == 0 || model.ShippingAddressId == model.BillingAddressId;

            return model;
        }

        /// <summary>
        /// Prepare address model
        /// </summary>
        /// <param name="model">Address model</param>
        /// <param name="customer">Customer</param>
        /// <param name="address">Address</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>Address model</returns>
        public async Task<PhoneOrderAddressModel> PrepareAddressModelAsync(PhoneOrderAddressModel model, Customer customer,
            Address address, bool excludeProperties = false)
        {
            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(customer);

            model.CustomerId = customer.Id;

            if (!excludeProperties)
            {
                if (address != null)
                {
                    //fill in model values from the entity
                    model.Address = address.ToModel(model.Address);
                }
                else
                {
                    //fill in some of address values from the customer's fields
                    var knownAddress = await byg.GetCustomerBillingAddressAsync(customer);
                    model.Address.FirstName = await byj.GetCustomerFirstNameAsync(customer) ?? knownAddress?.FirstName;
                    model.Address.LastName = await byj.GetCustomerLastNameAsync(customer) ?? knownAddress?.LastName;
                    model.Address.Email = customer.Email ?? knownAddress?.Email;
                    model.Address.PhoneNumber = await byj.GetCustomerPhoneAsync(customer) ?? knownAddress?.PhoneNumber;
                    model.Address.Company = await byj.GetCustomerCompanyAsync(customer) ?? knownAddress?.Company;
                    model.Address.CountryId = knownAddress?.CountryId ??
                                              (ax.DefaultCountryId <= 0 ? null : ax.DefaultCountryId);
                }
            }

            await bxx.PrepareAddressModelAsync(model.Address, address);

            model.Address.FirstNameRequired = true;
            model.Address.LastNameRequired = true;
            model.Address.EmailRequired = true;
            model.Address.CompanyRequired = aq.CompanyRequired;
            model.Address.CountryRequired = aq.CountryEnabled;
            model.Address.CountyRequired = aq.CountyRequired;
            model.Address.CityRequired = aq.CityRequired;
            model.Address.StreetAddressRequired = aq.StreetAddressRequired;
            model.Address.StreetAddress2Required = aq.StreetAddress2Required;
            model.Address.ZipPostalCodeRequired = aq.ZipPostalCodeRequired;
            model.Address.PhoneRequired = aq.PhoneRequired;
            model.Address.FaxRequired = aq.FaxRequired;

            model.CompanyEnabled = aq.CompanyEnabled;
            model.CountryEnabled = aq.CountryEnabled;
            model.StateProvinceEnabled = aq.StateProvinceEnabled;
            model.CountyEnabled = aq.CountyEnabled;
            model.CityEnabled = aq.CityEnabled;
            model.StreetAddressEnabled = aq.StreetAddressEnabled;
            model.StreetAddress2Enabled = aq.StreetAddress2Enabled;
            model.ZipPostalCodeEnabled = aq.ZipPostalCodeEnabled;
            model.PhoneEnabled = aq.PhoneEnabled;
            model.FaxEnabled = aq.FaxEnabled;

            return model;
        }

        /// <summary>
        /// Prepare product lookup models
        /// </summary>
        /// <param name="term">Search term</param>
        /// <param name="customer">Customer</param> 
        /// <param name="storeId">Store id</param>
        /// <returns>Products</returns>
        public async Task<IList<ProductLookupModel>> SearchProductsAsync(string term, Customer customer, int storeId)
        {
            ArgumentNullException.ThrowIfNull(customer);

            var result = new List<ProductLookupModel>();

            term = term?.Trim();
            if (string.IsNullOrEmpty(term))
                return result;

            return await byf.RunAsAsync(customer, async () => await SearchProductLookupModelsAsync(term, customer, storeId));
        }
        #endregion
    }
}
