/*
 * Holds the services and settings that phone and manual order processing relies on as read-only
 * references, and offers a private helper that turns a resource key into its localized interface
 * text. The helper reads only the localization service reference, so a caller needs nothing but a
 * key to get display text.
 */
using System;
using System.Threading.Tasks;

using MelveVo.Plugin.Misc.PhoneAndManualOrders.Data;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;

using Microsoft.AspNetCore.Http;

using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Services.Attributes;
using Nop.Services.Caching;
using Nop.Services.Caching.Extensions;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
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
	private readonly ICurrencyService _currencyService;
	private readonly ICustomerActivityService _customerActivityService;
	private readonly ICustomerService _customerService;
	private readonly IDiscountService _discountService;
	private readonly IEncryptionService _encryptionService;
	private readonly IGenericAttributeService _genericAttributeService;
	private readonly IGiftCardService _giftCardService;
	private readonly ILanguageService _languageService;
	private readonly ILocalizationService _localizationService;
	private readonly ILogger _logger;
	private readonly IMessageTemplateService _messageTemplateService;
	private readonly IN2ipActivityService _n2ipActivityService;
	private readonly INotificationService _notificationService;
	private readonly IOrderService _orderService;
	private readonly IOrderTotalCalculationService _orderTotalCalculationService;
	private readonly IPaymentPluginManager _paymentPluginManager;
	private readonly IPaymentService _paymentService;
	private readonly IPdfService _pdfService;
	private readonly IPhoneOrderModelService _phoneOrderModelService;
	private readonly IPhoneOrderService _phoneOrderService;
	private readonly IPriceCalculationService _priceCalculationService;
	private readonly IProductAttributeFormatter _productAttributeFormatter;
	private readonly IShippingService _shippingService;
	private readonly IStoreContext _storeContext;
	private readonly IWebHelper _webHelper;
	private readonly IWorkContext _workContext;
	private readonly IWorkflowMessageService _workflowMessageService;
	/// <summary>
	/// Unlike the services above, these two are settings objects that carry configured order and
	/// reward point values rather than behaviour.
	/// </summary>
	private readonly OrderSettings _orderSettings;
	private readonly RewardPointsSettings _rewardPointsSettings;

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

	#endregion
}
