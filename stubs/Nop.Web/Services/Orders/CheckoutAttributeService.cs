// Stand-in for the host (nopCommerce): checkout attributes and their values. Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Orders
{
    public interface ICheckoutAttributeService
    {
        Task<IList<CheckoutAttribute>> GetAllCheckoutAttributesAsync(int storeId = 0, bool excludeShippableAttributes = false);
        Task<CheckoutAttribute> GetCheckoutAttributeByIdAsync(int checkoutAttributeId);
        Task<IList<CheckoutAttributeValue>> GetCheckoutAttributeValuesAsync(int checkoutAttributeId);
    }

    public class CheckoutAttributeService : ICheckoutAttributeService
    {
        private readonly IRepository<CheckoutAttribute> _attributeRepository;
        private readonly IRepository<CheckoutAttributeValue> _valueRepository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;

        public CheckoutAttributeService(IRepository<CheckoutAttribute> attributeRepository, IRepository<CheckoutAttributeValue> valueRepository,
            IRepository<StoreMapping> storeMappingRepository)
        {
            _attributeRepository = attributeRepository;
            _valueRepository = valueRepository;
            _storeMappingRepository = storeMappingRepository;
        }

        public Task<IList<CheckoutAttribute>> GetAllCheckoutAttributesAsync(int storeId = 0, bool excludeShippableAttributes = false)
        {
            var query = _attributeRepository.Table;
            if (excludeShippableAttributes)
                query = query.Where(a => !a.ShippableProductRequired);
            if (storeId > 0)
            {
                var mappedIds = _storeMappingRepository.Table.Where(sm => sm.EntityName == nameof(CheckoutAttribute) && sm.StoreId == storeId)
                    .Select(sm => sm.EntityId).ToList();
                query = query.Where(a => !a.LimitedToStores || mappedIds.Contains(a.Id));
            }
            IList<CheckoutAttribute> list = query.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList();
            return Task.FromResult(list);
        }

        public async Task<CheckoutAttribute> GetCheckoutAttributeByIdAsync(int checkoutAttributeId)
        {
            return checkoutAttributeId > 0 ? await _attributeRepository.GetByIdAsync(checkoutAttributeId) : null;
        }

        public Task<IList<CheckoutAttributeValue>> GetCheckoutAttributeValuesAsync(int checkoutAttributeId)
        {
            IList<CheckoutAttributeValue> list = _valueRepository.Table.Where(v => v.CheckoutAttributeId == checkoutAttributeId)
                .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToList();
            return Task.FromResult(list);
        }
    }

    public static class CheckoutAttributeExtensions
    {
        /// <summary>
        /// A null attribute gives true here, because null matches none of the listed control types.
        /// nopCommerce's ShouldHaveValues returns false for null.
        /// </summary>
        public static bool ShouldHaveValues(this CheckoutAttribute attribute)
        {
            return attribute?.AttributeControlType is not (AttributeControlType.TextBox or AttributeControlType.MultilineTextbox
                or AttributeControlType.Datepicker or AttributeControlType.FileUpload);
        }
    }
}
