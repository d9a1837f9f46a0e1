/*
 * Builds the view models for the admin phone-order page. PrepareCreateOrderModelAsync fills a
 * CreateOrderModel from plugin and order settings and the current store. When a customer is given,
 * it also adds that customer's info, order panels, addresses, checkout attributes and product
 * search by calling the other Prepare methods. Cart panels and product lookup run inside
 * _customerContextSwitcher.RunAsAsync(customer, ...), so cart, currency and price lookups happen
 * in the selected customer's context. Address models merge the customer's saved addresses and
 * attribute values with the AddressSettings flags.
 */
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
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Payments;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone order model factory
    /// </summary>
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        #region Fields

        /// <summary>
        /// Injected services and settings. Each is assigned once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly IAddressModelFactory _addressModelFactory;
        private readonly AddressSettings _addressSettings;
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly ICategoryService _categoryService;
        private readonly ICheckoutAttributeFormatter _checkoutAttributeFormatter;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ICheckoutAttributeService _checkoutAttributeService;
        private readonly ICountryService _countryService;
        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;
        private readonly ICustomerContextSwitcher _customerContextSwitcher;
        private readonly ICustomerService _customerService;
        private readonly CustomerSettings _customerSettings;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IDiscountService _discountService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IGiftCardService _giftCardService;
        private readonly ILocalizationService _localizationService;
        private readonly IOrderModelFactory _orderModelFactory;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IOrderService _orderService;
        private readonly OrderSettings _orderSettings;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPaymentService _paymentService;
        private readonly PaymentSettings _paymentSettings;
        private readonly IPhoneOrderProcessingService _phoneOrderProcessingService;
        private readonly IPhoneOrderService _phoneOrderService;
        private readonly PhoneAndManualOrdersSettings _phoneOrderSettings;
        private readonly IPictureService _pictureService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IProductAttributeFormatter _productAttributeFormatter;
        private readonly IProductAttributeParser _productAttributeParser;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IRepository<Product> _productRepository;
        private readonly IProductService _productService;
        private readonly IRewardPointService _rewardPointService;
        private readonly RewardPointsSettings _rewardPointsSettings;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IStoreContext _storeContext;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IStoreService _storeService;
        private readonly ITaxService _taxService;
        private readonly TaxSettings _taxSettings;
        private readonly TestDataPlugin _testDataPlugin;
        private readonly IWebHelper _webHelper;
        private readonly IWidgetPluginManager _widgetPluginManager;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Unlike the injected dependencies these two are not readonly, so they can take values
        /// after construction.
        /// </summary>
        private Currency _primaryStoreCurrency;
        private int? _currentLanguageId;

        #endregion

        #region Ctor

        /// <summary>
        /// Stores each dependency and makes no calls, so building the factory has no side effects.
        /// </summary>
        public PhoneOrderModelFactory(IAddressModelFactory addressModelFactory,
            AddressSettings addressSettings,
            IBaseAdminModelFactory baseAdminModelFactory,
            ICategoryService categoryService,
            ICheckoutAttributeFormatter checkoutAttributeFormatter,
            ICheckoutAttributeParser checkoutAttributeParser,
            ICheckoutAttributeService checkoutAttributeService,
            ICountryService countryService,
            ICurrencyService currencyService,
            CurrencySettings currencySettings,
            ICustomerContextSwitcher customerContextSwitcher,
            ICustomerService customerService,
            CustomerSettings customerSettings,
            IDateTimeHelper dateTimeHelper,
            IDiscountService discountService,
            IGenericAttributeService genericAttributeService,
            IGiftCardService giftCardService,
            ILocalizationService localizationService,
            IOrderModelFactory orderModelFactory,
            IOrderProcessingService orderProcessingService,
            IOrderService orderService,
            OrderSettings orderSettings,
            IOrderTotalCalculationService orderTotalCalculationService,
            IPaymentPluginManager paymentPluginManager,
            IPaymentService paymentService,
            PaymentSettings paymentSettings,
            IPhoneOrderProcessingService phoneOrderProcessingService,
            IPhoneOrderService phoneOrderService,
            PhoneAndManualOrdersSettings phoneOrderSettings,
            IPictureService pictureService,
            IPriceCalculationService priceCalculationService,
            IPriceFormatter priceFormatter,
            IProductAttributeFormatter productAttributeFormatter,
            IProductAttributeParser productAttributeParser,
            IProductAttributeService productAttributeService,
            IRepository<Product> productRepository,
            IProductService productService,
            IRewardPointService rewardPointService,
            RewardPointsSettings rewardPointsSettings,
            IShoppingCartService shoppingCartService,
            IStateProvinceService stateProvinceService,
            IStoreContext storeContext,
            IStoreMappingService storeMappingService,
            IStoreService storeService,
            ITaxService taxService,
            TaxSettings taxSettings,
            TestDataPlugin testDataPlugin,
            IWebHelper webHelper,
            IWidgetPluginManager widgetPluginManager,
            IWorkContext workContext)
        {
            _addressModelFactory = addressModelFactory;
            _addressSettings = addressSettings;
            _baseAdminModelFactory = baseAdminModelFactory;
            _categoryService = categoryService;
            _checkoutAttributeFormatter = checkoutAttributeFormatter;
            _checkoutAttributeParser = checkoutAttributeParser;
            _checkoutAttributeService = checkoutAttributeService;
            _countryService = countryService;
            _currencyService = currencyService;
            _currencySettings = currencySettings;
            _customerContextSwitcher = customerContextSwitcher;
            _customerService = customerService;
            _customerSettings = customerSettings;
            _dateTimeHelper = dateTimeHelper;
            _discountService = discountService;
            _genericAttributeService = genericAttributeService;
            _giftCardService = giftCardService;
            _localizationService = localizationService;
            _orderModelFactory = orderModelFactory;
            _orderProcessingService = orderProcessingService;
            _orderService = orderService;
            _orderSettings = orderSettings;
            _orderTotalCalculationService = orderTotalCalculationService;
            _paymentPluginManager = paymentPluginManager;
            _paymentService = paymentService;
            _paymentSettings = paymentSettings;
            _phoneOrderProcessingService = phoneOrderProcessingService;
            _phoneOrderService = phoneOrderService;
            _phoneOrderSettings = phoneOrderSettings;
            _pictureService = pictureService;
            _priceCalculationService = priceCalculationService;
            _priceFormatter = priceFormatter;
            _productAttributeFormatter = productAttributeFormatter;
            _productAttributeParser = productAttributeParser;
            _productAttributeService = productAttributeService;
            _productRepository = productRepository;
            _productService = productService;
            _rewardPointService = rewardPointService;
            _rewardPointsSettings = rewardPointsSettings;
            _shoppingCartService = shoppingCartService;
            _stateProvinceService = stateProvinceService;
            _storeContext = storeContext;
            _storeMappingService = storeMappingService;
            _storeService = storeService;
            _taxService = taxService;
            _taxSettings = taxSettings;
            _testDataPlugin = testDataPlugin;
            _webHelper = webHelper;
            _widgetPluginManager = widgetPluginManager;
            _workContext = workContext;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare phone order index model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>Create order model</returns>
        public async Task<CreateOrderModel> PrepareCreateOrderModelAsync(Customer customer, PhoneOrder phoneOrder)
        {
            // The store is resolved once and reused for StoreId, the store links, the pay-by-admin
            // comparison, the payment host and the per-store checkout attribute lookup.
            var store = await _storeContext.GetCurrentStoreAsync();

            // Copies the settings flags onto the model so the view reads them from the model, not
            // from settings.
            var model = new CreateOrderModel
            {
                AllowPriceOverride = _phoneOrderSettings.AllowPriceOverride,
                AllowMarkAsPaid = _phoneOrderSettings.AllowMarkAsPaid,
                AllowPayByAdmin = _phoneOrderSettings.AllowPayByAdmin,
                AllowChangeOrderDate = _phoneOrderSettings.AllowChangeOrderDate,
                ShowProductPictures = _phoneOrderSettings.ShowProductPictures,
                AnonymousCheckoutAllowed = _orderSettings.AnonymousCheckoutAllowed,
                GoogleMapsApiKey = _phoneOrderSettings.GoogleMapsApiKey,
                GoogleMapsCountryRestriction = _phoneOrderSettings.GoogleMapsCountryRestriction
            };

            // Any exception from the status or message lookup is caught and ignored, so the page
            // still renders, just without this warning.
            try
            {
                var licenceStatus = await _testDataPlugin.GetLicenseStatusAsync();
                // Only Expired and TrialExpired add the message. Every other status adds nothing.
                if (licenceStatus == LicenseStatus.Expired || licenceStatus == LicenseStatus.TrialExpired)
                {
                    model.Warnings.Add(await _testDataPlugin.GetMessageAboutLicenceAsync());
                }
            }
            catch { }

            // A disabled plugin adds a warning but does not stop the rest of the model from being
            // prepared.
            if (!_phoneOrderSettings.Enabled)
                model.Warnings.Add(await GetResourceAsync("PhoneOrders.Fields.Warning"));

            model.StoreId = store.Id;
            model.AvailableStores = await PrepareStoreLinksAsync(store);

            // StoreInUrl is true when PrepareStoreLinksAsync returns at least one link. It then
            // gates PayByAdminInWindow and the store filter of the product search.
            model.StoreInUrl = model.AvailableStores.Any();

            // With no customer, the model carries only the settings flags, warnings and store
            // data. Every customer-dependent section keeps its default.
            if (customer == null)
                return model;


            // All three conditions are needed: store links exist, admin payment is allowed, and
            // the store from GetStoreOfCurrentAddressAsync differs from the current one. If that
            // call returns null, the left side is a null int?, which never equals store.Id, so the
            // condition is true.
            model.PayByAdminInWindow = model.StoreInUrl && model.AllowPayByAdmin &&
                                       (await _phoneOrderProcessingService.GetStoreOfCurrentAddressAsync())?.Id != store.Id;

            // When store.Url parses as an absolute URI, only its Authority (host, plus port when
            // it is not the scheme default) is kept. Otherwise the raw Url string is used
            // unchanged.
            if (model.PayByAdminInWindow)
                model.PaymentHost = Uri.TryCreate(store.Url, UriKind.Absolute, out var host) ? host.Authority : store.Url;

            model.CustomerId = customer.Id;

            //prepare customer info model
            model.Customer = await PrepareCustomerInfoModelAsync(customer);

            //prepare language and currency options
            await PrepareLanguageAndCurrencyOptionsAsync(model, customer, store.Id);

            //prepare default order date
            if (model.AllowChangeOrderDate)
            {
                // Current UTC time is converted to the user's time zone and formatted with the
                // invariant "g" pattern (MM/dd/yyyy HH:mm). Any code parsing this value back must
                // use the invariant culture too.
                model.DefaultOrderDate = (await _dateTimeHelper.ConvertToUserTimeAsync(DateTime.UtcNow, DateTimeKind.Utc)).ToString("g", CultureInfo.InvariantCulture);
                // The null-conditional leaves TimeZoneName null when no current time zone is
                // returned.
                model.TimeZoneName = (await _dateTimeHelper.GetCurrentTimeZoneAsync())?.DisplayName;
            }

            //prepare phone order model
            if (phoneOrder != null)
            {
                // Only the id, admin comment and status-derived fields are copied from the saved
                // phone order.
                model.PhoneOrderId = phoneOrder.Id;
                model.AdminComment = phoneOrder.AdminComment;
                // The payment URL is requested only for orders in AwaitingPayment. For any other
                // status PaymentUrl stays unset.
                model.AwaitingPayment = phoneOrder.Status == PhoneOrderStatus.AwaitingPayment;
                if (model.AwaitingPayment)
                    model.PaymentUrl = await GetPaymentUrlAsync(phoneOrder);
            }

            //prepare countries grouping model
            if (!String.IsNullOrEmpty(_phoneOrderSettings.GoogleMapsApiKey))
            {
                // Countries are loaded with showHidden: true and reduced to id and two-letter ISO
                // code. This list is built only when a Google Maps API key is configured.
                var countries = await _countryService.GetAllCountriesAsync(showHidden: true);
                model.Countries = countries.Select(c => new CountryLookupModel { Id = c.Id, IsoCode = c.TwoLetterIsoCode }).ToList();
            }

            //prepare order panels model
            model.Panels = await PrepareOrderPanelsModelAsync(customer, store.Id);

            //prepare address model
            model.Addresses = await PrepareAddressesModelAsync(customer, store.Id);

            //prepare checkout attributes model
            model.CheckoutAttributes = await PrepareCheckoutAttributeModelsAsync(customer, store.Id);
            // Panels must already be prepared here, because this reads model.Panels.Cart.Items.
            // The flag is true only when checkout attributes exist, the cart has items, and the
            // customer has no stored checkout attributes value for this store.
            model.SaveCheckoutAttributesOnLoad = model.CheckoutAttributes.Any() && model.Panels.Cart.Items.Any() &&
                                                 string.IsNullOrEmpty(await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, store.Id));

            //prepare product search model
            model.ProductSearch = await PrepareProductSearchModelAsync(new ProductLookupSearchModel(), customer);
            // A store id of 0 is used when there are no store links, so the search is not tied to
            // one store.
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
            // Throws ArgumentNullException for a null customer before any lookup runs.
            ArgumentNullException.ThrowIfNull(customer);

            //get customer orders
            var orders = await _orderService.SearchOrdersAsync(customerId: customer.Id, pageIndex: 0, pageSize: 1);
            // Null when the customer has no orders, which leaves LastOrderDate null.
            var lastOrder = orders.FirstOrDefault();

            //get customer roles
            var roles = await _customerService.GetCustomerRolesAsync(customer);

            // Role names are joined with ", ". Both dates are converted to user time and formatted
            // with "f" (long date, short time) in the current culture, unlike the invariant "g"
            // used for the default order date.
            return new CustomerInfoModel
            {
                Id = customer.Id,
                FullName = await _customerService.GetCustomerFullNameAsync(customer),
                Email = customer.Email,
                Phone = await _genericAttributeService.GetCustomerPhoneAsync(customer),
                Company = await _genericAttributeService.GetCustomerCompanyAsync(customer),
                IsGuest = await _customerService.IsGuestAsync(customer),
                CustomerRoles = string.Join(", ", roles.Select(r => r.Name)),
                OrderCount = orders.TotalCount,
                LastOrderDate = lastOrder != null ? (await _dateTimeHelper.ConvertToUserTimeAsync(lastOrder.CreatedOnUtc, DateTimeKind.Utc)).ToString("f") : null,
                RegisteredOn = (await _dateTimeHelper.ConvertToUserTimeAsync(customer.CreatedOnUtc, DateTimeKind.Utc)).ToString("f"),
            };
        }

        /// <summary>
        /// Prepare order panels model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <returns>Order panels model</returns>
        public async Task<OrderPanelsModel> PrepareOrderPanelsModelAsync(Customer customer, int storeId, IList<string> shippingMessages = null)
        {
            // Throws before switching context, so RunAsAsync is never entered with a null
            // customer.
            ArgumentNullException.ThrowIfNull(customer);

            // The whole panel build runs inside RunAsAsync, and the model built by the delegate is
            // what this method returns.
            return await _customerContextSwitcher.RunAsAsync(customer, async () =>
            {
                var store = await _storeService.GetStoreByIdAsync(storeId);

                //get current cart and check it
                var cart = await _phoneOrderProcessingService.GetCartAsync(customer, storeId);
                // Warnings come back split in two. Cart-level ones go to Cart.Warnings, and the
                // per-item ones are passed into PrepareCartItemModelsAsync.
                var (cartWarnings, itemWarnings) = await _phoneOrderProcessingService.GetCartWarningsAsync(customer, storeId, cart);

                //get currency
                var currency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);
                // The same currency code is used for both the cart and shipping inputs.
                var inputCurrencyCode = await GetCurrencyCodeAsync(currency, storeId);

                // Items, shipping, payment, discounts and totals are all computed from the same
                // cart and currency, so the panels stay consistent with each other within one
                // call.
                var model = new OrderPanelsModel
                {
                    CustomerId = customer.Id,
                    Cart = new CartModel
                    {
                        Items = await PrepareCartItemModelsAsync(cart, customer, 60, currency, itemWarnings),
                        Warnings = cartWarnings,
                        AllowPriceOverride = _phoneOrderSettings.AllowPriceOverride,
                        ShowProductPictures = _phoneOrderSettings.ShowProductPictures,
                        PriceHint = await GetResourceAsync(_taxSettings.PricesIncludeTax ?
                            "PhoneOrders.Products.Price.Incl" : "PhoneOrders.Products.Price.Excl"),
                        CurrencyCode = inputCurrencyCode
                    },
                    Shipping = await PrepareShippingModelAsync(cart, customer, storeId, shippingMessages, currency),
                    Payment = await PreparePaymentModelAsync(cart, customer, storeId, currency),
                    Discounts = await PrepareAppliedDiscountsAsync(customer, currency, storeId),
                    Totals = await PrepareTotalsModelAsync(cart, customer, storeId, currency)
                };
                // Shipping gets its currency code after construction because it comes from
                // PrepareShippingModelAsync, not from an initializer.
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
            // Throws ArgumentNullException for a null customer.
            ArgumentNullException.ThrowIfNull(customer);

            //check whether the cart contains any items that need delivery
            var cart = await _phoneOrderProcessingService.GetCartAsync(customer, storeId);

            // For an empty cart, cart.Any() short-circuits, so RequiresShipping is false without
            // calling ShoppingCartRequiresShippingAsync.
            var model = new AddressesModel
            {
                CustomerId = customer.Id,
                RequiresShipping = cart.Any() && await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart)
            };

            //existing address
            var addresses = await _customerService.GetAddressesByCustomerIdAsync(customer.Id);
            // Addresses are listed newest-first by descending Id. Each option's value is the
            // address id as a string.
            foreach (var address in addresses.OrderByDescending(a => a.Id))
            {
                model.AvailableAddresses.Add(new SelectListItem
                {
                    Value = address.Id.ToString(),
                    Text = await FormatAddressAsync(address)
                });
            }

            //form fields
            var billingAddress = await _customerService.GetCustomerBillingAddressAsync(customer);
            var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);

            // A missing billing address gives id 0, and its HTML comes from
            // FormatAddressAsStringAsync(null).
            model.BillingAddressId = billingAddress?.Id ?? 0;
            model.BillingAddressHtml = await FormatAddressAsStringAsync(billingAddress);

            // Same rule for shipping: no address gives id 0.
            model.ShippingAddressId = shippingAddress?.Id ?? 0;
            model.ShippingAddressHtml = await FormatAddressAsStringAsync(shippingAddress);

            // Example: billing 5 and shipping 0 gives true; billing 5 and shipping 5 gives true;
            // billing 5 and shipping 7 gives false.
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
            // Both model and customer are required. Address may be null.
            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(customer);

            // CustomerId is set even when excludeProperties is true.
            model.CustomerId = customer.Id;

            // When excludeProperties is true, values already in model.Address (for example posted
            // form data) are kept and nothing is copied in.
            if (!excludeProperties)
            {
                // An existing address overwrites model.Address via ToModel. Otherwise some fields
                // are seeded from the customer.
                if (address != null)
                {
                    //fill in model values from the entity
                    model.Address = address.ToModel(model.Address);
                }
                else
                {
                    //fill in some of address values from the customer's fields
                    var knownAddress = await _customerService.GetCustomerBillingAddressAsync(customer);
                    // The ?? operator falls back only on null, so an empty string from the
                    // attribute is kept and does not pull the billing address value.
                    model.Address.FirstName = await _genericAttributeService.GetCustomerFirstNameAsync(customer) ?? knownAddress?.FirstName;
                    model.Address.LastName = await _genericAttributeService.GetCustomerLastNameAsync(customer) ?? knownAddress?.LastName;
                    // The account email wins, and the billing address email is used only when
                    // customer.Email is null.
                    model.Address.Email = customer.Email ?? knownAddress?.Email;
                    model.Address.PhoneNumber = await _genericAttributeService.GetCustomerPhoneAsync(customer) ?? knownAddress?.PhoneNumber;
                    model.Address.Company = await _genericAttributeService.GetCustomerCompanyAsync(customer) ?? knownAddress?.Company;
                    // Country resolves to the billing address country, then DefaultCountryId if it
                    // is positive, else null. Example: no billing address and DefaultCountryId 0
                    // gives null; DefaultCountryId 3 gives 3.
                    model.Address.CountryId = knownAddress?.CountryId ??
                                              (_phoneOrderSettings.DefaultCountryId <= 0 ? null : _phoneOrderSettings.DefaultCountryId);
                }
            }

            // The base admin address factory runs in every case, even when excludeProperties is
            // true, after the model values above are set.
            await _addressModelFactory.PrepareAddressModelAsync(model.Address, address);

            // First name, last name and email are always required, whatever AddressSettings says.
            // The remaining required flags follow the settings.
            model.Address.FirstNameRequired = true;
            model.Address.LastNameRequired = true;
            model.Address.EmailRequired = true;
            model.Address.CompanyRequired = _addressSettings.CompanyRequired;
            // CountryRequired mirrors CountryEnabled, so an enabled country field is always
            // required.
            model.Address.CountryRequired = _addressSettings.CountryEnabled;
            model.Address.CountyRequired = _addressSettings.CountyRequired;
            model.Address.CityRequired = _addressSettings.CityRequired;
            model.Address.StreetAddressRequired = _addressSettings.StreetAddressRequired;
            model.Address.StreetAddress2Required = _addressSettings.StreetAddress2Required;
            model.Address.ZipPostalCodeRequired = _addressSettings.ZipPostalCodeRequired;
            model.Address.PhoneRequired = _addressSettings.PhoneRequired;
            model.Address.FaxRequired = _addressSettings.FaxRequired;

            // The Enabled flags are set on the outer PhoneOrderAddressModel, while the Required
            // flags are set on its inner Address.
            model.CompanyEnabled = _addressSettings.CompanyEnabled;
            model.CountryEnabled = _addressSettings.CountryEnabled;
            model.StateProvinceEnabled = _addressSettings.StateProvinceEnabled;
            model.CountyEnabled = _addressSettings.CountyEnabled;
            model.CityEnabled = _addressSettings.CityEnabled;
            model.StreetAddressEnabled = _addressSettings.StreetAddressEnabled;
            model.StreetAddress2Enabled = _addressSettings.StreetAddress2Enabled;
            model.ZipPostalCodeEnabled = _addressSettings.ZipPostalCodeEnabled;
            model.PhoneEnabled = _addressSettings.PhoneEnabled;
            model.FaxEnabled = _addressSettings.FaxEnabled;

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
            // Throws ArgumentNullException for a null customer, even if the term is empty.
            ArgumentNullException.ThrowIfNull(customer);

            var result = new List<ProductLookupModel>();

            // The term is trimmed first. A null, empty or whitespace-only term returns an empty
            // list without switching customer context or searching.
            term = term?.Trim();
            if (string.IsNullOrEmpty(term))
                return result;

            // The lookup runs as the given customer, so product data is prepared in that
            // customer's context.
            return await _customerContextSwitcher.RunAsAsync(customer, async () => await PrepareProductLookupModelsAsync(term, customer, storeId));
        }
        #endregion
    }
}
