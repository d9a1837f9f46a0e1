/*
 * Serves the public payment-link pages for phone orders: a GET that shows the pay page, a POST
 * that confirms payment, and a page for the completed order. GetPaymentLinkContextAsync turns a
 * token into a PaymentLinkContext that holds either an error message, a ready-made result, or the
 * paying customer with flags, and every action branches on those fields. On success it also leaves
 * per-request values in HttpContext.Items for code that runs later in the same request. The POST
 * does its work inside RunExclusiveAsync, keyed on the order's customer and store, and acts as the
 * paying customer through RunAsAsync. It then redirects to an external payment URL, post-processes
 * a placed order, or shows the page again with warnings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Framework.Infrastructure;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Logger;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

/// <summary>
/// Antiforgery tokens are checked on unsafe methods, so PayConfirm needs a valid token while the
/// GET actions do not.
/// </summary>
[AutoValidateAntiforgeryToken]
public class PhoneOrderPaymentController : BasePublicController
{
    #region Fields

    private readonly ICustomerContextSwitcher _customerContextSwitcher;
    private readonly ICustomerService _customerService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly IPaymentService _paymentService;
    private readonly IPermissionService _permissionService;
    private readonly IPhoneOrderModelFactory _phoneOrderModelFactory;
    private readonly IPhoneOrderProcessingService _phoneOrderProcessingService;
    private readonly IPhoneOrderService _phoneOrderService;
    private readonly IStoreContext _storeContext;
    private readonly IWebHelper _webHelper;
    private readonly IWorkContext _workContext;
    private readonly OrderSettings _orderSettings;
    private readonly Nop.Core.Domain.Payments.PaymentSettings _paymentSettings;
    private readonly PhoneAndManualOrdersSettings _pluginSettings;
    /// <summary>
    /// Read once from settings in the constructor. It gates LogAsync, so payment URLs and
    /// place-order results are written only when debug output is on.
    /// </summary>
    private readonly bool _showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    public PhoneOrderPaymentController(ICustomerContextSwitcher customerContextSwitcher,
        ICustomerService customerService,
        ILocalizationService localizationService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IPaymentPluginManager paymentPluginManager,
        IPaymentService paymentService,
        IPermissionService permissionService,
        IPhoneOrderModelFactory phoneOrderModelFactory,
        IPhoneOrderProcessingService phoneOrderProcessingService,
        IPhoneOrderService phoneOrderService,
        IStoreContext storeContext,
        IWebHelper webHelper,
        IWorkContext workContext,
        OrderSettings orderSettings,
        Nop.Core.Domain.Payments.PaymentSettings paymentSettings,
        PhoneAndManualOrdersSettings pluginSettings,
        ZENDATRALogger zendatraLogger)
    {
        _customerContextSwitcher = customerContextSwitcher;
        _customerService = customerService;
        _localizationService = localizationService;
        _logger = logger;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _paymentPluginManager = paymentPluginManager;
        _paymentService = paymentService;
        _permissionService = permissionService;
        _phoneOrderModelFactory = phoneOrderModelFactory;
        _phoneOrderProcessingService = phoneOrderProcessingService;
        _phoneOrderService = phoneOrderService;
        _storeContext = storeContext;
        _webHelper = webHelper;
        _workContext = workContext;
        _orderSettings = orderSettings;
        _paymentSettings = paymentSettings;
        _pluginSettings = pluginSettings;
        _showDebugInfo = pluginSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// NonAction keeps this override from being routed. It narrows the payment methods to
    /// phone-order-only ones before any action of this controller runs.
    /// </summary>
    [NonAction]
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        _phoneOrderProcessingService.UsePhoneOrderOnlyPaymentMethods();
        base.OnActionExecuting(context);
    }

    /// <summary>
    /// Builds an absolute view path inside the plugin folder, for example "Pay" becomes
    /// /Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/Pay.cshtml.
    /// </summary>
    private string ViewPath(string viewName)
    {
        return $"/Plugins/MelveVo.Plugin.Misc.PhoneAndManualOrders/Views/{viewName}.cshtml";
    }

    /// <summary>
    /// Does nothing unless debug info is enabled in the plugin settings.
    /// </summary>
    private async Task LogAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    private async Task<string> GetLocalizedResourceAsync(string resourceName)
    {
        return await _localizationService.GetResourceAsync(resourceName);
    }

    /// <summary>
    /// Headers cannot be changed once the response has started, so it returns early in that case.
    /// Otherwise it stops the pages from being cached or framed. ShowPayErrorAsync calls it again,
    /// which only overwrites the same values.
    /// </summary>
    private void DisableBrowserCache()
    {
        if (Response.HasStarted)
        {
            return;
        }

        Response.Headers.CacheControl = "no-store, no-cache, must-revalidate, max-age=0";
        Response.Headers.Pragma = "no-cache";
        Response.Headers["Referrer-Policy"] = "same-origin";
        Response.Headers["X-Content-Type-Options"] = "nosniff";
        Response.Headers.XFrameOptions = "DENY";
        Response.Headers.ContentSecurityPolicy = "frame-ancestors 'none'";
    }

    /// <summary>
    /// Only one outcome is used per resolve. When ErrorResult is set, it is returned as is (a
    /// redirect or a challenge). When ErrorMessage is set, the error page is shown. When
    /// PaymentCustomer is set and there is no message, the pay page can be built. ErrorMessage can
    /// still be set after PaymentCustomer (admin, expiry or cart checks), so callers test both.
    /// </summary>
    private sealed class PaymentLinkContext
    {
        public PhoneOrder PhoneOrder { get; set; }
        public Nop.Core.Domain.Customers.Customer PaymentCustomer { get; set; }
        public bool AdminOnBehalf { get; set; }
        public bool SignedIn { get; set; }
        public string ErrorMessage { get; set; }
        public IActionResult ErrorResult { get; set; }
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure: plugin and token, order and
    /// store, status, customer, payment mode, sign-in, then the cart. Per-request items are written
    /// only when every check passes.
    /// </summary>
    private async Task<PaymentLinkContext> GetPaymentLinkContextAsync(string token)
    {
        var context = new PaymentLinkContext();
        var currentStore = await _storeContext.GetCurrentStoreAsync();

        // A disabled plugin, a bad token, a missing order and an order from another store all give
        // the same Unavailable message, so the visitor cannot tell them apart.
        if (!_pluginSettings.Enabled || !Guid.TryParse(token, out var phoneOrderGuid))
        {
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
            return context;
        }

        var phoneOrder = await _phoneOrderService.GetPhoneOrderByGuidAsync(phoneOrderGuid);
        if (phoneOrder == null || phoneOrder.StoreId != currentStore.Id)
        {
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
            return context;
        }

        context.PhoneOrder = phoneOrder;

        // A link that was already paid redirects to the Completed page instead of showing an
        // error.
        if (phoneOrder.Status == PhoneOrderStatus.Completed && phoneOrder.OrderId.HasValue)
        {
            context.ErrorResult = RedirectToRoute(PhoneAndManualOrdersDefaults.CompletedRouteName, new { token = phoneOrder.PhoneOrderGuid.ToString() });
            return context;
        }

        if (phoneOrder.Status != PhoneOrderStatus.AwaitingPayment)
        {
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
            return context;
        }

        var customer = await _customerService.GetCustomerByIdAsync(phoneOrder.CustomerId);
        // Customers who are deleted, inactive or flagged for re-login cannot pay through a link.
        if (customer == null || customer.Deleted || !customer.Active || customer.RequireReLogin)
        {
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
            return context;
        }

        context.PaymentCustomer = customer;

        // The visitor's identity is read before any customer switch below. isAdmin needs both a
        // registered visitor and admin panel access.
        var currentCustomer = await _workContext.GetCurrentCustomerAsync();
        var signedInBeforeSwitch = await _customerService.IsRegisteredAsync(currentCustomer, true);
        var isAdmin = signedInBeforeSwitch
            && await _permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel, currentCustomer);

        // PayByAdmin orders can be paid only by an admin, only when the setting allows it, and
        // only with a method that supports admin payment. These orders skip the expiry check, and
        // AdminOnBehalf later sets the Moto item.
        if (phoneOrder.PaymentMode == PhoneOrderPaymentMode.PayByAdmin)
        {
            if (!isAdmin
                || !_pluginSettings.AllowPayByAdmin
                || !await _phoneOrderProcessingService.SupportsAdminPhoneOrderPaymentAsync(phoneOrder.PaymentMethodSystemName, customer, phoneOrder.StoreId))
            {
                context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
                return context;
            }

            context.AdminOnBehalf = true;
        }
        else if (phoneOrder.LinkExpiresOnUtc.HasValue && phoneOrder.LinkExpiresOnUtc.Value < DateTime.UtcNow)
        {
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Expired");
            return context;
        }

        // A visitor who is already the paying customer counts as signed in. A guest visitor paying
        // for a guest customer is switched into that customer, and SignedIn reports whether the
        // switch took effect. A registered paying customer gets a login challenge when the setting
        // requires it. In every other case SignedIn stays false, which sets the OnBehalf item.
        if (currentCustomer.Id == customer.Id)
        {
            context.SignedIn = true;
        }
        else if (!context.AdminOnBehalf && !isAdmin)
        {
            var paymentCustomerRegistered = await _customerService.IsRegisteredAsync(customer, true);
            if (!paymentCustomerRegistered && !signedInBeforeSwitch)
            {
                await _workContext.SetCurrentCustomerAsync(customer);
                var latestCurrentCustomer = await _workContext.GetCurrentCustomerAsync();
                context.SignedIn = latestCurrentCustomer.Id == customer.Id;
            }
            else if (paymentCustomerRegistered && _pluginSettings.PaymentLinkRequireLogin)
            {
                context.ErrorResult = Challenge();
                return context;
            }
        }

        // The cart is worked out again and compared with the stored order. The payment method must
        // match only when the total is above zero. The tolerance is 0.01: a stored total of 100.00
        // passes with a cart of 100.01 and fails with 100.02.
        var orderTotal = await _phoneOrderModelFactory.GetOrderTotalAsync(customer, currentStore.Id);
        var validationWarnings = await _phoneOrderProcessingService.ValidateOrderAsync(customer, currentStore.Id, true);
        if (orderTotal.HasValue && orderTotal.Value > 0)
        {
            var selectedPaymentMethod = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, currentStore.Id);
            if (!string.Equals(selectedPaymentMethod, phoneOrder.PaymentMethodSystemName, StringComparison.InvariantCultureIgnoreCase))
            {
                validationWarnings.Add($"Payment method on this cart ({selectedPaymentMethod}) does not match the payment method from the phone order ({phoneOrder.PaymentMethodSystemName})");
            }
        }

        // Full details go to the store log, while the visitor sees only a generic cart-validation
        // message.
        if (orderTotal is null || Math.Abs(orderTotal.Value - phoneOrder.OrderTotal) > 0.01m || validationWarnings.Any())
        {
            await _logger.WarningAsync($"Phone Order #{phoneOrder.Id} failed cart validation. Phone order total: {phoneOrder.OrderTotal}, cart total: {orderTotal}, warnings: {string.Join("; ", validationWarnings)}");
            context.ErrorMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.CartValidationFailed");
            return context;
        }

        // These Items last only for this request. They pass the phone order id, the absolute
        // payment page URL, and the Moto and OnBehalf flags to code that reads them later in the
        // request.
        HttpContext.Items[PhoneAndManualOrdersDefaults.PhoneOrderCustomValueName] = phoneOrder.Id;
        HttpContext.Items[PhoneAndManualOrdersDefaults.PaymentPageUrlItemName] = Url.RouteUrl(PhoneAndManualOrdersDefaults.PaymentRouteName, new { token = phoneOrder.PhoneOrderGuid.ToString() }, _webHelper.GetCurrentRequestProtocol());
        if (context.AdminOnBehalf)
        {
            HttpContext.Items[PhoneAndManualOrdersDefaults.MotoCustomValueName] = true;
        }

        if (!context.SignedIn)
        {
            HttpContext.Items[PhoneAndManualOrdersDefaults.OnBehalfItemName] = true;
        }

        return context;
    }

    /// <summary>
    /// Called through ShowPaymentPageAsync inside RunAsAsync, so the currency switch and the model
    /// apply to the paying customer. The payment info partial is rendered only when the model names
    /// a view component.
    /// </summary>
    private async Task<PaymentPageModel> PreparePaymentPageAsync(PaymentLinkContext context, IList<string> warnings)
    {
        await _phoneOrderProcessingService.UseOrderCurrencyInWorkContextAsync(context.PaymentCustomer, context.PhoneOrder.StoreId);
        var model = await _phoneOrderModelFactory.PreparePaymentPageModelAsync(context.PhoneOrder, context.PaymentCustomer, context.AdminOnBehalf);
        if (warnings != null)
        {
            model.Warnings = warnings;
        }

        if (!string.IsNullOrEmpty(model.PaymentViewComponent))
        {
            model.PaymentInfoHtml = await RenderPartialViewToStringAsync(ViewPath("PaymentInfo"), model);
        }

        // Widgets are rendered to HTML strings for three zones of the page: the head, the start of
        // the body and the end of the body.
        model.HeadWidgetsHtml = await RenderWidgetsAsync(model, PublicWidgetZones.HeadHtmlTag);
        model.BodyStartWidgetsHtml = await RenderWidgetsAsync(model, PublicWidgetZones.BodyStartHtmlTagAfter);
        model.BodyEndWidgetsHtml = await RenderWidgetsAsync(model, PublicWidgetZones.BodyEndHtmlTagBefore);

        return model;
    }

    /// <summary>
    /// Renders the matching widgets in list order and joins their HTML together. The result is an
    /// empty string when no widget is in the zone.
    /// </summary>
    private async Task<string> RenderWidgetsAsync(PaymentPageModel model, string widgetZone)
    {
        var builder = new StringBuilder();
        foreach (var widget in model.PaymentWidgets.Where(w => w.WidgetZone == widgetZone))
        {
            builder.Append(await RenderViewComponentToStringAsync(widget.ViewComponent, new RouteValueDictionary
            {
                ["widgetZone"] = widgetZone,
                ["additionalData"] = null
            }));
        }

        return builder.ToString();
    }

    #endregion

    #region Methods

    /// <summary>
    /// If a POST for the same customer and store is running right now, this shows a message page
    /// that refreshes after 5 seconds instead of a second payment form. Otherwise the context is
    /// resolved, and ShowPaymentPageAsync handles both error messages and the form.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Pay(string token)
    {
        DisableBrowserCache();

        if (Guid.TryParse(token, out var phoneOrderGuid))
        {
            var pendingPhoneOrder = await _phoneOrderService.GetPhoneOrderByGuidAsync(phoneOrderGuid);
            if (pendingPhoneOrder != null
                && pendingPhoneOrder.Status == PhoneOrderStatus.AwaitingPayment
                && await _phoneOrderProcessingService.IsExclusiveRunningAsync(pendingPhoneOrder.CustomerId, pendingPhoneOrder.StoreId))
            {
                var exclusiveMessage = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.PaymentCreationInProgress");
                return await ShowPayErrorAsync(exclusiveMessage, 5);
            }
        }

        var paymentLink = await GetPaymentLinkContextAsync(token);
        if (paymentLink.ErrorResult != null)
        {
            return paymentLink.ErrorResult;
        }

        return await ShowPaymentPageAsync(paymentLink);
    }

    /// <summary>
    /// The order is looked up first only to get the customer and store that key the exclusive lock.
    /// An unparsable token or an unknown order gets the error page with no refresh.
    /// </summary>
    [HttpPost]
    [ActionName("Pay")]
    public async Task<IActionResult> PayConfirm(string token, IFormCollection form)
    {
        DisableBrowserCache();

        PhoneOrder pendingPhoneOrder = null;
        if (Guid.TryParse(token, out var phoneOrderGuid))
        {
            pendingPhoneOrder = await _phoneOrderService.GetPhoneOrderByGuidAsync(phoneOrderGuid);
        }

        if (pendingPhoneOrder == null)
        {
            var message = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
            return await ShowPayErrorAsync(message, 0);
        }

        // These are assigned inside the callback and read after it. context is set at the start of
        // the callback, so the reads after the lock check rely on the callback having run.
        PaymentLinkContext context = null;
        PlaceOrderResult placeOrderResult = null;
        string paymentUrl = null;
        var warnings = new List<string>();

        // The link is resolved again inside the lock, so the checks see any payment that finished
        // in the meantime. For example, a second submit after completion gets the redirect to
        // Completed.
        var exclusiveExecuted = await _phoneOrderProcessingService.RunExclusiveAsync(pendingPhoneOrder.CustomerId, pendingPhoneOrder.StoreId, async () =>
        {
            var paymentLink = await GetPaymentLinkContextAsync(token);
            context = paymentLink;

            // Returning here leaves warnings empty, and the code after the lock decides from
            // context alone.
            if (paymentLink.ErrorResult != null || paymentLink.PaymentCustomer == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(paymentLink.ErrorMessage))
            {
                return;
            }

            var customer = paymentLink.PaymentCustomer;

            try
            {
                // The terms of service are checked only for visitors paying for themselves. A
                // missing or empty termsofservice field adds a warning and skips payment.
                if (_orderSettings.TermsOfServiceOnOrderConfirmPage
                    && !paymentLink.AdminOnBehalf
                    && string.IsNullOrEmpty(form["termsofservice"]))
                {
                    warnings.Add(await GetLocalizedResourceAsync("Checkout.TermsOfService.PleaseAccept"));
                }
                ProcessPaymentRequest paymentInfo = null;
                IPaymentMethod paymentMethod = null;

                if (!warnings.Any())
                {
                    // Runs as the paying customer so the cart, currency and selected method are
                    // that customer's. If no payment workflow is needed, for example a zero total,
                    // paymentMethod and paymentInfo stay null.
                    await _customerContextSwitcher.RunAsAsync(customer, async () =>
                    {
                        await _phoneOrderProcessingService.UseOrderCurrencyInWorkContextAsync(customer, paymentLink.PhoneOrder.StoreId);
                        var cart = await _phoneOrderProcessingService.GetCartAsync(customer, paymentLink.PhoneOrder.StoreId);

                        if (!await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart))
                        {
                            return;
                        }

                        var selectedPaymentMethod = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, paymentLink.PhoneOrder.StoreId);
                        paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(selectedPaymentMethod, customer, paymentLink.PhoneOrder.StoreId);

                        if (paymentMethod == null || !_paymentPluginManager.IsPluginActive(paymentMethod))
                        {
                            paymentMethod = null;
                            warnings.Add(await GetLocalizedResourceAsync("Checkout.PaymentMethod.CannotLoadParameters"));
                            return;
                        }

                        // Methods that skip the payment info step, or redirection methods when the
                        // store setting skips that step, leave paymentInfo null and do not
                        // validate the form.
                        if (paymentMethod.SkipPaymentInfo
                            || (paymentMethod.PaymentMethodType == PaymentMethodType.Redirection
                                && _paymentSettings.SkipPaymentInfoStepForRedirectionPaymentMethods))
                        {
                            return;
                        }

                        var paymentFormWarnings = await paymentMethod.ValidatePaymentFormAsync(form);
                        if (paymentFormWarnings.Any())
                        {
                            warnings.AddRange(paymentFormWarnings);
                            return;
                        }

                        paymentInfo = await paymentMethod.GetPaymentInfoAsync(form);
                    });
                }

                // Admins always place the order directly. For other visitors, a method that places
                // the order after payment gets an external payment URL to redirect to; an empty
                // URL becomes a warning.
                if (!warnings.Any() && !paymentLink.AdminOnBehalf && _phoneOrderProcessingService.PlacesOrderAfterPayment(paymentMethod))
                {
                    paymentUrl = await _phoneOrderProcessingService.GetPaymentUrlAsync(paymentLink.PhoneOrder, customer, paymentMethod);
                    await LogAsync($"Order #{paymentLink.PhoneOrder.Id} payment URL: {paymentUrl}");

                    if (string.IsNullOrEmpty(paymentUrl))
                    {
                        warnings.Add(await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.ReferenceNotAvailable"));
                    }
                }
                else if (!warnings.Any())
                {
                    placeOrderResult = await _phoneOrderProcessingService.PlaceOrderAsync(paymentLink.PhoneOrder, customer, paymentInfo, paymentLink.AdminOnBehalf);
                    await LogAsync($"Order #{paymentLink.PhoneOrder.Id} place order. IsMoto: {paymentLink.AdminOnBehalf}. Result success: {placeOrderResult.Success}. Errors: {string.Join("; ", placeOrderResult.Errors)}");

                    if (!placeOrderResult.Success)
                    {
                        warnings.AddRange(placeOrderResult.Errors);
                    }
                }
            }
            catch (Exception exc)
            {
                await _logger.WarningAsync($"Order #{paymentLink.PhoneOrder.Id}: {exc.Message}", exc);
                warnings.Add(exc.Message);
            }
        });

        // A false result means another request holds the lock for this customer and store, so the
        // visitor gets a page that refreshes after 5 seconds.
        if (!exclusiveExecuted)
        {
            var message = await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.PaymentCreationInProgress");
            return await ShowPayErrorAsync(message, 5);
        }

        if (context.ErrorResult != null)
        {
            return context.ErrorResult;
        }

        // Both error states go back through ShowPaymentPageAsync, which then shows the error page.
        if (context.PaymentCustomer == null || !string.IsNullOrEmpty(context.ErrorMessage))
        {
            return await ShowPaymentPageAsync(context);
        }

        // The external redirect happens only when a URL was obtained and no warning was added.
        if (!string.IsNullOrEmpty(paymentUrl) && !warnings.Any())
        {
            return Redirect(paymentUrl);
        }
        else if (placeOrderResult?.Success ?? false)
        {
            // Post-processing runs as the paying customer. A failure is only logged, and the
            // visitor still moves on because the order has already been placed.
            try
            {
                await _customerContextSwitcher.RunAsAsync(context.PaymentCustomer, async () =>
                {
                    await _paymentService.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = placeOrderResult.PlacedOrder });
                });
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync($"Order #{context.PhoneOrder.Id}. Error while processing post-payment for order #{placeOrderResult.PlacedOrder.Id}: {exc.Message}", exc);
            }

            // If post-processing has already issued a redirect or POST, an empty result avoids
            // writing a second response.
            if (_webHelper.IsRequestBeingRedirected || _webHelper.IsPostBeingDone)
            {
                //redirection or POST has been done in PostProcessPayment
                return new EmptyResult();
            }

            // A visitor who is the paying customer goes to the store's order details. Anyone else
            // goes to the token-based Completed page.
            if (context.SignedIn)
            {
                return RedirectToRoute("OrderDetails", new { orderId = placeOrderResult.PlacedOrder.Id });
            }

            return RedirectToRoute(PhoneAndManualOrdersDefaults.CompletedRouteName, new { token = context.PhoneOrder.PhoneOrderGuid.ToString() });
        }
        else
        {
            // Reached when placing the order failed, when warnings stopped the payment, or when no
            // URL was obtained. The pay form is shown again with the collected warnings.
            return await ShowPaymentPageAsync(context, warnings);
        }
    }

    /// <summary>
    /// Shows the page only for a completed phone order of the current store whose order exists and
    /// is not deleted. Anything else redirects to the homepage without saying why.
    /// </summary>
    public async Task<IActionResult> Completed(string token)
    {
        DisableBrowserCache();

        var currentStore = await _storeContext.GetCurrentStoreAsync();
        Guid? phoneOrderGuid = null;
        if (Guid.TryParse(token, out var parsedGuid))
        {
            phoneOrderGuid = parsedGuid;
        }

        var phoneOrder = phoneOrderGuid.HasValue
            ? await _phoneOrderService.GetPhoneOrderByGuidAsync(phoneOrderGuid.Value)
            : null;

        var order = phoneOrder != null
            && phoneOrder.Status == PhoneOrderStatus.Completed
            && phoneOrder.OrderId.HasValue
            && phoneOrder.StoreId == currentStore.Id
                ? await _orderService.GetOrderByIdAsync(phoneOrder.OrderId.Value)
                : null;

        if (order == null || order.Deleted)
        {
            return RedirectToRoute("Homepage");
        }

        var visitor = await _workContext.GetCurrentCustomerAsync();

        // The admin view needs four checks: a registered visitor, CreateOrders, admin panel access
        // and ManageOrders. This is stricter than the admin check used to pay.
        var isAdmin = await _customerService.IsRegisteredAsync(visitor, true)
            && await _permissionService.AuthorizeAsync(PhoneAndManualOrdersPermissionProvider.CreateOrders, visitor)
            && await _permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel, visitor)
            && await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders, visitor);

        var model = await _phoneOrderModelFactory.PreparePaymentCompletedModelAsync(order, isAdmin);

        return View(ViewPath("Completed"), model);
    }

    /// <summary>
    /// Builds a small model with the localized store name. A null message falls back to
    /// Unavailable, and refreshSeconds is passed on to the view.
    /// </summary>
    private async Task<IActionResult> ShowPayErrorAsync(string message, int refreshSeconds = 0)
    {
        DisableBrowserCache();

        var store = await _storeContext.GetCurrentStoreAsync();
        var viewPath = ViewPath("Error");
        var model = new PaymentPageModel();

        model.StoreName = await _localizationService.GetLocalizedAsync(store, x => x.Name);
        model.UnavailableMessage = message ?? await GetLocalizedResourceAsync("ZENDATRA.PhoneAndManualOrders.PaymentLink.Unavailable");
        model.RefreshSeconds = refreshSeconds;

        return View(viewPath, model);
    }

    /// <summary>
    /// Uses the same condition as PayConfirm to tell a payable link from an error, and builds the
    /// form model while acting as the paying customer.
    /// </summary>
    private async Task<IActionResult> ShowPaymentPageAsync(PaymentLinkContext context, IList<string> warnings = null)
    {
        if (context.PaymentCustomer != null && string.IsNullOrEmpty(context.ErrorMessage))
        {
            var viewPath = ViewPath("Pay");
            var model = await _customerContextSwitcher.RunAsAsync(context.PaymentCustomer, () => PreparePaymentPageAsync(context, warnings));
            return View(viewPath, model);
        }

        return await ShowPayErrorAsync(context.ErrorMessage);
    }

    #endregion
}
