// Stand-in for the host (nopCommerce): current customer, language, currency, vendor and store of the request, and the web helper. Not the real host.
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Http;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Validators.Common;

namespace Nop.Web.Framework
{
    public class WebStoreContext : IStoreContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;
        private Store _cachedStore;

        public WebStoreContext(IGenericAttributeService genericAttributeService, IHttpContextAccessor httpContextAccessor,
            IRepository<Store> storeRepository, IStoreService storeService)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeRepository = storeRepository;
        }

        /// <summary>
        /// Matches the request host against the host of each store's Url; nopCommerce matches it
        /// against the store's Hosts list and throws when no store exists, where this gives null.
        /// </summary>
        private Store Pick(IList<Store> stores)
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Host;
            return stores.FirstOrDefault(s => !string.IsNullOrEmpty(host) && Uri.TryCreate(s.Url, UriKind.Absolute, out var uri)
                && uri.Host.Equals(host, StringComparison.OrdinalIgnoreCase)) ?? stores.FirstOrDefault();
        }

        public virtual async Task<Store> GetCurrentStoreAsync() =>
            _cachedStore ??= Pick(await _storeRepository.GetAllAsync(q => q.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id)));

        public virtual Store GetCurrentStore() =>
            _cachedStore ??= Pick(_storeRepository.GetAll(q => q.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id)));
    }

    public class WebWorkContext : IWorkContext
    {
        private static readonly string CookieName = NopCookieDefaults.Prefix + NopCookieDefaults.CustomerCookie;

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Customer> _customerRepository;
        private readonly ICustomerService _customerService;
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<Currency> _currencyRepository;
        private readonly IRepository<Vendor> _vendorRepository;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IStoreContext _storeContext;
        private Customer _cachedCustomer;
        private Language _cachedLanguage;
        private Currency _cachedCurrency;

        public WebWorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Customer> customerRepository,
            ICustomerService customerService,
            IRepository<Language> languageRepository, IRepository<Currency> currencyRepository, IRepository<Vendor> vendorRepository,
            IGenericAttributeService genericAttributeService, IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerRepository = customerRepository;
            _customerService = customerService;
            _languageRepository = languageRepository;
            _currencyRepository = currencyRepository;
            _vendorRepository = vendorRepository;
            _genericAttributeService = genericAttributeService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// Finds the customer only by the guest cookie; nopCommerce first checks the
        /// background-task and search-engine customers, the signed-in customer and impersonation.
        /// </summary>
        public virtual async Task<Customer> GetCurrentCustomerAsync()
        {
            if (_cachedCustomer != null)
                return _cachedCustomer;

            Customer customer = null;
            if (Guid.TryParse(_httpContextAccessor.HttpContext?.Request.Cookies[CookieName], out var guid))
                customer = await _customerRepository.Table.FirstOrDefaultAsync(c => c.CustomerGuid == guid && !c.Deleted && c.Active);

            customer ??= await _customerService.InsertGuestCustomerAsync();
            await SetCurrentCustomerAsync(customer);
            return customer;
        }

        public virtual Task SetCurrentCustomerAsync(Customer customer = null)
        {
            _cachedCustomer = customer;
            _cachedLanguage = null;
            _cachedCurrency = null;
            var response = _httpContextAccessor.HttpContext?.Response;
            if (response != null && !response.HasStarted)
            {
                response.Cookies.Delete(CookieName);
                if (customer != null)
                    response.Cookies.Append(CookieName, customer.CustomerGuid.ToString(),
                        new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });
            }
            return Task.CompletedTask;
        }

        public virtual async Task<Vendor> GetCurrentVendorAsync()
        {
            var customer = await GetCurrentCustomerAsync();
            if (customer.VendorId == 0)
                return null;
            var vendor = await _vendorRepository.GetByIdAsync(customer.VendorId);
            return vendor is { Deleted: false, Active: true } ? vendor : null;
        }

        /// <summary>
        /// Uses only the saved language attribute, else the first published language; nopCommerce
        /// also looks at the URL's language segment, the store's languages and the browser
        /// language.
        /// </summary>
        public virtual async Task<Language> GetWorkingLanguageAsync()
        {
            if (_cachedLanguage != null)
                return _cachedLanguage;
            var languages = await _languageRepository.GetAllAsync(q => q.Where(l => l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id));
            var id = await _genericAttributeService.GetAttributeAsync<int>(await GetCurrentCustomerAsync(), NopCustomerDefaults.LanguageIdAttribute, (await _storeContext.GetCurrentStoreAsync()).Id);
            return _cachedLanguage = languages.FirstOrDefault(l => l.Id == id) ?? languages.FirstOrDefault();
        }

        /// <summary>
        /// Any published currency can be returned here; nopCommerce limits currencies to the store
        /// and gives the primary store currency in the admin area.
        /// </summary>
        public virtual async Task<Currency> GetWorkingCurrencyAsync()
        {
            if (_cachedCurrency != null)
                return _cachedCurrency;
            var currencies = await _currencyRepository.GetAllAsync(q => q.Where(c => c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id));
            var id = await _genericAttributeService.GetAttributeAsync<int>(await GetCurrentCustomerAsync(), NopCustomerDefaults.CurrencyIdAttribute, (await _storeContext.GetCurrentStoreAsync()).Id);
            return _cachedCurrency = currencies.FirstOrDefault(c => c.Id == id) ?? currencies.FirstOrDefault();
        }

        public virtual async Task SetWorkingCurrencyAsync(Currency currency)
        {
            await _genericAttributeService.SaveAttributeAsync(await GetCurrentCustomerAsync(), NopCustomerDefaults.CurrencyIdAttribute, currency?.Id ?? 0, (await _storeContext.GetCurrentStoreAsync()).Id);
            _cachedCurrency = null;
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        private HttpRequest Request => _httpContextAccessor.HttpContext?.Request;

        public virtual string GetCurrentRequestProtocol() => Request?.IsHttps == true ? "https" : "http";

        public virtual string GetStoreLocation() =>
            Request == null ? "/" : $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";

        public virtual bool IsAjaxRequest(HttpRequest request) =>
            request?.Headers.XRequestedWith.ToString() == "XMLHttpRequest";

        public virtual string GetRawUrl(HttpRequest request) =>
            request == null ? null : $"{request.PathBase}{request.Path}{request.QueryString}";

        public virtual bool IsRequestBeingRedirected
        {
            get
            {
                var status = _httpContextAccessor.HttpContext?.Response.StatusCode ?? 200;
                return status is 301 or 302 or 303 or 307 or 308;
            }
        }

        public virtual bool IsPostBeingDone
        {
            get => _httpContextAccessor.HttpContext?.Items["nop.IsPOSTBeingDone"] as bool? ?? false;
            set { if (_httpContextAccessor.HttpContext != null) _httpContextAccessor.HttpContext.Items["nop.IsPOSTBeingDone"] = value; }
        }
    }

    public static class WebRegistration
    {
        public static void Register(IServiceCollection services)
        {
            services.AddScoped<IWorkContext, WebWorkContext>();
            services.AddScoped<IStoreContext, WebStoreContext>();
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
            services.AddScoped<IAddressModelFactory, AddressModelFactory>();
            services.AddScoped<IOrderModelFactory, OrderModelFactory>();
            services.AddScoped<IValidator<AddressModel>, AddressValidator>();
        }
    }
}
