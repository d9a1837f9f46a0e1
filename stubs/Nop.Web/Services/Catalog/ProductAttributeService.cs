// Stand-in for the host (nopCommerce): product attributes, mappings, values and combinations. Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductAttributeService
    {
        Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
        Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId);
        Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId);
        Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId);
        Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
        Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly IRepository<ProductAttribute> _productAttributeRepository;
        private readonly IRepository<ProductAttributeMapping> _mappingRepository;
        private readonly IRepository<ProductAttributeValue> _valueRepository;
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;

        public ProductAttributeService(IRepository<ProductAttribute> productAttributeRepository,
            IRepository<ProductAttributeMapping> mappingRepository, IRepository<ProductAttributeValue> valueRepository,
            IRepository<ProductAttributeCombination> combinationRepository)
        {
            _productAttributeRepository = productAttributeRepository;
            _mappingRepository = mappingRepository;
            _valueRepository = valueRepository;
            _combinationRepository = combinationRepository;
        }

        public async Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId)
        {
            return productAttributeId > 0 ? await _productAttributeRepository.GetByIdAsync(productAttributeId) : null;
        }

        public Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId)
        {
            // Read straight from the table on each call; nopCommerce serves this list from its
            // static cache keyed by product.
            IList<ProductAttributeMapping> list = _mappingRepository.Table.Where(m => m.ProductId == productId)
                .OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList();
            return Task.FromResult(list);
        }

        public Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId)
        {
            IList<ProductAttributeValue> list = _valueRepository.Table.Where(v => v.ProductAttributeMappingId == productAttributeMappingId)
                .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToList();
            return Task.FromResult(list);
        }

        public async Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId)
        {
            return productAttributeCombinationId > 0 ? await _combinationRepository.GetByIdAsync(productAttributeCombinationId) : null;
        }

        public Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku)
        {
            if (string.IsNullOrWhiteSpace(sku))
                return Task.FromResult<ProductAttributeCombination>(null);
            var s = sku.Trim();
            return Task.FromResult(_combinationRepository.Table.Where(c => c.Sku == s).OrderBy(c => c.Id).FirstOrDefault());
        }

        public Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId)
        {
            IList<ProductAttributeCombination> list = _combinationRepository.Table.Where(c => c.ProductId == productId)
                .OrderBy(c => c.Id).ToList();
            return Task.FromResult(list);
        }
    }
}
