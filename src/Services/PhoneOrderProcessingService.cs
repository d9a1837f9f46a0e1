using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

/// <summary>
/// Wraps core services for the plugin's admin screens.
/// </summary>
public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
{
    /// <summary>
    /// Gets the pickup points the admin may offer to the phone-order customer.
    /// </summary>
    public async Task<IList<PickupPoint>> GetOfferedPickupPointsAsync(Customer customer, int storeId)
    {
        var json = await _genericAttributeService.GetAttributeAsync<string>(
            customer, PhoneAndManualOrdersDefaults.OfferedPickupPointsAttribute, storeId);

        if (string.IsNullOrEmpty(json))
            return new List<PickupPoint>();

        try
        {
            return JsonConvert.DeserializeObject<List<PickupPoint>>(json) ?? new List<PickupPoint>();
        }
        catch
        {
            return new List<PickupPoint>();
        }
    }

    /// <summary>
    /// Validates and creates the new customer: a registered one, or a guest account when asGuest is set,
    /// in which case no e-mail is required.
    /// Returns null and the errors when the e-mail is invalid or taken, or guests are not allowed.
    /// </summary>
    public async Task<(Customer Customer, IList<string> Errors)> CreateCustomerAsync(string email, string firstName,
        string lastName, string phone, string company, bool asGuest, int storeId)
    {
        var errors = new List<string>();
        email = email?.Trim();

        if (!asGuest)
        {
            if (string.IsNullOrEmpty(email) || !CommonHelper.IsValidEmail(email))
            {
                errors.Add(await GetLocaleResourceAsync("Admin.Customers.Customers.Fields.Email.Required"));
                return (null, errors);
            }

            if (await _customerService.GetCustomerByEmailAsync(email) is not null)
            {
                errors.Add(await GetLocaleResourceAsync("Admin.Customers.Customers.Fields.Email.AlreadyExists"));
                return (null, errors);
            }
        }
        else if (!_orderSettings.AnonymousCheckoutAllowed)
        {
            errors.Add(await GetLocaleResourceAsync("Plugins.MelveVo.PhoneAndManualOrders.Order.NewCustomerGuestNotAllowed"));
            return (null, errors);
        }

        // Every new customer starts as a guest account registered in the order's store.
        var customer = await _customerService.InsertGuestCustomerAsync();
        customer.RegisteredInStoreId = storeId;
        await _customerService.UpdateCustomerAsync(customer);

        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.FirstNameAttribute, firstName?.Trim());
        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.LastNameAttribute, lastName?.Trim());
        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.PhoneAttribute, phone?.Trim());
        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.CompanyAttribute, company?.Trim());

        // Store the language of the order's store on the new customer.
        var customerLanguageId = await GetLanguageIdAsync(storeId);
        await _genericAttributeService.SaveCustomerLanguageIdAsync(customer, customerLanguageId, storeId);

        if (asGuest)
            return (customer, errors);

        var request = new CustomerRegistrationRequest(customer, email, _customerSettings.UsernamesEnabled ? email : null,
            GenerateRandomPassword(), _customerSettings.DefaultPasswordFormat, storeId, isApproved: true);

        var registrationResult = await _customerRegistrationService.RegisterCustomerAsync(request);

        if (!registrationResult.Success)
        {
            errors.AddRange(registrationResult.Errors);

            // Roll back the incomplete account.
            await _customerService.DeleteCustomerAsync(customer);

            return (null, errors);
        }

        if (_settings.SendWelcomeMessageToNewCustomer)
        {
            await _workflowMessageService.SendCustomerWelcomeMessageAsync(
                customer, customerLanguageId ?? (await _workContext.GetWorkingLanguageAsync()).Id);
        }

        return (customer, errors);
    }

    /// <summary>
    /// Runs the action under an exclusive lock for this customer in this store, so a second concurrent
    /// press (e.g. a double-clicked Place Order, or two admins working the same customer) cannot run it twice.
    /// </summary>
    public Task<bool> RunExclusiveAsync(int customerId, int storeId, Func<Task> action)
    {
        ArgumentNullException.ThrowIfNull(action);

        ExceptionDispatchInfo actionException = null;
        var lockKey = string.Format(PhoneAndManualOrdersDefaults.OrderLockKey, storeId, customerId);
        var ran = _locker.PerformActionWithLock(lockKey, _orderLockTimeout, () =>
        {
            _runningOrderLockExpirations[lockKey] = DateTime.UtcNow.Add(_orderLockTimeout);
            try
            {
                // Capture the exception so it is rethrown to the caller with its original type.
                action().GetAwaiter().GetResult();
            }
            catch (Exception ex) 
            { 
                actionException = ExceptionDispatchInfo.Capture(ex); 
            }
            finally
            {
                _runningOrderLockExpirations.TryRemove(lockKey, out _);
            }
        });

        actionException?.Throw();

        return Task.FromResult(ran);
    }

    /// <summary>
    /// Whether another press of the action for this customer is already running in this store.
    /// </summary>
    public Task<bool> IsExclusiveRunningAsync(int customerId, int storeId)
    {
        var lockKey = string.Format(PhoneAndManualOrdersDefaults.OrderLockKey, storeId, customerId);
        return Task.FromResult(_runningOrderLockExpirations.TryGetValue(lockKey, out var expiresAt) && expiresAt > DateTime.UtcNow);
    }

    /// <summary>
    /// Gets the customer's open phone order in the store, or creates a new draft one.
    /// </summary>
    public async Task<PhoneOrder> GetOrCreatePhoneOrderAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var phoneOrder = await _phoneOrderService.GetOpenPhoneOrderAsync(customer.Id, storeId);
        if (phoneOrder is not null)
        {
            // Touch the order when it was last updated more than ten minutes ago.
            if (phoneOrder.UpdatedOnUtc < DateTime.UtcNow.AddMinutes(-10))
                await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);

            return phoneOrder;
        }

        phoneOrder = new PhoneOrder
        {
            PhoneOrderGuid = Guid.NewGuid(),
            CustomerId = customer.Id,
            StoreId = storeId,
            CreatedByCustomerId = (await _workContext.GetCurrentCustomerAsync()).Id,
            Status = PhoneOrderStatus.Draft,
            PaymentMode = PhoneOrderPaymentMode.PlaceOrder
        };

        await _phoneOrderService.InsertPhoneOrderAsync(phoneOrder);

        return phoneOrder;
    }

    /// <summary>
    /// Marks the customer's order in the store as changed.
    /// </summary>
    public async Task MarkOrderChangedAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        await ResetPhoneOrderAsync(customer, storeId);
    }

    /// <summary>
    /// Stores the resolved order language on the customer when the stored one differs.
    /// </summary>
    public async Task EnsureCustomerLanguageAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var current = await GetOrderLanguageIdAsync(customer, storeId);
        if (current is null || current == await GetCustomerLanguageIdAsync(customer, storeId))
            return;

        await SaveCustomerLanguageIdAsync(customer, current, storeId);
    }

    /// <summary>
    /// Gets the storefront store owning the current request URL, falling back to the first store.
    /// </summary>
    public async Task<Store> GetStoreOfCurrentAddressAsync()
    {
        var hostHeader = _httpContextAccessor.HttpContext?.Request.Headers["Host"];
        string host = hostHeader.HasValue ? (string)hostHeader.Value : null;
        var stores = await _storeService.GetAllStoresAsync();

        return stores.FirstOrDefault(store => _storeService.ContainsHostValue(store, host))
            ?? stores.FirstOrDefault();
    }

    /// <summary>
    /// Selectable order languages: the route store's visible languages.
    /// </summary>
    public async Task<IList<Language>> GetAvailableLanguagesAsync(int storeId)
    {
        return await _languageService.GetAllLanguagesAsync(false, storeId);
    }

    /// <summary>
    /// The language stored on the customer. Falls back to the store's language when unset
    /// or unavailable for this route.
    /// </summary>
    public async Task<int?> GetOrderLanguageIdAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var storedLanguageId = await GetCustomerLanguageIdAsync(customer, storeId);
        if (storedLanguageId is not null && 
            (await GetAvailableLanguagesAsync(storeId)).Any(language => language.Id == storedLanguageId.Value))
        {
            return storedLanguageId;
        }

        return await GetLanguageIdAsync(storeId);
    }

    /// <summary>
    /// Stores the customer's order language. Rejects languages unavailable for this route.
    /// </summary>
    public async Task<IList<string>> SetCustomerLanguageAsync(Customer customer, int storeId, int languageId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var errors = new List<string>();

        if ((await GetAvailableLanguagesAsync(storeId)).All(language => language.Id != languageId))
        {
            errors.Add(await GetLocaleResourceAsync("Admin.Configuration.Languages.NotAvailable"));
            return errors;
        }

        if (await GetCustomerLanguageIdAsync(customer, storeId) != languageId)
            await SaveCustomerLanguageIdAsync(customer, languageId, storeId);

        return errors;
    }

    /// <summary>
    /// Currencies this route can offer as an order currency: the store's published currencies.
    /// </summary>
    public async Task<IList<Currency>> GetAvailableCurrenciesAsync(int storeId)
    {
        return await _currencyService.GetAllCurrenciesAsync(false, storeId);
    }

    /// <summary>
    /// The order currency for one customer: their stored choice, when it is another published
    /// currency, otherwise the store's primary currency.
    /// </summary>
    public async Task<Currency> GetOrderCurrencyAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var primaryStoreCurrency = await GetPrimaryStoreCurrencyAsync();

        var storedCurrencyId = await GetCustomerCurrencyIdAsync(customer, storeId);
        if (storedCurrencyId is not null && storedCurrencyId != primaryStoreCurrency?.Id)
        {
            var currency = await _currencyService.GetCurrencyByIdAsync(storedCurrencyId.Value);
            if (currency is not null && currency.Published)
                return currency;
        }

        return primaryStoreCurrency;
    }

    /// <summary>
    /// Chooses an order currency for one customer and marks their order as changed. Rejected
    /// when the currency is not offered for this route.
    /// </summary>
    public async Task<IList<string>> SetCustomerCurrencyAsync(Customer customer, int storeId, int currencyId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var errors = new List<string>();

        if (currencyId != _currencySettings.PrimaryStoreCurrencyId && 
            (await GetAvailableCurrenciesAsync(storeId)).All(currency => currency.Id != currencyId))
        {
            errors.Add(await GetLocaleResourceAsync("Admin.Configuration.Currencies.NotAvailable"));
            return errors;
        }

        var current = await GetCustomerCurrencyIdAsync(customer, storeId);
        if (current == currencyId)
            return errors;

        await SaveCustomerCurrencyIdAsync(customer, currencyId, storeId);
        await ResetPhoneOrderAsync(customer, storeId);

        return errors;
    }

    /// <summary>
    /// Stores the resolved order currency on the customer when it is offered for this route
    /// and differs from the stored choice.
    /// </summary>
    public async Task EnsureCustomerCurrencyAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // Nothing to choose from when the route has fewer than two currencies.
        var currencies = await GetAvailableCurrenciesAsync(storeId);
        if (currencies.Count < 2)
            return;

        var orderCurrency = await GetOrderCurrencyAsync(customer, storeId);
        if (orderCurrency is null
            || currencies.All(currency => currency.Id != orderCurrency.Id)
            || orderCurrency.Id == await GetCustomerCurrencyIdAsync(customer, storeId))
            return;

        await SaveCustomerCurrencyIdAsync(customer, orderCurrency.Id, storeId);
    }

    /// <summary>
    /// Sets the working currency to the customer's order currency, but only when that customer is
    /// the current customer, the route offers more than one currency, the order currency is among
    /// them and it is not the working currency already.
    /// </summary>
    public async Task UseOrderCurrencyInWorkContextAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        // Only act when this customer is the current customer.
        if ((await _workContext.GetCurrentCustomerAsync())?.Id != customer.Id)
            return;

        var currencies = await GetAvailableCurrenciesAsync(storeId);
        if (currencies.Count < 2)
            return;

        var orderCurrency = await GetOrderCurrencyAsync(customer, storeId);
        if (orderCurrency is null)
            return;

        if (currencies.All(currency => currency.Id != orderCurrency.Id)
            || ((await _workContext.GetWorkingCurrencyAsync())?.Id == orderCurrency.Id))
        {
            return;
        }

        await _workContext.SetWorkingCurrencyAsync(orderCurrency);
    }

    /// <summary>
    /// Converts an amount in the customer's order currency into the store's primary
    /// currency. Returns null when the amount is empty, and the amount unchanged when the order
    /// currency is the primary currency.
    /// </summary>
    public async Task<decimal?> ConvertToPrimaryAsync(Customer customer, int storeId, decimal? amount)
    {
        ArgumentNullException.ThrowIfNull(customer);

        if (amount is null)
            return null;

        var currency = await GetOrderCurrencyAsync(customer, storeId);
        if (currency is null || currency.Id == _currencySettings.PrimaryStoreCurrencyId)
            return amount;

        var converted = await _currencyService.ConvertToPrimaryStoreCurrencyAsync(amount.Value, currency);

        return Math.Round(converted, 4);
    }

    /// <summary>
    /// Converts a customer-entered price in the customer's order currency into the store's primary
    /// currency. An amount equal to the product's minimum or maximum customer-entered price, as
    /// displayed in the order currency, returns that stored bound unchanged.
    /// </summary>
    public async Task<decimal> ConvertCustomerEnteredPriceAsync(Customer customer, int storeId, Product product, decimal amount)
    {
        ArgumentNullException.ThrowIfNull(customer);
        ArgumentNullException.ThrowIfNull(product);

        var currency = await GetOrderCurrencyAsync(customer, storeId);
        if (currency is null || currency.Id == _currencySettings.PrimaryStoreCurrencyId)
            return amount;

        foreach (var limit in new[] { product.MinimumCustomerEnteredPrice, product.MaximumCustomerEnteredPrice })
        {
            var displayed = await _priceCalculationService.RoundPriceAsync(
                await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(limit, currency), currency);

            if (amount == displayed)
                return limit;
        }

        return Math.Round(await _currencyService.ConvertToPrimaryStoreCurrencyAsync(amount, currency), 4);
    }

    /// <summary>
    /// The draft shopping cart.
    /// </summary>
    public async Task<IList<ShoppingCartItem>> GetCartAsync(Customer customer, int storeId)
    {
        return await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId);
    }

    /// <summary>
    /// The smallest quantity a product will be added as, given its order minimum quantity and
    /// the allowed-quantities list. Pure read of the product. 1 when neither applies — the common case.
    /// </summary>
    public int GetMinimumQuantity(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        return EffectiveMinimumQuantity(product, minimumRequired: 1);
    }

    /// <summary>
    /// How many units of a product to add in the next step, and how many the cart will hold
    /// once it's added. The first value is the second minus what is already in the cart.
    /// Runs as the phone-order customer.
    /// </summary>
    public async Task<(int QuantityToAdd, int RequiredQuantity)> GetQuantityToAddAsync(Customer customer, int storeId,
        Product product, string attributesXml, decimal customerEnteredPrice, DateTime? rentalStartDate, DateTime? rentalEndDate)
    {
        ArgumentNullException.ThrowIfNull(customer);
        ArgumentNullException.ThrowIfNull(product);

        return await _customerContextSwitcher.RunAsAsync(customer, async () =>
        {
            var cart = await GetCartAsync(customer, storeId);
            var existing = (await _shoppingCartService.FindShoppingCartItemInTheCartAsync(cart, ShoppingCartType.ShoppingCart,
                product, attributesXml, customerEnteredPrice, rentalStartDate, rentalEndDate))?.Quantity ?? 0;

            var stepped = EffectiveMinimumQuantity(product, existing + 1);
            return (toAdd: stepped - existing, resultingQuantity: stepped);
        });
    }

    private int EffectiveMinimumQuantity(Product product, int minimumRequired)
    {
        var quantity = minimumRequired;

        quantity = Math.Max(quantity, Math.Max(product.OrderMinimumQuantity, 1));

        var allowed = _productService.ParseAllowedQuantities(product)
            .Where(q => q >= quantity)
            .ToList();

        return allowed.Any() ? allowed.Min() : quantity;
    }
}
