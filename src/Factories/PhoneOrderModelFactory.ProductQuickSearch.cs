/*
 * Builds the quick-search lookup rows for a phone order from a typed term. A term without spaces
 * is first tried as an exact attribute-combination SKU and as a product SKU or GTIN, and the
 * general keyword search results are then appended. Candidates are narrowed to simple products,
 * deduplicated by id, capped at the page size and checked against store mapping before each
 * becomes a lookup model. When the term matched a combination, that product's row carries the
 * combination's id, SKU and stock figures so it can be added without configuring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Data;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Core.Domain.Tax;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Orders;
using Nop.Web.Framework;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        public async Task<IList<ProductLookupModel>> PrepareProductLookupModelsAsync(string term, Customer customer, int storeId)
        {
        	var result = new List<ProductLookupModel>();
        	var store = await _storeService.GetStoreByIdAsync(storeId);
            var currency = await _phoneOrderProcessingService.GetOrderCurrencyAsync(customer, storeId);
        	var products = new List<Product>();

        	//Try finding product with the given SKU (search via product attribute combinations).
        	ProductAttributeCombination combination = null;
            // Only single-token terms go through the exact SKU and barcode lookups; a term
            // containing a space goes straight to the general search.
            if (!term.Contains(' '))
            {
	        	combination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(term);
	        	if (combination != null)
	        	{       
		            var product = await _productService.GetProductByIdAsync(combination.ProductId);
		            // The combination is cleared when its product is missing, deleted or
		            // unpublished, so no row later picks up combination details.
		            if (product != null && !product.Deleted && product.Published) products.Add(product);
	        		else combination = null;
	        	}

	            //additional search by barcode
	            products.AddRange(await _productRepository.Table.Where(p => !p.Deleted && p.Published && (p.Sku == term || p.Gtin == term)).Take(5).ToListAsync());
	        }

        	//Perform a general search.
        	var pageSize = _phoneOrderSettings.QuickSearchResults > 0 ? _phoneOrderSettings.QuickSearchResults : 15;
        	// Hidden products are excluded, and the page size falls back to 15 when the setting is
        	// zero or negative.
        	var searchResults = await _productService.SearchProductsAsync(pageSize: pageSize, storeId: storeId, keywords: term, showHidden: false);
	        products.AddRange(searchResults);

	        // Exact matches were added first, so they survive DistinctBy and Take. For example,
	        // with a page size of 15, a SKU hit plus 15 search results that repeat the same
	        // product give one row for it and 14 others.
	        foreach (var p in products.Where(p => p.ProductType == ProductType.SimpleProduct).DistinctBy(p => p.Id).Take(pageSize))
	        {
	            // Store authorization runs after Take, so the result can hold fewer rows than the
	            // page size.
	            if (!await _storeMappingService.AuthorizeAsync(p, storeId)) continue;
	            var productModel = await PrepareProductLookupModelAsync(p, customer, currency);
	           	// Gift cards, rentals and customer-entered-price products keep the general model,
	           	// because they still need input beyond the attributes.
	           	if (combination != null && combination.ProductId == p.Id && !p.IsGiftCard && !p.IsRental && !p.CustomerEntersPrice)
	           	{
		            productModel.CombinationId = combination.Id;
		            productModel.Sku = combination.Sku;
		            // The combination already fixes every attribute, so the row can be added
		            // directly.
		            productModel.RequiresConfiguration = false;

		            (string stockMessage, bool inStock) = await PrepareProductStockInfoAsync(p, combination.AttributesXml);
		            // Stock comes from the combination's own attribute XML instead of the
		            // product-wide figure.
		            productModel.StockMessage = stockMessage;
		            productModel.InStock = inStock;
	           	}
	            result.Add(productModel);
	        }

	        return result;
        }        
    }
}
