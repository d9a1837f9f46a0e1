/*
 * Serves the admin pages and JSON endpoints for phone and manual orders: listing and cancelling
 * phone orders, loading and saving the plugin settings, picking or creating a customer for a new
 * order, and changing that customer's language or currency. Before any action runs,
 * OnActionExecuting switches checkout to the phone-order-only payment methods. The controller
 * hands order and customer work to the injected processing, order and model-factory services, then
 * turns their results into views or JSON objects with a success flag and an errors array.
 * Cancellation runs inside an exclusive section keyed by customer and store, and checks the order
 * state again there. Resource keys are prefixed by GetLocalizedAsync, and view paths come from
 * GetLocalizedViewPath.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Logger;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Directory;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

/// <summary>
/// Back-office controller for phone & manual orders. Every action is gated by
/// <see cref="CheckPermissionAttribute"/> with the single permission
/// <c>MelveVo.PhoneAndManualOrders.CreateOrders</c>.
/// </summary>
[AutoValidateAntiforgeryToken]
public partial class PhoneOrderController : BaseAdminController
{
    #region Fields

    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly ISettingService _settingService;
    private readonly IAddressAttributeParser _addressAttributeParser;
    private readonly ICustomerService _customerService;
    private readonly IWorkContext _workContext;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly IPhoneOrderModelFactory _phoneOrderModelFactory;
    private readonly IPhoneOrderProcessingService _phoneOrderProcessingService;
    private readonly IPhoneOrderService _phoneOrderService;
    private readonly IProductAttributeParser _productAttributeParser;
    private readonly IProductAttributeService _productAttributeService;
    private readonly IProductService _productService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly IStoreContext _storeContext;
    private readonly IValidator<AddressModel> _addressValidator;

    private readonly PhoneAndManualOrdersSettings _pluginSettings;
    /// <summary>
    /// Copied from the settings in the constructor, so saving a new value in Configure changes only
    /// controller instances built after the save.
    /// </summary>
    private readonly bool _showDebugInfo;
    private readonly TestDataPlugin _testDataPlugin;

    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    /// <summary>
    /// Every dependency comes from the container, and the constructor only stores it. The one
    /// derived value is the debug flag taken from pluginSettings.
    /// </summary>
    public PhoneOrderController(IAddressService addressService,
        IAddressAttributeParser addressAttributeParser,
        ICountryService countryService,
        ICustomerService customerService,
        IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        ILogger logger,
        INotificationService notificationService,
        IPaymentPluginManager paymentPluginManager,
        IPermissionService permissionService,
        IPhoneOrderModelFactory phoneOrderModelFactory,
        IPhoneOrderProcessingService phoneOrderProcessingService,
        IPhoneOrderService phoneOrderService,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IProductService productService,
        ISettingService settingService,
        IStateProvinceService stateProvinceService,
        IStoreContext storeContext,
        IValidator<AddressModel> addressValidator,
        IWorkContext workContext,
        IWorkflowMessageService workflowMessageService,
        PhoneAndManualOrdersSettings pluginSettings,
        TestDataPlugin testDataPlugin,
        ZENDATRALogger zendatraLogger)
    {
        _addressService = addressService;
        _addressAttributeParser = addressAttributeParser;
        _countryService = countryService;
        _paymentPluginManager = paymentPluginManager;
        _settingService = settingService;
        _customerService = customerService;
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _logger = logger;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _phoneOrderModelFactory = phoneOrderModelFactory;
        _phoneOrderProcessingService = phoneOrderProcessingService;
        _phoneOrderService = phoneOrderService;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _stateProvinceService = stateProvinceService;
        _storeContext = storeContext;
        _addressValidator = addressValidator;
        _workContext = workContext;
        _workflowMessageService = workflowMessageService;
        _pluginSettings = pluginSettings;
        _showDebugInfo = pluginSettings.showDebugInfo;
        _testDataPlugin = testDataPlugin;

        _zendatraLogger = zendatraLogger;
    }

    #endregion

    /// <summary>
    /// Before every action of this Area MVC controller, switch Nop's checkout to the phone-order-only payment
    /// methods.
    /// </summary>
    [NonAction]
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // Runs before base.OnActionExecuting, so the payment-method switch is in place before any
        // action or base-class filter logic runs, for every action here including Configure.
        _phoneOrderProcessingService.UsePhoneOrderOnlyPaymentMethods();

        base.OnActionExecuting(context);
    }

    private string GetLocalizedViewPath(string viewName)
    {
        // Builds an absolute path under the plugin's Views folder, so "List" becomes
        // ".../Views/List.cshtml". Passing the view name alone would make MVC search the default
        // admin view locations instead.
        return "~/Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/" + viewName + ".cshtml";
    }

    private async Task DebugInfoMessageAsync(string message)
    {
        // Does nothing unless showDebugInfo was on when the controller was built. The message goes
        // through GetResourceStringAsync, so it is treated as a resource lookup rather than shown
        // directly.
        if (_showDebugInfo)
            _notificationService.ErrorNotification(await GetResourceStringAsync(message), true);
    }

    private async Task<string> GetLocalizedAsync(string resourceName)
    {
        return await GetResourceStringAsync("PhoneAndManualOrders." + resourceName);
    }

    /// <summary>
    /// Returns false only for text that cannot be parsed. Null, empty or whitespace input counts as
    /// success and leaves result null, so the caller can tell "no value" apart from "bad value".
    /// </summary>
    private static bool TryParseNullableDecimal(string? value, out decimal? result)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(value))
            return true;

        // Allows only a sign, a decimal point and surrounding spaces, with no thousands separators
        // or exponent. " -12.5 " parses to -12.5, while "1,000.50" and "1e3" both return false.
        var style = System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint;

        // The invariant culture makes "." the only decimal separator, whatever the admin's UI
        // culture is, so "12,5" is rejected.
        if (!decimal.TryParse(value.Trim(), style, System.Globalization.CultureInfo.InvariantCulture, out
            var parsed))
            return false;

        result = parsed;
        return true;
    }

    /// <summary>Returns an error message (localized) when the plugin is not enabled, otherwise null.</summary>
    private async Task<string?> GetSettingsErrorAsync()
    {
        // Only the Enabled flag is checked. A disabled plugin gives the localized "Fields.Missing"
        // message, and an enabled one gives null.
        return _pluginSettings.Enabled ? null : await GetLocalizedAsync("Fields.Missing");
    }

    /// <summary>Resolves the customer by id and validates that they are not a vendor-bound account.</summary>
    private async Task<(Customer? Customer, string? Error)> GetCustomerOrErrorAsync(int customerId)
    {
        var customer = await _customerService.GetCustomerByIdAsync(customerId);
        // A missing customer returns (null, null) with no error, which lets Create tell "not
        // found" apart from "found but not allowed".
        if (customer == null)
            return (null, null);

        // A customer who cannot be assigned to an order is refused with the "Customer.Vendor"
        // message, and no customer object is returned.
        if (!await CustomerAttributeExtensions.GetCustomerCanBeAssignedToOrderAsync(_genericAttributeService, customer))
            return (null, await GetLocalizedAsync("Customer.Vendor"));

        return (customer, null);
    }

    /// <summary>Returns a failed JSON response carrying the non-empty error messages.</summary>
    private IActionResult ErrorJson(params string?[] errors)
    {
        // Null and empty entries are dropped, so ErrorJson(null, "x") sends errors ["x"], and a
        // call with no usable message sends an empty array.
        return Json(new { success = false, errors = errors.Where(e => !string.IsNullOrEmpty(e)).ToArray() });
    }

    /// <summary>
    /// Returns two new empty lists, matching the (errors, messages) pair that the edit callbacks
    /// return.
    /// </summary>
    private static (IList<string>, IList<string>) NoMessages()
    {
        return (new List<string>(), new List<string>());
    }
    #region List

    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> List()
    {
        // A user acting as a vendor is refused even if they hold the permission. The same vendor
        // check opens each list and cancel action.
        if (await _workContext.GetCurrentVendorAsync() != null)
            return AccessDeniedView();

        var model = await _phoneOrderModelFactory.PreparePhoneOrderSearchModelAsync(new PhoneOrderSearchModel());
        return View(GetLocalizedViewPath(nameof(List)), model);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> PhoneOrderList(PhoneOrderSearchModel searchModel)
    {
        // Answers in the DataTables JSON format that the list grid expects, not with an HTML page.
        if (await _workContext.GetCurrentVendorAsync() != null)
            return await AccessDeniedDataTablesJson();

        var model = await _phoneOrderModelFactory.PreparePhoneOrderListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> CancelPhoneOrder(int id)
    {
        if (await _workContext.GetCurrentVendorAsync() != null)
        {
            var localizedError = await GetLocalizedAsync("Customer.Vendor");
            return ErrorJson(localizedError);
        }
        // This first lookup only supplies the customer and store ids for the lock key. The order
        // is read again inside the lock.
        var phoneOrder = await _phoneOrderService.GetPhoneOrderByIdAsync(id);
        if (phoneOrder == null)
            return ErrorJson("Order not found");
        var cancelled = false;
        // RunExclusiveAsync returns false if the exclusive section could not be entered. In that
        // case the callback's result is ignored and the generic state error is returned.
        var ranExclusively = await _phoneOrderProcessingService.RunExclusiveAsync(phoneOrder.CustomerId, phoneOrder.StoreId, async () =>
        {
            // re-check under the per-customer lock, state could have changed concurrently
            phoneOrder = await _phoneOrderService.GetPhoneOrderByIdAsync(id);
            // Only Draft and AwaitingPayment orders can be cancelled. A missing order gives a null
            // Status, which matches neither state, so the callback returns with cancelled still
            // false.
            if (phoneOrder?.Status != PhoneOrderStatus.Draft && phoneOrder?.Status != PhoneOrderStatus.AwaitingPayment)
                return;

            phoneOrder.Status = PhoneOrderStatus.Cancelled;
            await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);

            // Price overrides are removed for the whole customer-and-store pair, not only for this
            // order, and only after the Cancelled status has been saved.
            await _phoneOrderService.RemovePriceOverridesByCustomerAsync(phoneOrder.CustomerId, phoneOrder.StoreId);
            cancelled = true;
        });

        // One message covers all failures, whether the lock failed, the order was already past the
        // cancellable states, or it vanished while the lock was taken.
        return ranExclusively && cancelled ? new JsonResult(new { success = true }) : ErrorJson(await GetLocalizedAsync("Service.CannotUpdateState"));
    }

    #endregion

    #region Configuration

    [CheckPermission(PhoneAndManualOrdersPermission.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure()
    {
        // Settings are read fresh from the setting service here, not from the injected
        // _pluginSettings instance. The form therefore shows the values currently stored.
        var settings = await _settingService.LoadSettingAsync<PhoneAndManualOrdersSettings>();
        var model = new PhoneOrderSettingsModel
        {
            Enabled = settings.Enabled,
            GoogleMapsApiKey = settings.GoogleMapsApiKey,
            GoogleMapsCountryRestriction = settings.GoogleMapsCountryRestriction,
            DefaultCountryId = settings.DefaultCountryId,
            AllowPriceOverride = settings.AllowPriceOverride,
            AllowShippingRateOverride = settings.AllowShippingRateOverride,
            AllowCustomShippingOption = settings.AllowCustomShippingOption,
            AllowMarkAsPaid = settings.AllowMarkAsPaid,
            AllowPayByAdmin = settings.AllowPayByAdmin,
            AllowChangeOrderDate = settings.AllowChangeOrderDate,
            PaymentLinkLifetimeHours = settings.PaymentLinkLifetimeHours,
            PaymentLinkRequireLogin = settings.PaymentLinkRequireLogin,
            PhoneOrderOnlyPaymentMethods = settings.PhoneOrderOnlyPaymentMethods ?? new(),
            DraftLifetimeDays = settings.DraftLifetimeDays,
            SendWelcomeMessageToNewCustomer = settings.SendWelcomeMessageToNewCustomer,
            QuickSearchResults = settings.QuickSearchResults,
            ShowProductPictures = settings.ShowProductPictures,
            showDebugInfo = settings.showDebugInfo,
            SerialNumber = settings.SerialNumber
        };

        return await ConfigureViewAsync(model);
    }

    private async Task<IActionResult> ConfigureViewAsync(PhoneOrderSettingsModel model)
    {
        // The GET and the invalid-POST paths both rebuild the license status and both select
        // lists, because these are not posted back with the form.
        model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
        // The first country option carries the value "0" as the "select country" placeholder.
        // Hidden countries are listed too, because showHidden is true.
        model.AvailableCountries.Add(new SelectListItem(await _localizationService.GetResourceAsync("Admin.Address.SelectCountry"), "0"));
        foreach (var country in await _countryService.GetAllCountriesAsync(showHidden: true))
            model.AvailableCountries.Add(new SelectListItem(country.Name, country.Id.ToString()));
        // Every loaded payment plugin is offered, keyed by its system name. Those system names are
        // what end up in PhoneOrderOnlyPaymentMethods.
        foreach (var paymentMethod in await _paymentPluginManager.LoadAllPluginsAsync())
            model.AvailablePhoneOrderOnlyPaymentMethods.Add(new SelectListItem(paymentMethod.PluginDescriptor.FriendlyName, paymentMethod.PluginDescriptor.SystemName));

        return View(GetLocalizedViewPath(nameof(Configure)), model);
    }

    [HttpPost]
    [CheckPermission(PhoneAndManualOrdersPermission.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure(PhoneOrderSettingsModel model)
    {
        // On validation failure the posted values are shown again with their errors, and nothing
        // is saved.
        if (!ModelState.IsValid)
            return await ConfigureViewAsync(model);

        var settings = await _settingService.LoadSettingAsync<PhoneAndManualOrdersSettings>();
        settings.Enabled = model.Enabled;
        settings.GoogleMapsApiKey = model.GoogleMapsApiKey;
        settings.GoogleMapsCountryRestriction = model.GoogleMapsCountryRestriction;
        settings.DefaultCountryId = model.DefaultCountryId;
        settings.AllowPriceOverride = model.AllowPriceOverride;
        settings.AllowShippingRateOverride = model.AllowShippingRateOverride;
        settings.AllowCustomShippingOption = model.AllowCustomShippingOption;
        settings.AllowMarkAsPaid = model.AllowMarkAsPaid;
        settings.AllowPayByAdmin = model.AllowPayByAdmin;
        settings.AllowChangeOrderDate = model.AllowChangeOrderDate;
        settings.PaymentLinkLifetimeHours = model.PaymentLinkLifetimeHours;
        settings.PaymentLinkRequireLogin = model.PaymentLinkRequireLogin;
        // When no payment method is selected, the list can arrive as null. An empty list is stored
        // instead, the same way the GET action guards its read.
        settings.PhoneOrderOnlyPaymentMethods = model.PhoneOrderOnlyPaymentMethods ?? new();
        settings.DraftLifetimeDays = model.DraftLifetimeDays;
        settings.SendWelcomeMessageToNewCustomer = model.SendWelcomeMessageToNewCustomer;
        settings.QuickSearchResults = model.QuickSearchResults;
        settings.ShowProductPictures = model.ShowProductPictures;
        settings.showDebugInfo = model.showDebugInfo;
        settings.SerialNumber = model.SerialNumber;
        await _settingService.SaveSettingAsync(settings);

        _notificationService.SuccessNotification(await GetLocalizedAsync("Admin.Plugins.Saved"));
        // Redirecting after the save means refreshing the page does not submit the form again, and
        // the success notice is shown on the next GET.
        return RedirectToAction(nameof(Configure));
    }

    #endregion

    #region Create / customer selection

    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> Create(int customerId = 0)
    {
        // customerId defaults to 0, so a plain Create opens the form with no customer selected and
        // no warning.
        var (customer, error) = await GetCustomerOrErrorAsync(customerId);

        // The vendor message from GetCustomerOrErrorAsync takes priority, and the generic "not
        // found" text is used only when no error came back.
        if (customerId > 0 && customer == null)
            _notificationService.WarningNotification(error ?? await GetLocalizedAsync("Customer.NotFound"));

        PhoneOrder? phoneOrder = null;
        // An existing open phone order is looked up only when a customer was resolved, scoped to
        // the current store. Otherwise the factory builds a blank order model.
        if (customer != null)
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            phoneOrder = await _phoneOrderService.GetOpenPhoneOrderAsync(customerId: customer.Id, store.Id);
        }

        var model = await _phoneOrderModelFactory.PrepareCreateOrderModelAsync(customer, phoneOrder);
        return View(GetLocalizedViewPath(nameof(Create)), model);
    }

    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> CustomerSearch(string term)
    {
        // Terms shorter than two characters after trimming return an empty array and skip the
        // search. For example, " a " gives no results.
        if (string.IsNullOrWhiteSpace(term) || term.Trim().Length < 2)
            return Json(Array.Empty<object>());

        // At most 15 matches are requested for the autocomplete list.
        var customers = await _phoneOrderProcessingService.SearchCustomersAsync(term, 15);
        var guestLabel = await GetLocalizedAsync("Fields.Guest");

        var result = new List<object>();
        foreach (var customer in customers)
        {
            var isGuest = await _customerService.IsGuestAsync(customer, true);
            var fullName = await _customerService.GetCustomerFullNameAsync(customer);

            // The label uses the full name, then the email, then the guest label. Guests always
            // show the guest label in the email column, even when an email is stored.
            result.Add(new
            {
                id = customer.Id,
                label = string.IsNullOrWhiteSpace(fullName) ? customer.Email ?? guestLabel : fullName,
                email = isGuest ? guestLabel : customer.Email,
                phone = await CustomerAttributeExtensions.GetCustomerPhoneAsync(_genericAttributeService, customer),
                company = await CustomerAttributeExtensions.GetCustomerCompanyAsync(_genericAttributeService, customer),
            });
        }

        return Json(result);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> CustomerCreate([Bind(Prefix = "NewCustomer")] NewCustomerModel model)
    {
        // Creating a customer is refused while the plugin is disabled, before any customer data is
        // touched.
        var settingsError = await GetSettingsErrorAsync();
        if (!string.IsNullOrEmpty(settingsError))
            return ErrorJson(settingsError);

        var store = await _storeContext.GetCurrentStoreAsync();
        // Bind Prefix means the form fields arrive as "NewCustomer.Email" and so on. The customer
        // is created for the current store.
        var (customer, errors) = await _phoneOrderProcessingService.CreateCustomerAsync(email: model.Email, firstName: model.FirstName, lastName: model.LastName, phone: model.Phone, company: model.Company, asGuest: model.AsGuest, storeId: store.Id);
        // A null customer means the service failed, so its error list is returned as it stands.
        if (customer == null)
            return ErrorJson(errors.ToArray());

        await DebugInfoMessageAsync($"{customer.Id} {model.AsGuest}");

        var routeValues = new RouteValueDictionary { ["customerId"] = customer.Id };
        // The store parameter is forwarded only when the incoming request carried it, and the
        // value sent is the current store's id rather than the query value.
        if (Request.Query.ContainsKey(PhoneAndManualOrdersDefaults.StoreIdQueryParameter))
            routeValues[PhoneAndManualOrdersDefaults.StoreIdQueryParameter] = store.Id;

        // The client follows redirectUrl to reopen Create with the new customer already selected.
        return Json(new { success = true, customerId = customer.Id, redirectUrl = Url.Action("Create", routeValues) });
    }

    #endregion

    #region Customer settings

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> SetLanguage(int customerId, int languageId)
    {
        // EditAsync receives the customer id and a callback that gets the customer and store id.
        // Addresses are not requested for a language change.
        return await EditAsync(customerId, change: async (customer, storeId) =>
        {
            var errors = await _phoneOrderProcessingService.SetCustomerLanguageAsync(customer, storeId, languageId);
            await DebugInfoMessageAsync($"{customerId} {languageId} {string.Join("\n", errors)}");
            // Only the service errors are passed back, with an empty second list, because a
            // language change produces no informational messages.
            return (errors, new List<string>());
        }, withAddresses: false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> SetCurrency(int customerId, int currencyId)
    {
        // Same flow as SetLanguage, but checkout attributes are requested as well, since a
        // currency change can affect their display.
        return await EditAsync(customerId, change: async (customer, storeId) =>
        {
            var errors = await _phoneOrderProcessingService.SetCustomerCurrencyAsync(customer, storeId, currencyId);
            await DebugInfoMessageAsync($"{customerId} {currencyId} {string.Join("\n", errors)}");
            // As with the language change, only errors are returned from the currency service, and
            // the message list stays empty.
            return (errors, new List<string>());
        }, withAddresses: false, withCheckoutAttributes: true);
    }

    #endregion
}
