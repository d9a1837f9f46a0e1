/*
 * Builds the JSON refresh payload for an open phone order and checks an optional back-dated order
 * date. The refresh method renders each order panel (cart, shipping, payment, discounts, totals)
 * from one panels model into HTML. It can also add the addresses and checkout-attribute dialogs,
 * and bundles everything with the caller's errors and messages. The date helper turns a local-time
 * string into a UTC timestamp. It returns an error message instead when the input fails a check,
 * and returns neither when no date change applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers
{
    public partial class PhoneOrderController : BaseAdminController
    {
        #region Open phone orders

        /// <summary>
        /// Marked NonAction so MVC never routes to it; other actions call it to answer with
        /// refreshed panels. Null error or message lists are sent as empty lists, and success is
        /// true when errors is null or empty.
        /// </summary>
        [NonAction]
        public virtual async Task<IActionResult> GetUpdatedContentOpenPhoneOrder(Customer customer, IList<string> shippingMessages, bool withAddresses, bool withCheckoutAttributes,
            IList<string> errors, IList<string> messages)
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var orderPanelsModel = await _phoneOrderModelFactory.PrepareOrderPanelsModelAsync(customer, store.Id, shippingMessages);

            //Prepare edit addresses dialog
            string addresses = null;
            // The dialogs are rendered only on request; otherwise their keys are sent as null.
            if (withAddresses)
            {
                var viewAddresses = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѲҶѢѣѢҞҦҤҲҦҦѦҤҜѠҶѢҜѯҲҮҨ"), await _phoneOrderModelFactory.PrepareAddressesModelAsync(customer, store.Id));
                addresses = viewAddresses;
            }
            string checkoutAttributes = null;
            if (withCheckoutAttributes)
            {
                var viewCheckoutAttributes = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѲҶѢѣѢҞѤґѡҨҨҲѩҪҮҲ"), await _phoneOrderModelFactory.PrepareCheckoutAttributeModelsAsync(customer, store.Id));
                checkoutAttributes = viewCheckoutAttributes;
            }

            // Null when no open phone order exists, in which case awaitingPayment is false.
            var phoneOrder = await _phoneOrderService.GetOpenPhoneOrderAsync(customer.Id, store.Id);

            //prepare hidden checkout attributes
            var hiddenAttributes = await _phoneOrderProcessingService.GetHiddenCheckoutAttributeIdsAsync(customer, store.Id);

            return Json(new
            {
                success = errors is null || !errors.Any(),
                errors = errors ?? new List<string>(),
                messages = messages ?? new List<string>(),
                awaitingPayment = phoneOrder?.Status == PhoneOrderStatus.AwaitingPayment,
                hiddenCheckoutAttributeIds = hiddenAttributes,
                html = new
                {
                    cart = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѰҤҪѼҰєҫҤѢҬҪҧҨґҪҦҫҲ"), orderPanelsModel.Cart),
                    shipping = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѰҤҪѼҰєҫґҦҪҨҲҪҩҨґҪҦҫҲ"), orderPanelsModel.Shipping),
                    payment = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѰҤҪѼҰєҫґӂҦҪҭҨґҪґҫҲ"), orderPanelsModel.Payment),
                    discounts = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѰҤҪѼҰєҫґ҄ҷѡҪґҪґҫҲ"), orderPanelsModel.Discounts),
                    totals = await RenderPartialViewToStringAsync(GetLocalizedViewPath("ѰҤҪѼҰєҫґӊҦҨґҪґҫҲ"), orderPanelsModel.Totals),
                    addresses,
                    checkoutAttributes,
                },
            });
        }

        #endregion

        #region Utilities

        private async Task<(DateTime? dateTime, string errorMessage)> GetOrderDateAsync(string orderDate)
        {
            // A (null, null) result means keep the default order date: the setting is off or no
            // date was entered.
            if (!_pluginSettings.AllowChangeOrderDate || string.IsNullOrWhiteSpace(orderDate))
                return (null, null);

            // Only the two exact formats are accepted, with invariant culture; anything else gets
            // the same error as an invalid time.
            if (!DateTime.TryParseExact(orderDate.Trim(), new[] { "҈Ҟ", "҉ҟ" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                return (null, await GetResourceStringAsync("Ѱҽҿ"));

            var currentTimeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
            // Rejects local times that do not exist in the admin's time zone, such as those
            // skipped by a daylight-saving jump, before converting to UTC.
            if (currentTimeZone.IsInvalidTime(dateTime))
                return (null, await GetResourceStringAsync("Ѱҽҿ"));

            var dateTimeUtc = DateTime.SpecifyKind(_dateTimeHelper.ConvertToUtcTime(dateTime, currentTimeZone), DateTimeKind.Utc);
            var utcNow = DateTime.UtcNow;
            // Allows five minutes of clock skew into the future; anything later gets its own
            // message.
            if (dateTimeUtc > utcNow.AddMinutes(5))
                return (null, await GetResourceStringAsync("Ѱҿҽ"));

            if (dateTimeUtc.Year < 2000)
                return (null, await GetResourceStringAsync("Ѱҽҿ"));

            // A time within the last minute counts as now and is dropped. A value three minutes
            // ahead passes the skew check above but still lands here and returns (null, null),
            // while one thirty minutes back is returned as UTC.
            if (dateTimeUtc > utcNow.AddMinutes(-1))
                return (null, null);

            return (dateTimeUtc, null);
        }

        #endregion
    }
}
