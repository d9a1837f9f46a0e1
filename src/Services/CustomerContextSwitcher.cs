using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Http;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public class CustomerContextSwitcher : ICustomerContextSwitcher
    {
        private const string SwitchedGuidsItemKey = "MelveVo.PhoneOrder.SwitchedCustomerGuids";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWorkContext _workContext;

        public CustomerContextSwitcher(IHttpContextAccessor httpContextAccessor, IWorkContext workContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _workContext = workContext;
        }

        /// <summary>
        /// Registers the customer's GUID as a "switched" identity for the duration of the current
        /// HTTP request. Customer cookies carrying one of the switched GUIDs are stripped from the
        /// outgoing Set-Cookie headers, so the actual browser's customer cookie is not
        /// overwritten by the re-issues that happen inside SetCurrentCustomerAsync.
        /// </summary>
        private void RegisterGuidStrip(Customer customer)
        {
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext == null)
                return;

            var existing = httpContext.Items[SwitchedGuidsItemKey] as HashSet<string>;
            if (existing is null)
            {
                existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                httpContext.Items[SwitchedGuidsItemKey] = existing;

                // Hook once per request — runs before the headers are sent.
                if (!httpContext.Response.HasStarted)
                    httpContext.Response.OnStarting(() =>
                    {
                        StripSwitchedCookies(httpContext.Response, existing);
                        return Task.CompletedTask;
                    });
            }

            existing.Add(customer.CustomerGuid.ToString());
        }

        private static void StripSwitchedCookies(HttpResponse response, HashSet<string> switchedGuids)
        {
            var cookiePrefix = NopCookieDefaults.Prefix + NopCookieDefaults.CustomerCookie + "=";

            var setCookies = response.Headers.SetCookie.ToArray();
            if (!setCookies.Any(value => value != null && value.StartsWith(cookiePrefix, StringComparison.OrdinalIgnoreCase)))
                return;

            // The last non-empty customer cookie that carries none of the switched GUIDs is
            // preserved; every other customer cookie is stripped.
            var keepIndex = Array.FindLastIndex(
                setCookies,
                value => value != null &&
                         value.StartsWith(cookiePrefix, StringComparison.OrdinalIgnoreCase) &&
                         !switchedGuids.Any(guid => value.Contains(guid, StringComparison.OrdinalIgnoreCase)) &&
                         value.Length > cookiePrefix.Length &&
                         value[cookiePrefix.Length] != ';');

            // Unrelated Set-Cookie values are left untouched.
            var filtered = setCookies
                .Where((value, index) =>
                    value == null ||
                    !value.StartsWith(cookiePrefix, StringComparison.OrdinalIgnoreCase) ||
                    index == keepIndex)
                .ToArray();

            response.Headers.SetCookie = new StringValues(filtered);
        }

        public async Task<T> RunAsAsync<T>(Customer customer, Func<Task<T>> action)
        {
            ArgumentNullException.ThrowIfNull(customer);
            ArgumentNullException.ThrowIfNull(action);

            var originalCustomer = await _workContext.GetCurrentCustomerAsync();

            if (originalCustomer is not null && originalCustomer.Id == customer.Id)
                return await action();

            // Register the switched identity *before* touching the work context,
            // so any cookie writes triggered by SetCurrentCustomerAsync get filtered out at the
            // response hook above.
            RegisterGuidStrip(customer);

            await _workContext.SetCurrentCustomerAsync(customer);

            // Confirm we actually resolved the target customer before running the action;
            // if not, bail out rather than writing data against the wrong customer.
            var assumedCustomer = await _workContext.GetCurrentCustomerAsync();

            if (assumedCustomer is null || assumedCustomer.Id != customer.Id)
            {
                throw new NopException(
                    $"Cannot switch work context to customer {customer.Id}. Work context " +
                    "may have been populated earlier in this request.");
            }

            try
            {
                return await action();
            }
            finally
            {
                if (originalCustomer is not null)
                    await _workContext.SetCurrentCustomerAsync(originalCustomer);
            }
        }

        public async Task RunAsAsync(Customer customer, Func<Task> action)
        {
            ArgumentNullException.ThrowIfNull(action);

            await RunAsAsync(customer, async () =>
            {
                await action();

                return true;
            });
        }
    }
}
