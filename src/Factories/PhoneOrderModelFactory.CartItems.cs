/*
 * Turns shopping cart items into display models for the phone order cart panel. For each item it
 * looks up the product, prices the line, and adds stock text, formatted attributes and any rental
 * period. Items whose price was overridden are marked, and the catalog price is shown next to the
 * override. Prices are converted and formatted in the given currency, and optional per-item
 * warnings are attached by cart item id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        private async Task<IList<CartItemModel>> PrepareCartItemModelsAsync(IList<ShoppingCartItem> cart, Customer customer,
            int pictureSize, Currency currency, IDictionary<int, IList<string>>? itemWarnings = null)
        {
            var model = new List<CartItemModel>();

            foreach (var sci in cart)
            {
                var product = await _productService.GetProductByIdAsync(sci.ProductId);
                // Items whose product no longer resolves are skipped, so the result can be shorter
                // than the cart.
                if (product == null)
                    continue;

                //unit price, subtotal
                var (unitPrice, _, _) =
                    await _shoppingCartService.GetUnitPriceAsync(sci, true);
                var (subTotal, _, _, _) =
                    await _shoppingCartService.GetSubTotalAsync(sci, true);

                //stock
                var (stockMessage, inStock) = await PrepareProductStockInfoAsync(product, sci.AttributesXml);

                //attributes
                var attributeInfo = await _productAttributeFormatter.FormatAttributesAsync(product, sci.AttributesXml, customer,
                    "<br />", true, true, true, true, true);

                //rental
                if (product.IsRental && sci.RentalStartDateUtc.HasValue && sci.RentalEndDateUtc.HasValue)
                {
                    var rentalInfoString = await GetResourceAsync("ShoppingCart.Rental.FormattedDate");
                    var rentalInfo = string.Format(rentalInfoString,
                        _productService.FormatRentalDate(product, sci.RentalStartDateUtc.Value),
                        _productService.FormatRentalDate(product, sci.RentalEndDateUtc.Value));
                    // The rental period is appended after the attributes with the same <br />
                    // separator, or stands alone when there are no attributes.
                    attributeInfo = string.IsNullOrEmpty(attributeInfo) ? rentalInfo : $"{attributeInfo}<br />{rentalInfo}";
                }

                // UnitPriceValue holds the converted number, while UnitPrice and SubTotal are
                // formatted display strings in the same currency.
                var cartItemModel =
                    new CartItemModel
                    {
                        Id = sci.Id,
                        ProductId = product.Id,
                        ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name),
                        Sku = await _productService.FormatSkuAsync(product, sci.AttributesXml),
                        PictureUrl = await GetProductThumbnailUrlAsync(product, sci.AttributesXml, pictureSize),
                        AttributeInfo = attributeInfo,
                        Quantity = sci.Quantity,
                        UnitPriceValue = await ConvertPriceToCurrencyAsync(unitPrice, currency),
                        UnitPrice = await FormatPriceAsync(unitPrice, currency),
                        SubTotal = await FormatPriceAsync(subTotal, currency),
                        IsPriceOverridden = (await _phoneOrderService.GetPriceOverrideAsync(sci)).HasValue,
                        StockMessage = stockMessage,
                        InStock = inStock
                    };

                // For an overridden line the price is recomputed from the product and the item's
                // own settings, which gives the catalog price to show beside the override.
                if (cartItemModel.IsPriceOverridden)
                {
                    var (catalogUnitPrice, _, _) = await _shoppingCartService.GetUnitPriceAsync(product, customer, sci.ShoppingCartType, sci.Quantity,
                        sci.AttributesXml, sci.CustomerEnteredPrice, sci.RentalStartDateUtc, sci.RentalEndDateUtc, true);

                    cartItemModel.CatalogUnitPrice = await FormatPriceAsync(catalogUnitPrice, currency);
                }

                // Warnings are looked up by cart item id; items with no entry keep the model's
                // default warnings.
                if (itemWarnings != null && itemWarnings.TryGetValue(sci.Id, out var warnings))
                {
                    cartItemModel.Warnings = warnings;
                }

                model.Add(cartItemModel);
            }

            return model;
        }
    }
}
