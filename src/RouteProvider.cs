/*
 * Registers the two public routes of the payment-link flow, pay and completed. Both are handled by
 * the PhoneOrderPayment controller and both take a token segment after the language pattern.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var lang = GetLanguageRoutePattern();

            // The slash keeps the language pattern separate from the phoneorder segment in both
            // patterns.
            lang += "/";         
            endpointRouteBuilder.MapControllerRoute(
                name: PhoneAndManualOrdersDefaults.PaymentRouteName,
                pattern: $"{lang}phoneorder/pay/{{token}}",
                defaults: new { controller = "PhoneOrderPayment", action = "Pay" });

            endpointRouteBuilder.MapControllerRoute(
                name: PhoneAndManualOrdersDefaults.CompletedRouteName,
                pattern: $"{lang}phoneorder/completed/{{token}}",
                defaults: new { controller = "PhoneOrderPayment", action = "Completed" });

                }

        /// <summary>
        /// Fixed priority that the routing infrastructure uses to order this provider among route
        /// providers.
        /// </summary>
        public int Priority => 100;
    
    }
}
