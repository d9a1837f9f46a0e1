/*
 * Holds the services and settings that phone and manual order processing relies on as read-only
 * references, and offers a private helper that turns a resource key into its localized interface
 * text. The helper reads only the localization service reference, so a caller needs nothing but a
 * key to get display text.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;

using MelveVo.Plugin.Misc.PhoneAndManualOrders.Data;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;

using Microsoft.AspNetCore.Http;

using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

/// <summary>
/// Provides an implementation of phone order processing service.
/// </summary>
public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
{
	#region Fields

	/// <summary>
	/// Each dependency is readonly, so it can be assigned only during construction and the same
	/// instance serves every call for the life of this service object.
	/// </summary>
	private readonly IAddressAttributeParser _addressAttributeParser;
	private readonly IAddressService _addressService;
	private readonly ICheckoutAttributeParser _checkoutAttributeParser;
	private readonly ICheckoutAttributeService _checkoutAttributeService;
	private readonly ICurrencyService _currencyService;
	private readonly ICustomerActivityService _customerActivityService;
	private readonly ICustomerContextSwitcher _customerContextSwitcher;
	private readonly ICustomerRegistrationService _customerRegistrationService;
	private readonly ICustomerService _customerService;
	private readonly IDateTimeHelper _dateTimeHelper;
	private readonly IDiscountService _discountService;
	private readonly IDownloadService _downloadService;
	private readonly IEncryptionService _encryptionService;
	private readonly IGenericAttributeService _genericAttributeService;
	private readonly IGiftCardService _giftCardService;
	private readonly IHttpContextAccessor _httpContextAccessor;
	private readonly ILanguageService _languageService;
	private readonly ILocalizationService _localizationService;
	private readonly ILocker _locker;
	private readonly ILogger _logger;
	private readonly IMessageTemplateService _messageTemplateService;
	private readonly INotificationService _notificationService;
	private readonly IOrderProcessingService _orderProcessingService;
	private readonly IOrderService _orderService;
	private readonly IOrderTotalCalculationService _orderTotalCalculationService;
	private readonly IPaymentPluginManager _paymentPluginManager;
	private readonly IPaymentService _paymentService;
	private readonly IPdfService _pdfService;
	private readonly IPhoneOrderService _phoneOrderService;
	private readonly IPriceCalculationService _priceCalculationService;
	private readonly IPriceFormatter _priceFormatter;
	private readonly IProductAttributeFormatter _productAttributeFormatter;
	private readonly IProductService _productService;
	private readonly IRepository<Customer> _customerRepository;
	private readonly IRepository<GenericAttribute> _genericAttributeRepository;
	private readonly IShippingService _shippingService;
	private readonly IShoppingCartService _shoppingCartService;
	private readonly IStoreContext _storeContext;
	private readonly IStoreService _storeService;
	private readonly IWebHelper _webHelper;
	private readonly IWorkContext _workContext;
	private readonly IWorkflowMessageService _workflowMessageService;
	/// <summary>
	/// Unlike the services above, these two are settings objects that carry configured order and
	/// reward point values rather than behaviour.
	/// </summary>
	private readonly OrderSettings _orderSettings;
	private readonly RewardPointsSettings _rewardPointsSettings;
	private readonly AddressSettings _addressSettings;
	private readonly CurrencySettings _currencySettings;
	private readonly CustomerSettings _customerSettings;
	private readonly PaymentSettings _paymentSettings;
	private readonly PhoneAndManualOrdersSettings _settings;
	private readonly ShippingSettings _shippingSettings;
	/// <summary>
	/// Starts empty and compares payment method system names ignoring case under the invariant
	/// culture, so "Manual" and "MANUAL" count as one entry. Unlike the injected fields, it is
	/// created per instance rather than passed to the constructor.
	/// </summary>
	private readonly HashSet<string> _phoneOrderOnlyPaymentMethodSystemNames = new(StringComparer.InvariantCultureIgnoreCase);

	/// <summary>
	/// SaveCheckoutAttributesAsync uses this to split a checkbox attribute's comma-joined form
	/// value.
	/// </summary>
	private static readonly char[] _checkboxValueSeparators = { ',' };
	/// <summary>
	/// A fixed five-minute span, shared by every instance because it is static.
	/// </summary>
	private static readonly TimeSpan _orderLockTimeout = TimeSpan.FromMinutes(5);
	/// <summary>
	/// Static, so one dictionary is shared by all instances and threads in the process;
	/// ConcurrentDictionary lets concurrent requests read and write it without extra locking.
	/// </summary>
	private static readonly ConcurrentDictionary<string, DateTime> _runningOrderLockExpirations = new();
	/// <summary>
	/// A single shared empty form collection, so no new collection is allocated per call.
	/// </summary>
	private static readonly IFormCollection _emptyForm = FormCollection.Empty;

	#endregion

	#region Ctor

	/// <summary>
	/// The constructor only stores each dependency; it makes no calls and performs no validation or
	/// null checks.
	/// </summary>
	public PhoneOrderProcessingService(IAddressAttributeParser addressAttributeParser, IAddressService addressService,
		ICheckoutAttributeParser checkoutAttributeParser, ICheckoutAttributeService checkoutAttributeService,
		ICurrencyService currencyService, ICustomerActivityService customerActivityService,
		ICustomerContextSwitcher customerContextSwitcher, ICustomerRegistrationService customerRegistrationService,
		ICustomerService customerService, IDateTimeHelper dateTimeHelper, IDiscountService discountService,
		IDownloadService downloadService, IEncryptionService encryptionService,
		IGenericAttributeService genericAttributeService, IGiftCardService giftCardService,
		IHttpContextAccessor httpContextAccessor, ILanguageService languageService,
		ILocalizationService localizationService, ILocker locker, ILogger logger,
		IMessageTemplateService messageTemplateService, INotificationService notificationService,
		IOrderProcessingService orderProcessingService, IOrderService orderService,
		IOrderTotalCalculationService orderTotalCalculationService, IPaymentPluginManager paymentPluginManager,
		IPaymentService paymentService, IPdfService pdfService, IPhoneOrderService phoneOrderService,
		IPriceCalculationService priceCalculationService, IPriceFormatter priceFormatter,
		IProductAttributeFormatter productAttributeFormatter, IProductService productService,
		IRepository<Customer> customerRepository, IRepository<GenericAttribute> genericAttributeRepository,
		IShippingService shippingService, IShoppingCartService shoppingCartService, IStoreContext storeContext,
		IStoreService storeService, IWebHelper webHelper, IWorkContext workContext,
		IWorkflowMessageService workflowMessageService, OrderSettings orderSettings,
		RewardPointsSettings rewardPointsSettings, AddressSettings addressSettings, CurrencySettings currencySettings,
		CustomerSettings customerSettings, PaymentSettings paymentSettings, PhoneAndManualOrdersSettings settings,
		ShippingSettings shippingSettings)
	{
		_addressAttributeParser = addressAttributeParser;
		_addressService = addressService;
		_checkoutAttributeParser = checkoutAttributeParser;
		_checkoutAttributeService = checkoutAttributeService;
		_currencyService = currencyService;
		_customerActivityService = customerActivityService;
		_customerContextSwitcher = customerContextSwitcher;
		_customerRegistrationService = customerRegistrationService;
		_customerService = customerService;
		_dateTimeHelper = dateTimeHelper;
		_discountService = discountService;
		_downloadService = downloadService;
		_encryptionService = encryptionService;
		_genericAttributeService = genericAttributeService;
		_giftCardService = giftCardService;
		_httpContextAccessor = httpContextAccessor;
		_languageService = languageService;
		_localizationService = localizationService;
		_locker = locker;
		_logger = logger;
		_messageTemplateService = messageTemplateService;
		_notificationService = notificationService;
		_orderProcessingService = orderProcessingService;
		_orderService = orderService;
		_orderTotalCalculationService = orderTotalCalculationService;
		_paymentPluginManager = paymentPluginManager;
		_paymentService = paymentService;
		_pdfService = pdfService;
		_phoneOrderService = phoneOrderService;
		_priceCalculationService = priceCalculationService;
		_priceFormatter = priceFormatter;
		_productAttributeFormatter = productAttributeFormatter;
		_productService = productService;
		_customerRepository = customerRepository;
		_genericAttributeRepository = genericAttributeRepository;
		_shippingService = shippingService;
		_shoppingCartService = shoppingCartService;
		_storeContext = storeContext;
		_storeService = storeService;
		_webHelper = webHelper;
		_workContext = workContext;
		_workflowMessageService = workflowMessageService;
		_orderSettings = orderSettings;
		_rewardPointsSettings = rewardPointsSettings;
		_addressSettings = addressSettings;
		_currencySettings = currencySettings;
		_customerSettings = customerSettings;
		_paymentSettings = paymentSettings;
		_settings = settings;
		_shippingSettings = shippingSettings;
	}

	#endregion

	#region Methods

	/// <summary>
	/// A customer matches when their e-mail, or a first name, last name, phone or company generic
	/// attribute, contains the term.
	/// </summary>
	public async Task<IList<Customer>> SearchCustomersAsync(string term, int count)
	{
		var keys = new[] { NopCustomerDefaults.FirstNameAttribute, NopCustomerDefaults.LastNameAttribute,
			NopCustomerDefaults.PhoneAttribute, NopCustomerDefaults.CompanyAttribute };
		// matchedIds stays an unexecuted query, so it is composed into the customer query below
		// and both run as one database query. Attribute matches are not filtered by store.
		var matchedIds = _genericAttributeRepository.Table
			.Where(ga => ga.KeyGroup == nameof(Customer) && keys.Contains(ga.Key) && ga.Value.Contains(term))
			.Select(ga => ga.EntityId);

		// Deleted and system accounts are excluded; Take runs without an OrderBy, so the database
		// decides which customers fill the count.
		return await _customerRepository.Table
			.Where(c => !c.Deleted && !c.IsSystemAccount && (c.Email.Contains(term) || matchedIds.Contains(c.Id)))
			.Take(count)
			.ToListAsync();
	}

	public async Task<string> PreparePriceChangesNoteAsync(Customer customer, int storeId, IList<ShoppingCartItem> cart)
	{
		var lines = new List<string>();
		foreach (var sci in cart)
		{
			// Only cart items with a price override take part; items without one are skipped.
			if (await _phoneOrderService.GetPriceOverrideAsync(sci) is not decimal unitPrice)
				continue;

			var product = await _productService.GetProductByIdAsync(sci.ProductId);
			// The catalog price is recomputed for the item's quantity, attributes, entered price
			// and rental dates, and only the unit price from the returned tuple is used.
			var (catalogUnitPrice, _, _) = await _shoppingCartService.GetUnitPriceAsync(product, customer, sci.ShoppingCartType, sci.Quantity,
				sci.AttributesXml, sci.CustomerEnteredPrice, sci.RentalStartDateUtc, sci.RentalEndDateUtc, true);
			// Each line reads "name × quantity: catalog price → override price", with both amounts
			// formatted in the customer's order currency, e.g. "Desk × 2: 100.00 → 90.00".
			lines.Add($"{product?.Name} × {sci.Quantity}: {await FormatInOrderCurrencyAsync(customer, storeId, catalogUnitPrice)} → {await FormatInOrderCurrencyAsync(customer, storeId, unitPrice)}");
		}

		// Without any overrides the result is an empty string; otherwise a fixed heading precedes
		// one line per changed item.
		return lines.Any() ? "Змінено ціни:" + Environment.NewLine + string.Join(Environment.NewLine, lines) : string.Empty;
	}

	#endregion

	#region Utilities

	/// <summary>
	/// Gets a locale resource value by its name
	/// </summary>
	/// <param name="resourceName">Resource name</param>
	/// <returns>Resource value</returns>
	private async Task<string> GetLocaleResourceAsync(string resourceName)
	{
		// The key is passed on unchanged, with no prefix added, so callers must give the complete
		// resource name. Which language is used, and what comes back for a missing key, are
		// decided entirely by the localization service.
		return await _localizationService.GetResourceAsync(resourceName);
	}

	/// <summary>
	/// A null list from the action becomes empty, blank or whitespace entries are removed and
	/// duplicates collapse; e.g. ["Out of stock", "", "Out of stock"] gives a single entry.
	/// </summary>
	private static async Task<IList<string>> GetFormattedErrorsAsync(Func<Task<IList<string>>> action)
	{
		return (await action() ?? new List<string>()).Where(error => !string.IsNullOrWhiteSpace(error)).Distinct().ToList();
	}

	private static string GenerateRandomPassword()
	{
		// Format "N" gives 32 hexadecimal digits with no hyphens.
		return Guid.NewGuid().ToString("N");
	}

	private static bool HasFlag(IPaymentMethod? paymentMethod, string propertyName)
	{
		// Reads a public instance property by name through reflection. The result is true only
		// when the method is not null, the property exists and its value is the boolean true, so a
		// missing property or a non-bool value gives false.
		return paymentMethod?.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public)?.GetValue(paymentMethod) is true;
	}

	private static string FormatNoteDate(DateTime date)
	{
		// The invariant culture and fixed pattern give a two-digit day and month, a four-digit
		// year and 24-hour time whatever the server culture is. The value is formatted as given,
		// with no time zone conversion.
		return date.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
	}

	private static string FormatPrimaryAmount(decimal amount)
	{
		// "N2" under the invariant culture gives comma group separators and two decimals; e.g.
		// 1234.5 becomes "1,234.50".
		return amount.ToString("N2", CultureInfo.InvariantCulture);
	}

	#endregion
}
