/*
 * Turns a product's inventory settings into a localized stock message and an in-stock flag for
 * lookup and configuration views. Stock-managed products use the total stock quantity and the
 * backorder mode. Attribute-managed products use the combination matching the supplied attribute
 * XML, or all combinations together when no XML is given or none matches. Any other inventory
 * method is reported as available, with the total stock quantity in the message.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone order model factory
    /// </summary>
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        #region Methods

        /// <summary>
        /// Prepare product stock info
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="attributesXml">Selected product attributes in XML format (if specified)</param>
        /// <returns>Stock info</returns>
        protected virtual async Task<(string stockInfo, bool IsInStock)> PrepareProductStockInfoAsync(Product product, string attributesXml)
        {
            // Callers receive a pair: the formatted message, and whether the product can be
            // ordered now.
            switch (product.ManageInventoryMethod)
            {
                case ManageInventoryMethod.ManageStock:
                    //get total quantity
                    var totalStockQuantity = await _productService.GetTotalStockQuantityAsync(product);

                    //in stock
                    if (totalStockQuantity > 0)
                    {
                        // The quantity is formatted into the available-stock resource as its first
                        // placeholder.
                        return (string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"), totalStockQuantity), true);
                    }
                    else
                    {
                        // At zero or below, only NoBackorders reports out of stock. Every other
                        // backorder mode reports in stock with the backorder message.
                        if (product.BackorderMode == BackorderMode.NoBackorders)
                            return (await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.NoAvailable"), false);
                        else
                            return (await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.BackOrders"), true);
                    }

                case ManageInventoryMethod.ManageStockByAttributes:
                    // This is set only when attribute XML is supplied and resolves to a stored
                    // combination.
                    ProductAttributeCombination combination = null;

                    if (!string.IsNullOrEmpty(attributesXml))
                        combination = await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml);

                    // Without a specific combination, stock is judged across every combination of
                    // the product.
                    if (combination == null)
                    {
                        var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);

                        // Negative quantities count as zero. For example, quantities 5, -3 and 2
                        // sum to 7, not 4.
                        var availableQuantity = combinations.Sum(c => Math.Max(c.StockQuantity, 0));
                        // A product with no combinations is reported available with a quantity of
                        // 0.
                        if (!combinations.Any())
                        {
                            return (string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"), availableQuantity), true);
                        }
                        else if (availableQuantity > 0)
                            return (string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"), availableQuantity), true);

                        // When every combination is out of stock, the product still counts as
                        // orderable if any combination allows out-of-stock orders.
                        return (await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.NoAvailable"), combinations.Any(c => c.AllowOutOfStockOrders));
                    }
                    else
                    {
                        // For a matched combination only its own quantity and out-of-stock flag
                        // matter. There is no fallback to other combinations.
                        if (combination.StockQuantity > 0)
                            return (string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"), combination.StockQuantity), true);
                        else if (combination.AllowOutOfStockOrders)
                            return (await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.BackOrders"), true);
                        else
                            return (await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGrater.NoAvailable"), false);
                    }

                // Other inventory methods always return true, with the product's total stock
                // quantity in the message.
                default:
                    // not support
                    return (string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Products.StockGraterQuantity.Available"), await _productService.GetTotalStockQuantityAsync(product)), true);
            }
        }
        #endregion
    }
}
