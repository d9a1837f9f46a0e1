/*
 * Wrappers that the editing and finishing actions pass their work to. Both run the access check
 * and customer validation. They then call SaveCheckoutAttributesAsync and the work inside
 * RunExclusiveAsync, keyed by customer and store. EditAsync answers with refreshed open-order
 * content, while Finish returns whatever the finishing step produced. Exceptions are logged and
 * returned as a one-item error list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Controllers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

public partial class PhoneOrderController : BaseAdminController
{
    #region Methods

    /// <summary>
    /// change returns (errors, messages); withAddresses and withCheckoutAttributes are only passed
    /// on to GetUpdatedContentOpenPhoneOrder.
    /// </summary>
    protected virtual async Task<IActionResult> EditAsync(int customerId,
        Func<Customer, int, Task<(IList<string>, IList<string>)>> change,
        bool withAddresses, bool withCheckoutAttributes = false)
    {
        var accessError = await CheckAccessAsync();
        if (!string.IsNullOrEmpty(accessError))
            return ErrorJson(new[] { accessError });

        var (customer, error) = await ValidateCustomerAsync(customerId);
        // A null error from ValidateCustomerAsync, as for an id of zero or less, falls back to a
        // generic resource text.
        if (customer is null)
            return ErrorJson(new[] { error ?? await GetResourceStringAsync("Не удалось получить данные клиента") });

        var store = await _storeContext.GetCurrentStoreAsync();

        try
        {
            IList<string> errors = null;
            IList<string> messages = null;
            if (!await _phoneOrderProcessingService.RunExclusiveAsync(customer.Id, store.Id, async () =>
                {
                    // Checkout attributes are saved first and the change runs after them, both
                    // inside the same exclusive section.
                    await SaveCheckoutAttributesAsync(customer, store.Id);
                    (errors, messages) = await change(customer, store.Id);
                }))
            {
                // When RunExclusiveAsync returns false, errors holds only the busy text and
                // messages stays null.
                errors = new List<string>
                {
                    await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.BusyManager")
                };
            }

            // Content is refreshed in both cases, with errors and messages passed along.
            return await GetUpdatedContentOpenPhoneOrder(customer, null, withAddresses, withCheckoutAttributes, errors, messages);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Ошибка изменения клиента: {ex.Message}", ex);
            return ErrorJson(new[] { ex.Message });
        }
    }

    /// <summary>
    /// operation only labels the log entry on failure.
    /// </summary>
    protected virtual async Task<IActionResult> Finish(int customerId, string operation,
        Func<Customer, int, Task<IActionResult>> finish)
    {
        var accessError = await CheckAccessAsync();
        if (!string.IsNullOrEmpty(accessError))
            return ErrorJson(new[] { accessError });

        var (customer, error) = await ValidateCustomerAsync(customerId);
        if (customer is null)
            return ErrorJson(new[] { error ?? await GetResourceStringAsync("Не удалось получить данные клиента") });

        var store = await _storeContext.GetCurrentStoreAsync();

        try
        {
            IActionResult result = null;
            // The busy text is returned both when RunExclusiveAsync returns false and when finish
            // left result null.
            if (await _phoneOrderProcessingService.RunExclusiveAsync(customer.Id, store.Id, async () =>
                {
                    await SaveCheckoutAttributesAsync(customer, store.Id);
                    result = await finish(customer, store.Id);
                }) && result != null)
                return result;

            var busyMessage = await GetResourceStringAsync("MelveVo.PhoneAndManualOrders.BusyManager");
            return ErrorJson(new[] { busyMessage });
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Ошибка при выполнении {operation}: {ex.Message}", ex);
            return ErrorJson(new[] { ex.Message });
        }
    }

    /// <summary>
    /// Returns only the customer from ValidateCustomerAsync and drops the error text. The lookups
    /// that use it run without CheckAccessAsync or the exclusive section.
    /// </summary>
    protected virtual async Task<Customer> GetCustomerByIdAsync(int customerId)
    {
        return (await ValidateCustomerAsync(customerId)).Customer;
    }

    #endregion
}
