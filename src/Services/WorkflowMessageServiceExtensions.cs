/*
 * Queues a payment-link email for a phone order to its customer. The single extension method pulls
 * its services from the engine container and then settles, in order, the recipient address, the
 * order's store, an active message template, the language and a sending email account. If any of
 * these is missing it returns a null id along with the chosen address. Otherwise it builds tokens,
 * including a hand-built HTML cart table and an optional localized expiry line, and queues the
 * message through SendNotificationAsync. It then removes any send delay the template imposed on
 * the queued email.
 */
using System.Net;
using System.Text;
using System.Linq;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

/// <summary>
/// Represents workflow message service extensions
/// </summary>
public static class WorkflowMessageServiceExtensions
{
    /// <summary>
    /// Sends a phone order payment link notification
    /// </summary>
    /// <param name="workflowMessageService">Workflow message service</param>
    /// <param name="phoneOrder">Phone order</param>
    /// <param name="customer">Customer</param>
    /// <param name="paymentUrl">Payment URL</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the queued email identifier
    /// </returns>
    public static async Task<(int? QueuedEmailId, string ToEmail)> SendPhoneOrderPaymentLinkAsync(this IWorkflowMessageService workflowMessageService,
        PhoneOrder phoneOrder, Nop.Core.Domain.Customers.Customer customer, string paymentUrl)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);
        ArgumentNullException.ThrowIfNull(customer);

        // Services are resolved at call time from EngineContext because a static extension method
        // cannot receive constructor-injected dependencies.
        var customerService = EngineContext.Current.Resolve<ICustomerService>();
        var dateTimeHelper = EngineContext.Current.Resolve<IDateTimeHelper>();
        var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
        var emailAccountSettings = EngineContext.Current.Resolve<Nop.Core.Domain.Messages.EmailAccountSettings>();
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
        var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
        var phoneOrderModelFactory = EngineContext.Current.Resolve<IPhoneOrderModelFactory>();
        var storeService = EngineContext.Current.Resolve<IStoreService>();
        var workContext = EngineContext.Current.Resolve<Nop.Core.IWorkContext>();

        var billingAddress = await customerService.GetCustomerBillingAddressAsync(customer);
        var toEmail = !string.IsNullOrWhiteSpace(billingAddress?.Email) ? billingAddress.Email : customer.Email;

        // Every early return still reports toEmail, which may be null or invalid here, so the
        // caller can tell which address was used or rejected.
        if (string.IsNullOrWhiteSpace(toEmail) || !CommonHelper.IsValidEmail(toEmail))
            return (null, toEmail);

        // The store comes from the phone order's StoreId rather than the current request's store,
        // so tokens and the template match the store the order was taken for.
        var store = await storeService.GetStoreByIdAsync(phoneOrder.StoreId);
        if (store is null)
            return (null, toEmail);

        // Templates are looked up by system name for that store, and only the first match is used.
        // A missing or inactive template sends nothing.
        var messageTemplates = await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplatePaymentLink.SystemName, store.Id);
        var messageTemplate = messageTemplates.FirstOrDefault();
        if (messageTemplate is null || !messageTemplate.IsActive)
            return (null, toEmail);

        // The customer's saved language for this store is used first, falling back to the working
        // language of the current request.
        var languageId = await CustomerAttributeExtensions.GetCustomerLanguageIdAsync(EngineContext.Current.Resolve<Nop.Services.Common.IGenericAttributeService>(), customer, store.Id)
            ?? (await workContext.GetWorkingLanguageAsync()).Id;

        // The account is chosen in fallback order: the template's localized email account, then
        // the configured default account, then the first account found.
        var emailAccountId = await localizationService.GetLocalizedAsync(messageTemplate, x => x.EmailAccountId, languageId);
        var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountId)
            ?? await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
            ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

        if (emailAccount is null)
            return (null, toEmail);

        var tokens = new List<Token>();

        await messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
        await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);

        // A missing first and last name yields " ", which Trim reduces to "", so the customer's
        // full name from the customer service is used instead.
        var customerName = $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim();
        if (string.IsNullOrEmpty(customerName))
            customerName = await customerService.GetCustomerFullNameAsync(customer);

        // Cart lines and totals come from the same order panels model the phone order screen uses,
        // so the email reflects that cart's current contents.
        var orderPanelsModel = await phoneOrderModelFactory.PrepareOrderPanelsModelAsync(customer, store.Id);

        var cartItemsHtml = new StringBuilder();
        cartItemsHtml.Append("<table cellspacing=\"0\" cellpadding=\"4\" border=\"0\" width=\"100%\">");
        cartItemsHtml.Append("<tr>");
        cartItemsHtml.Append("<th style=\"text-align:left;border-bottom:1px solid #ccc;\">Product</th>");
        cartItemsHtml.Append("<th style=\"text-align:center;border-bottom:1px solid #ccc;\">Qty</th>");
        cartItemsHtml.Append("<th style=\"text-align:right;border-bottom:1px solid #ccc;\">Unit Price</th>");
        cartItemsHtml.Append("<th style=\"text-align:right;border-bottom:1px solid #ccc;\">Subtotal</th>");
        cartItemsHtml.Append("</tr>");

        // Each cart item becomes one row. The product name, unit price and subtotal are
        // HTML-encoded before insertion.
        foreach (var item in orderPanelsModel.Cart.Items)
        {
            cartItemsHtml.Append("<tr>");
            cartItemsHtml.Append("<td style=\"border-bottom:1px solid #eee;\">");
            cartItemsHtml.Append($"{WebUtility.HtmlEncode(item.ProductName)}");
            if (!string.IsNullOrEmpty(item.AttributeInfo))
                cartItemsHtml.Append($"<div style=\"font-size:11px;color:#666;\">{item.AttributeInfo}</div>");
            cartItemsHtml.Append("</td>");
            cartItemsHtml.Append($"<td style=\"text-align:center;border-bottom:1px solid #eee;\">{item.Quantity}</td>");
            cartItemsHtml.Append($"<td style=\"text-align:right;border-bottom:1px solid #eee;\">{WebUtility.HtmlEncode(item.UnitPrice)}</td>");
            cartItemsHtml.Append($"<td style=\"text-align:right;border-bottom:1px solid #eee;\">{WebUtility.HtmlEncode(item.SubTotal)}</td>");
            cartItemsHtml.Append("</tr>");
        }

        cartItemsHtml.Append("</table>");

        // When the order has no expiry, the LinkExpiresOn token stays empty and renders as
        // nothing.
        var linkExpiresOnFormatted = string.Empty;
        if (phoneOrder.LinkExpiresOnUtc.HasValue)
        {
            var linkExpiresOnLocal = await dateTimeHelper.ConvertToUserTimeAsync(
                phoneOrder.LinkExpiresOnUtc.Value, DateTimeKind.Utc);
            var expiresLabel = await localizationService.GetResourceAsync("Admin.Misc.PhoneAndManualOrders.Payment.LinkExpires", languageId, true);
            // The localized resource acts as a format string. Its {0} receives the expiry
            // converted to the user's time zone in the general short pattern "g".
            linkExpiresOnFormatted = string.Format(expiresLabel, linkExpiresOnLocal.ToString("g"));
        }

        // The true flag keeps PaymentUrl and CartItems from being HTML-encoded on substitution, so
        // the link and the table markup survive intact.
        tokens.Add(new Token("PaymentUrl", paymentUrl, true));
        tokens.Add(new Token("CustomerName", customerName));
        tokens.Add(new Token("OrderTotal", orderPanelsModel.Totals.OrderTotal ?? string.Empty));
        tokens.Add(new Token("CartItems", cartItemsHtml.ToString(), true));
        tokens.Add(new Token("LinkExpiresOn", linkExpiresOnFormatted));
        tokens.Add(new Token("PhoneOrder.Id", phoneOrder.Id));

        // When no customer name could be found, the address itself is used as the recipient
        // display name.
        var queuedEmailId = await workflowMessageService.SendNotificationAsync(
            messageTemplate,
            emailAccount,
            languageId,
            tokens,
            toEmail,
            string.IsNullOrEmpty(customerName) ? toEmail : customerName);

        // SendNotificationAsync applies the template's DelayBeforeSend to the queued email.
        // Clearing DontSendBeforeDateUtc makes the payment link eligible for the next queue run
        // instead.
        if (queuedEmailId > 0 && messageTemplate.DelayBeforeSend.HasValue)
        {
            var queuedEmailService = EngineContext.Current.Resolve<IQueuedEmailService>();
            var queuedEmail = await queuedEmailService.GetQueuedEmailByIdAsync(queuedEmailId);
            if (queuedEmail?.DontSendBeforeDateUtc.HasValue == true)
            {
                queuedEmail.DontSendBeforeDateUtc = null;
                await queuedEmailService.UpdateQueuedEmailAsync(queuedEmail);
            }
        }

        // A queued id of zero or less is returned unchanged, and callers receive the recipient
        // address in every case.
        return (queuedEmailId, toEmail);
    }
}
