/*
 * Handles payment method selection and checks, the payment URL, and discount coupons for phone
 * orders. Most checks load the stored payment method by system name through the payment plugin
 * manager and require it to be active. Optional payment method features are read through HasFlag
 * or, for the view component and payment URL, by calling a named public parameterless method found
 * by reflection. Cart reads, coupon validation and payment URL creation run as the customer
 * through the context switcher. Each change that affects the amount to pay calls
 * ResetPhoneOrderAsync.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
{
    #region Methods

    /// <summary>
    /// Returns the payment method system name stored on the customer for this store, or null when
    /// none is stored.
    /// </summary>
    public async Task<string?> GetSelectedPaymentMethodAsync(Customer customer, int storeId)
    {
        return await _genericAttributeService.GetAttributeAsync<string?>(
            customer,
            NopCustomerDefaults.SelectedPaymentMethodAttribute,
            storeId);
    }

    /// <summary>
    /// Saves the method only when it is non-empty and active for this customer and store, and only
    /// then resets the phone order. A rejected name returns one warning and leaves the earlier
    /// selection unchanged.
    /// </summary>
    public async Task<IList<string>> SelectPaymentMethodAsync(Customer customer, int storeId, string? paymentMethodSystemName)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var warnings = new List<string>();

        if (string.IsNullOrEmpty(paymentMethodSystemName) ||
            !await _paymentPluginManager.IsPluginActiveAsync(paymentMethodSystemName, customer, storeId))
        {
            warnings.Add(await GetLocaleResourceAsync("Selected payment method is not available."));
            return warnings;
        }

        await _genericAttributeService.SaveAttributeAsync(
            customer,
            NopCustomerDefaults.SelectedPaymentMethodAttribute,
            paymentMethodSystemName,
            storeId);

        await ResetPhoneOrderAsync(customer, storeId);

        return warnings;
    }

    /// <summary>
    /// Adds each configured phone-order-only method to the active payment methods list held in the
    /// payment settings object. Names that were already active are skipped and are not counted as
    /// phone-order-only.
    /// </summary>
    public void UsePhoneOrderOnlyPaymentMethods()
    {
        if (!_settings.Enabled ||
            _settings.PhoneOrderOnlyPaymentMethods == null ||
            !_settings.PhoneOrderOnlyPaymentMethods.Any())
            return;

        // A null active list is replaced with an empty one so the loop can add to it.
        _paymentSettings.ActivePaymentMethodSystemNames ??= new List<string>();

        foreach (var systemName in _settings.PhoneOrderOnlyPaymentMethods.Where(name => !string.IsNullOrEmpty(name)))
        {
            // The active list is compared without regard to case, so "Payments.X" and "payments.x"
            // count as the same method. A second call adds nothing new because the names added by
            // the first call are already active.
            if (_paymentSettings.ActivePaymentMethodSystemNames.Contains(systemName, StringComparer.InvariantCultureIgnoreCase))
                continue;

            _paymentSettings.ActivePaymentMethodSystemNames.Add(systemName);
            _phoneOrderOnlyPaymentMethodSystemNames.Add(systemName);
        }
    }

    /// <summary>
    /// Returns true only for names that UsePhoneOrderOnlyPaymentMethods actually added during this
    /// service's lifetime.
    /// </summary>
    public bool IsPhoneOrderOnlyPaymentMethod(string? paymentMethodSystemName)
    {
        return !string.IsNullOrEmpty(paymentMethodSystemName) &&
               _phoneOrderOnlyPaymentMethodSystemNames.Contains(paymentMethodSystemName);
    }

    public bool SupportsAdminPhoneOrderPayment(IPaymentMethod paymentMethod)
    {
        return HasFlag(paymentMethod, PhoneAndManualOrdersDefaults.SupportsAdminPhoneOrderPaymentProperty);
    }

    public bool SupportsPhoneOrderPaymentPage(IPaymentMethod paymentMethod)
    {
        return HasFlag(paymentMethod, PhoneAndManualOrdersDefaults.SupportsPhoneOrderPaymentPageProperty);
    }

    /// <summary>
    /// Returns true when the method cannot be completed offline by the operator. That covers a
    /// missing method, a redirection method, a method flagged to place the order after payment, and
    /// a payment form that fails validation when it is empty.
    /// </summary>
    public async Task<bool> RequiresOnlinePaymentAsync(IPaymentMethod? paymentMethod)
    {
        if (paymentMethod == null)
            return true;

        if (paymentMethod.PaymentMethodType == PaymentMethodType.Redirection ||
            PlacesOrderAfterPayment(paymentMethod))
            return true;

        // Methods that skip payment info need no form data, so they can be completed offline.
        if (paymentMethod.SkipPaymentInfo)
            return false;

        try
        {
            // Validates _emptyForm: any error means the method needs data the operator does not
            // supply. A null or empty error list means offline completion is possible, and an
            // exception counts as needing online payment.
            var validationErrors = await paymentMethod.ValidatePaymentFormAsync(_emptyForm);
            return validationErrors != null && validationErrors.Any();
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Builds the payment request used to place the order without online payment. A null request
    /// with no errors means the cart is empty or needs no payment. A null request with errors means
    /// the selected method cannot be used offline.
    /// </summary>
    public async Task<(ProcessPaymentRequest PaymentRequest, IList<string> Errors)> PrepareOfflinePaymentRequestAsync(
        Customer customer,
        int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // Read the cart and the selected payment within the cart owner's context — the
        // shopping-cart query filters by the current customer.
        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var errors = new List<string>();
            var cart = await GetCartAsync(customer, storeId);

            if (!cart.Any() || !await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart))
                return (null!, errors);

            var paymentMethodSystemName = await GetSelectedPaymentMethodAsync(customer, storeId);
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentMethodSystemName, customer, storeId);

            if (paymentMethod == null || !_paymentPluginManager.IsPluginActive(paymentMethod))
            {
                errors.Add(await GetLocaleResourceAsync("Selected payment method is not available."));
                return (null!, errors);
            }

            // Methods that need online payment are rejected. Redirection and place-after-payment
            // methods get the shorter message. Other methods get a message that also names the
            // method, through the {0} placeholder, as a way to prepare an online payment.
            if (await RequiresOnlinePaymentAsync(paymentMethod))
            {
                var paymentMethodName = await _localizationService.GetLocalizedFriendlyNameAsync(
                    paymentMethod,
                    (await _workContext.GetWorkingLanguageAsync()).Id);

                errors.Add(string.Format(
                    await GetLocaleResourceAsync(paymentMethod.PaymentMethodType == PaymentMethodType.Redirection || PlacesOrderAfterPayment(paymentMethod)
                        ? "Selected order total must be zero. Please choose another payment method."
                        : "Selected order total must be zero. Please choose another payment method or use {0} to prepare an online payment."),
                    paymentMethodName));

                return (null!, errors);
            }

            ProcessPaymentRequest request = null!;

            // Payment info is asked for only when the method does not skip it. A failure from
            // GetPaymentInfoAsync is swallowed, and an empty request is used instead.
            if (!paymentMethod.SkipPaymentInfo)
            {
                try
                {
                    request = await paymentMethod.GetPaymentInfoAsync(_emptyForm);
                }
                catch
                {
                    request = null!;
                }
            }

            request ??= new ProcessPaymentRequest();

            return (request, errors);
        });
    }

    /// <summary>
    /// Checks that an administrator can take payment for the phone order with the selected method.
    /// An empty result means it can. A cart that no longer needs payment, an inactive method, or a
    /// method without the admin payment flag each add a message.
    /// </summary>
    public async Task<IList<string>> ValidatePayByAdminAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // Read the cart within the cart owner's context — the shopping-cart query
        // filters by the current customer.
        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var errors = new List<string>();
            var cart = await GetCartAsync(customer, storeId);

            if (!cart.Any() || !await _orderProcessingService.IsPaymentWorkflowRequiredAsync(cart))
            {
                errors.Add(await GetLocaleResourceAsync("This phone order no longer requires payment processing."));
                return errors;
            }

            var paymentMethodSystemName = await GetSelectedPaymentMethodAsync(customer, storeId);
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentMethodSystemName, customer, storeId);

            if (paymentMethod == null || !_paymentPluginManager.IsPluginActive(paymentMethod))
            {
                errors.Add(await GetLocaleResourceAsync("Selected payment method is not available."));
                return errors;
            }

            if (!SupportsAdminPhoneOrderPayment(paymentMethod))
            {
                var paymentMethodName = await _localizationService.GetLocalizedFriendlyNameAsync(
                    paymentMethod,
                    (await _workContext.GetWorkingLanguageAsync()).Id);

                errors.Add(string.Format(
                    await GetLocaleResourceAsync("{0} does not support administrator phone order payment processing"),
                    paymentMethodName));
            }

            return errors;
        });
    }

    /// <summary>
    /// Returns false for an empty name, an unknown or inactive plugin, or a plugin without the
    /// admin payment flag.
    /// </summary>
    public async Task<bool> SupportsAdminPhoneOrderPaymentAsync(
        string? paymentMethodSystemName,
        Customer customer,
        int storeId)
    {
        if (string.IsNullOrEmpty(paymentMethodSystemName))
            return false;

        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(
            paymentMethodSystemName,
            customer,
            storeId);

        return paymentMethod != null &&
               _paymentPluginManager.IsPluginActive(paymentMethod) &&
               SupportsAdminPhoneOrderPayment(paymentMethod);
    }

    /// <summary>
    /// Calls the method's public parameterless instance method named by
    /// AdminPhoneOrderViewComponentMethod. A returned Type becomes the view component's full name
    /// through ViewComponentConventions, and a non-empty string is used as it is. Anything else, a
    /// missing method or an exception gives null.
    /// </summary>
    public string? GetAdminPhoneOrderViewComponent(IPaymentMethod? paymentMethod)
    {
        if (paymentMethod == null)
            return null;

        try
        {
            var method = paymentMethod.GetType().GetMethod(
                PhoneAndManualOrdersDefaults.AdminPhoneOrderViewComponentMethod,
                BindingFlags.Instance | BindingFlags.Public,
                Array.Empty<Type>());

            var componentValue = method?.Invoke(paymentMethod, null);

            return componentValue switch
            {
                Type componentType => ViewComponentConventions.GetComponentFullName(componentType.GetTypeInfo()),
                string componentName when !string.IsNullOrEmpty(componentName) => componentName,
                _ => null
            };
        }
        catch
        {
            return null;
        }
    }

    public bool PlacesOrderAfterPayment(IPaymentMethod? paymentMethod)
    {
        return HasFlag(paymentMethod, PhoneAndManualOrdersDefaults.PlacesOrderAfterPaymentProperty);
    }

    /// <summary>
    /// Gets a payment URL only for methods flagged to place the order after payment, and only when
    /// they expose the named public parameterless method returning exactly Task&lt;string&gt;.
    /// Otherwise it returns null.
    /// </summary>
    public async Task<string?> GetPaymentUrlAsync(
        PhoneOrder phoneOrder,
        Customer customer,
        IPaymentMethod? paymentMethod)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);
        ArgumentNullException.ThrowIfNull(customer);

        if (!PlacesOrderAfterPayment(paymentMethod))
            return null;

        var method = paymentMethod!.GetType().GetMethod(
            PhoneAndManualOrdersDefaults.PaymentUrlMethod,
            BindingFlags.Instance | BindingFlags.Public,
            Array.Empty<Type>());

        if (method == null || method.ReturnType != typeof(Task<string>))
            return null;

        // The customer's language and currency are made sure of for the order's store before
        // switching context. Inside the switch, the work context is then given the order currency.
        await EnsureCustomerLanguageAsync(customer, phoneOrder.StoreId);
        await EnsureCustomerCurrencyAsync(customer, phoneOrder.StoreId);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            await UseOrderCurrencyInWorkContextAsync(customer, phoneOrder.StoreId);

            try
            {
                return method.Invoke(paymentMethod, null) is Task<string> paymentUrlTask
                    ? await paymentUrlTask
                    : null;
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                // Reflection wraps exceptions thrown by the payment method, so the inner exception
                // is rethrown with its original stack trace for callers to handle directly.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        });
    }

    /// <summary>
    /// Applies a discount coupon after trimming it, for example " SAVE10 " becomes "SAVE10". Only
    /// discounts that require a coupon and match the code are considered. The code is stored on the
    /// customer only if at least one of them passes validation for that customer.
    /// </summary>
    public async Task<(bool Applied, IList<string> Error)> ApplyDiscountCouponAsync(
        Customer customer,
        int storeId,
        string? couponCode)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var messages = new List<string>();
        couponCode = couponCode?.Trim();

        if (string.IsNullOrEmpty(couponCode))
        {
            messages.Add(await GetLocaleResourceAsync("Coupon code is required."));
            return (false, messages);
        }

        // Find discounts that match this coupon code
        var matchingDiscounts = (await _discountService.GetAllDiscountsAsync(couponCode: couponCode, showHidden: true))
            .Where(d => d.RequiresCouponCode)
            .ToList();

        if (!matchingDiscounts.Any())
        {
            messages.Add(await GetLocaleResourceAsync("Coupon code is not valid."));
            return (false, messages);
        }

        // Validate and apply within the cart owner's context — the coupon validation
        // evaluates the discount's requirements against the current customer.
        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var userErrors = new List<string>();
            var anyValidDiscount = false;

            // Validation stops at the first valid discount. Example: if the first match fails with
            // error X and the second is valid, the coupon is applied and X is not shown, because
            // only the success message is returned.
            foreach (var discount in matchingDiscounts)
            {
                var validationResult = await _discountService.ValidateDiscountAsync(discount, customer, new[] { couponCode });
                userErrors.AddRange(validationResult.Errors);

                if (validationResult.IsValid)
                {
                    anyValidDiscount = true;
                    break;
                }
            }

            if (!anyValidDiscount)
            {
                // When no discount is valid, the collected validation errors are returned. The
                // generic "not valid" message is used only if none of them produced an error.
                if (userErrors.Any())
                    messages.AddRange(userErrors);
                else
                    messages.Add(await GetLocaleResourceAsync("Coupon code is not valid."));

                return (false, messages);
            }

            await _customerService.ApplyDiscountCouponCodeAsync(customer, couponCode);
            await ResetPhoneOrderAsync(customer, storeId);

            messages.Add(await GetLocaleResourceAsync("Coupon code was applied."));
            return (true, messages);
        });
    }

    /// <summary>
    /// An empty or null code returns without touching the customer or the phone order. Otherwise
    /// the code is removed and the phone order is reset.
    /// </summary>
    public async Task RemoveDiscountCouponAsync(Customer customer, int storeId, string? couponCode)
    {
        ArgumentNullException.ThrowIfNull(customer);

        if (string.IsNullOrEmpty(couponCode))
            return;

        await _customerService.RemoveDiscountCouponCodeAsync(customer, couponCode);
        await ResetPhoneOrderAsync(customer, storeId);
    }

    #endregion
}
