/*
 * Builds the shipping panel and the store switcher for a phone order. PrepareShippingModelAsync
 * first decides whether the cart needs shipping. It then lists the offered pickup points followed
 * by the offered shipping options, marking whichever one matches the customer's stored selection.
 * A stored selection that matches none of them is shown separately as a custom option. Every rate
 * goes through the cart's shipping-rate adjustment before it is converted and formatted in the
 * order currency. PrepareStoreLinksAsync lists stores with localized names only when there is more
 * than one.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        public virtual async Task<ShippingModel> PrepareShippingModelAsync(IList<ShoppingCartItem> cart, Customer customer,
            int storeId, IList<string> messages, Currency currency)
        {

            // An empty cart never requires shipping, and the requirement check is skipped for it.
            var model = new ShippingModel()
            {
                RequiresShipping = cart.Any() && await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart),
                AllowRateOverride = _phoneOrderSettings.AllowShippingRateOverride,
                AllowCustomOption = _phoneOrderSettings.AllowCustomShippingOption,
                AutoUpdateOrderTotalsOnEditing = _orderSettings.AutoUpdateOrderTotalsOnEditingOrder
            };

            // Messages passed in from the caller replace the model's default list. A null value
            // leaves that list as it is.
            if (messages is not null)
                model.Messages = messages;

            // When no shipping is needed, the model leaves the address flag, options and custom
            // option unset.
            if (!model.RequiresShipping)
                return model;

            //shipping address
            model.HasShippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer) is not null;

            //shipping options
            var selectedShippingOption = await _phoneOrderProcessingService.GetSelectedShippingOptionAsync(customer, storeId);

            // The stored pickup point is read per store, so a selection made in one store is not
            // matched in another.
            var selectedPickupPoint = await _genericAttributeService
                .GetAttributeAsync<PickupPoint>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, storeId);

            // This flag collects whether any listed pickup point or option equals the stored
            // selection. It decides later whether a custom option is shown.
            var selectedOptionOffered = false;

            var pickupPoints = await _phoneOrderProcessingService.GetOfferedPickupPointsAsync(customer, storeId);

            foreach (var pickupPoint in pickupPoints)
            {
                // Pickup fees are adjusted as pickup rates, with the last argument set to true.
                var (rate, _) = await _orderTotalCalculationService.AdjustShippingRateAsync(pickupPoint.PickupFee, cart, true);
                // Non-blank address parts are joined by newlines. For example, "Main St", "" and
                // "12345" become "Main St\n12345", which is HTML-encoded below.
                var address = string.Join("\n", new[] { pickupPoint.Address, pickupPoint.City, pickupPoint.ZipPostalCode }.Where(s => !string.IsNullOrWhiteSpace(s)));

                // A pickup point is current only if the stored option is a pickup and the stored
                // point has both the same id and the same provider system name.
                var isCurrent = selectedShippingOption?.IsPickupInStore == true && selectedPickupPoint is not null && selectedPickupPoint.Id == pickupPoint.Id && selectedPickupPoint.ProviderSystemName == pickupPoint.ProviderSystemName;
                selectedOptionOffered |= isCurrent;

                var shippingOptionModel = new ShippingOptionModel
                {
                    Name = string.Format(await GetResourceAsync("Plugins.MelveVo.PhoneAndManualOrders.Shipping.PickupPoint"), pickupPoint.Name),
                    SystemName = pickupPoint.ProviderSystemName,
                    Description = WebUtility.HtmlEncode(address),
                    IsPickupPoint = true,
                    PickupPointId = pickupPoint.Id,
                    RateValue = await ConvertPriceToCurrencyAsync(rate, currency),
                    Rate = await FormatPriceAsync(rate, currency),
                };

                shippingOptionModel.Selected = isCurrent;

                model.Options.Add(shippingOptionModel);
            }

            var shippingOptions = await _phoneOrderProcessingService.GetOfferedShippingOptionsAsync(customer, storeId);
            foreach (var shippingOption in shippingOptions)
            {
                // A regular option is current when the stored option is not a pickup and its name
                // and rate-method system name match case-insensitively. Null system names are
                // compared as empty strings.
                var isCurrent = selectedShippingOption is not null && !selectedShippingOption.IsPickupInStore
                    && string.Equals(selectedShippingOption.Name, shippingOption.Name, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(selectedShippingOption.ShippingRateComputationMethodSystemName ?? string.Empty,
                        shippingOption.ShippingRateComputationMethodSystemName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);

                selectedOptionOffered |= isCurrent;

                // For example, if the option is offered at 10 but 7.5 is stored for it, the rate
                // counts as overridden.
                bool hasRateBeenOverridden = isCurrent && selectedShippingOption.Rate != shippingOption.Rate;

                // The current option uses the stored rate, so an operator's override is kept
                // instead of being replaced by the offered rate.
                var (rate, _) = await _orderTotalCalculationService
                    .AdjustShippingRateAsync(isCurrent ? selectedShippingOption.Rate : shippingOption.Rate, cart, shippingOption.IsPickupInStore);

                var shippingOptionModel = new ShippingOptionModel
                {
                    Name = shippingOption.Name,
                    SystemName = shippingOption.ShippingRateComputationMethodSystemName,
                    Description = shippingOption.Description,
                    RateValue = await ConvertPriceToCurrencyAsync(rate, currency),
                    Rate = await FormatPriceAsync(rate, currency),
                    Selected = isCurrent,
                    IsRateOverridden = hasRateBeenOverridden
                };

                model.Options.Add(shippingOptionModel);
            }

            // Calculated reflects only offered pickup points and options. It is set before any
            // custom option is added.
            model.Calculated = model.Options.Any();

            //custom option
            if (selectedShippingOption is not null && !selectedOptionOffered)
            {
                // A stored selection that matched nothing offered, such as a hand-entered option,
                // is still shown and priced using its stored rate.
                var (rate, _) = await _orderTotalCalculationService
                    .AdjustShippingRateAsync(selectedShippingOption.Rate, cart, selectedShippingOption.IsPickupInStore);

                // The custom option is always marked selected, because it exists only when it is
                // the stored choice.
                model.CustomOption = new ShippingOptionModel
                {
                    Name = selectedShippingOption.Name,
                    SystemName = selectedShippingOption.ShippingRateComputationMethodSystemName,
                    Description = WebUtility.HtmlEncode(selectedShippingOption.Description ?? string.Empty),
                    RateValue = await ConvertPriceToCurrencyAsync(rate, currency),
                    Rate = await FormatPriceAsync(rate, currency),
                    Selected = true
                };
            }

            return model;
        }
        public virtual async Task<IList<StoreLinkModel>> PrepareStoreLinksAsync(Store currentStore)
        {
            var storeLinks = new List<StoreLinkModel>();

            var stores = await _storeService.GetAllStoresAsync();
            // With a single store the list stays empty, so no switcher has entries.
            if (stores.Count > 1)
                foreach (var store in stores)
                {
                    // IsCurrent compares ids, so currentStore must not be null when several stores
                    // exist.
                    storeLinks.Add(new StoreLinkModel
                    {
                        Id = store.Id,
                        Name = await _localizationService.GetLocalizedAsync(store, x => x.Name),
                        IsCurrent = store.Id == currentStore.Id
                    });
                }

            return storeLinks;
        }


    }
}
