// Stand-in for the host (nopCommerce): product queries and product helpers. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, ProductType? productType = null,
            string keywords = null, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false);
        int[] ParseAllowedQuantities(Product product);
        Task<int> GetTotalStockQuantityAsync(Product product);
        string FormatRentalDate(Product product, DateTime date);
        Task<string> FormatSkuAsync(Product product, string attributesXml = null);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IProductAttributeParser _productAttributeParser;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository, IRepository<StoreMapping> storeMappingRepository,
            IProductAttributeParser productAttributeParser)
        {
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productManufacturerRepository = productManufacturerRepository;
            _storeMappingRepository = storeMappingRepository;
            _productAttributeParser = productAttributeParser;
        }

        public async Task<Product> GetProductByIdAsync(int productId)
        {
            return productId > 0 ? await _productRepository.GetByIdAsync(productId) : null;
        }

        public async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, ProductType? productType = null,
            string keywords = null, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false)
        {
            var query = _productRepository.Table.Where(p => !p.Deleted);
            if (!showHidden)
                query = query.Where(p => p.Published);
            if (productType.HasValue)
            {
                var typeId = (int)productType.Value;
                query = query.Where(p => p.ProductTypeId == typeId);
            }
            if (vendorId > 0)
                query = query.Where(p => p.VendorId == vendorId);
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                var k = keywords.Trim();
                query = query.Where(p => p.Name.Contains(k) || p.Sku.Contains(k) || p.Gtin == k || p.ShortDescription.Contains(k));
            }
            if (categoryIds?.Any() == true)
            {
                var ids = categoryIds.ToList();
                var productIds = _productCategoryRepository.Table.Where(pc => ids.Contains(pc.CategoryId)).Select(pc => pc.ProductId).ToList();
                query = query.Where(p => productIds.Contains(p.Id));
            }
            if (manufacturerIds?.Any() == true)
            {
                var ids = manufacturerIds.ToList();
                var productIds = _productManufacturerRepository.Table.Where(pm => ids.Contains(pm.ManufacturerId)).Select(pm => pm.ProductId).ToList();
                query = query.Where(p => productIds.Contains(p.Id));
            }
            if (storeId > 0)
            {
                var mappedIds = _storeMappingRepository.Table.Where(sm => sm.EntityName == nameof(Product) && sm.StoreId == storeId)
                    .Select(sm => sm.EntityId).ToList();
                query = query.Where(p => !p.LimitedToStores || mappedIds.Contains(p.Id));
            }

            query = orderBy switch
            {
                ProductSortingEnum.NameAsc => query.OrderBy(p => p.Name),
                ProductSortingEnum.NameDesc => query.OrderByDescending(p => p.Name),
                ProductSortingEnum.PriceAsc => query.OrderBy(p => p.Price),
                ProductSortingEnum.PriceDesc => query.OrderByDescending(p => p.Price),
                ProductSortingEnum.CreatedOn => query.OrderByDescending(p => p.CreatedOnUtc),
                _ => query.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
            };

            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        public int[] ParseAllowedQuantities(Product product)
        {
            return (product?.AllowedQuantities ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s.Trim(), out var q) ? q : -1)
                .Where(q => q > 0).Distinct().OrderBy(q => q).ToArray();
        }

        public Task<int> GetTotalStockQuantityAsync(Product product)
        {
            // Returns the stored StockQuantity whatever the product's settings. nopCommerce
            // returns 0 unless the product's inventory method is to manage stock, and it sums
            // warehouse stock for products that use multiple warehouses.
            return Task.FromResult(product.StockQuantity);
        }

        public string FormatRentalDate(Product product, DateTime date)
        {
            // The product argument is ignored in this stub. nopCommerce returns null for a product
            // that is not rental.
            return date.ToString("d");
        }

        public async Task<string> FormatSkuAsync(Product product, string attributesXml = null)
        {
            var combination = string.IsNullOrEmpty(attributesXml) ? null
                : await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml);
            return string.IsNullOrEmpty(combination?.Sku) ? product.Sku : combination.Sku;
        }
    }
}
