/*
 * Provides the system name, subject line and HTML body of the email that sends a customer a
 * payment link for their order.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public static class MessageTemplatePaymentLink
    {
        public static string SystemName => PhoneAndManualOrdersDefaults.PaymentLinkMessageTemplate;

        public static string Subject => "Payment link requested for your order";

        /// <summary>
        /// {PaymentUrl} appears twice, as both the link target and the visible link text, so both
        /// spots show the same URL.
        /// </summary>
        public static string Body =>
@"<p>Dear {Customer.FullName},</p>

<p>As per your request, please click the link below to proceed with payment regarding your order.</p>

<p><a href=""{PaymentUrl}"">{PaymentUrl}</a></p>

<p>If you have any questions, please feel free to contact our customer service.</p>
<p>Thank you for your business!</p>
";
    }
}
