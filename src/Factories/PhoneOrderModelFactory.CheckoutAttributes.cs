/*
 * Builds the checkout attribute models shown in the phone order dialog for one customer and store.
 * It loads the store's attributes, reads the customer's saved attribute XML and collects the ids
 * of every selected value. For each attribute it fills localized texts, values with signed price
 * adjustments, and a hidden flag. A switch by control type then applies the saved choices:
 * selections for list types, text for text boxes, and day, month and year for date pickers. An
 * empty list comes back when the store has no attributes.
 */
using System.Globalization;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;

/// <summary>
/// Phone order model factory
/// </summary>
public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
{
    #region Methods

    /// <summary>
    /// Prepare the checkout attribute models
    /// </summary>
    /// <param name="customer">Customer</param>
    /// <param name="storeId">Store identifier</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the checkout attribute models
    /// </returns>
    public virtual async Task<IList<PhoneOrderCheckoutAttributeModel>> PrepareCheckoutAttributeModelsAsync(Customer customer, int storeId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var model = new List<PhoneOrderCheckoutAttributeModel>();

        // The second argument is true only when the cart has items and none of them needs
        // shipping; an empty cart passes false.
        var shoppingCart = await _phoneOrderProcessingService.GetCartAsync(customer, storeId);
        var checkoutAttributes = await _checkoutAttributeService
            .GetAllCheckoutAttributesAsync(storeId, shoppingCart.Any() && !await _shoppingCartService.ShoppingCartRequiresShippingAsync(shoppingCart));
        if (!checkoutAttributes.Any())
            return model;

        var checkoutAttributesXml = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);
        var selectedCurrency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);
        // One set gathers selected value ids across all attributes; the list-type case below tests
        // each value's id against it.
        var selectedValues = new HashSet<int>();

        if (!string.IsNullOrEmpty(checkoutAttributesXml))
        {
            await foreach (var (_, attributeValues) in _checkoutAttributeParser.ParseCheckoutAttributeValues(checkoutAttributesXml))
            {
                await foreach (var attributeValue in attributeValues)
                    selectedValues.Add(attributeValue.Id);
            }
        }

        foreach (var attribute in checkoutAttributes)
        {
            // IsHidden is true only when the condition check returns false; a null result leaves
            // the attribute visible.
            var attributeModel = new PhoneOrderCheckoutAttributeModel
            {
                Id = attribute.Id,
                Name = await _localizationService.GetLocalizedAsync(attribute, a => a.Name),
                TextPrompt = await _localizationService.GetLocalizedAsync(attribute, a => a.TextPrompt),
                IsRequired = attribute.IsRequired,
                AttributeControlType = attribute.AttributeControlType,
                DefaultValue = await _localizationService.GetLocalizedAsync(attribute, a => a.DefaultValue),
                IsHidden = await _checkoutAttributeParser.IsConditionMetAsync(attribute, checkoutAttributesXml) == false
            };

            if (attribute.ShouldHaveValues())
            {
                var attributeValues = await _checkoutAttributeService.GetCheckoutAttributeValuesAsync(attribute.Id);

                foreach (var attributeValue in attributeValues)
                {
                    var attributeValueModel = new PhoneOrderCheckoutAttributeValueModel
                    {
                        Id = attributeValue.Id,
                        Name = await _localizationService.GetLocalizedAsync(attributeValue, a => a.Name),
                        ColorSquaresRgb = attributeValue.ColorSquaresRgb,
                        IsPreSelected = attributeValue.IsPreSelected,
                    };

                    // The adjustment is shown in the order currency with an explicit sign: -2.50
                    // is formatted as 2.50 and prefixed with a minus. A zero adjustment leaves
                    // PriceAdjustment unset.
                    var (priceAdjustmentBase, _) = await _taxService.GetCheckoutAttributePriceAsync(attribute, attributeValue, customer);
                    if (priceAdjustmentBase > 0)
                    {
                        var priceAdjustment = await FormatPriceAsync(priceAdjustmentBase, selectedCurrency);
                        attributeValueModel.PriceAdjustment = "+" + priceAdjustment;
                    }
                    else if (priceAdjustmentBase < 0)
                    {
                        var priceAdjustment = await FormatPriceAsync(-priceAdjustmentBase, selectedCurrency);
                        attributeValueModel.PriceAdjustment = "-" + priceAdjustment;
                    }

                    attributeModel.Values.Add(attributeValueModel);
                }
            }

            switch (attribute.AttributeControlType)
            {
                case AttributeControlType.DropdownList:
                case AttributeControlType.RadioList:
                case AttributeControlType.Checkboxes:
                case AttributeControlType.ColorSquares:
                case AttributeControlType.ImageSquares:
                    // Once saved XML exists it replaces the pre-selected defaults, and values
                    // missing from the saved set become unselected. Without saved XML the defaults
                    // stay.
                    if (!string.IsNullOrEmpty(checkoutAttributesXml))
                    {
                        foreach (var attributeValue in attributeModel.Values)
                            attributeValue.IsPreSelected = selectedValues.Contains(attributeValue.Id);
                    }

                    break;
                // Read-only checkboxes keep the IsPreSelected flags copied from the attribute
                // values.
                case AttributeControlType.ReadonlyCheckboxes:
                    {
                        //do nothing
                        //values are already pre-set
                    }
                    break;
                case AttributeControlType.TextBox:
                case AttributeControlType.MultilineTextbox:
                    if (!string.IsNullOrEmpty(checkoutAttributesXml))
                    {
                        // Only the first saved text is used, and it replaces the localized
                        // default.
                        var enteredText = _checkoutAttributeParser.ParseValues(checkoutAttributesXml, attribute.Id);
                        if (enteredText.Any())
                            attributeModel.DefaultValue = enteredText[0];
                    }

                    break;
                case AttributeControlType.Datepicker:
                    {
                        // The saved date is parsed with the current culture's long date pattern;
                        // if it does not parse, the day, month and year stay unset.
                        var selectedDateStr = _checkoutAttributeParser.ParseValues(checkoutAttributesXml, attribute.Id);
                        if (selectedDateStr.Any() &&
                            DateTime.TryParseExact(selectedDateStr[0], "D", CultureInfo.CurrentCulture,
                                DateTimeStyles.None, out DateTime selectedDate))
                        {
                            attributeModel.SelectedDay = selectedDate.Day;
                            attributeModel.SelectedMonth = selectedDate.Month;
                            attributeModel.SelectedYear = selectedDate.Year;
                        }
                    }
                    break;
                // File uploads and unknown types are still added to the model, just without saved
                // values applied.
                case AttributeControlType.FileUpload:
                default:
                    //not supported attribute control types
                    break;
            }

            model.Add(attributeModel);
        }

        return model;
    }

    #endregion
}
