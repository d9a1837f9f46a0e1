// Stand-in for the host (nopCommerce): generic attributes (key/value facts stored per entity and store). Not the real host.
using System.ComponentModel;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<T> GetAttributeAsync<T>(BaseEntity entity, string key, int storeId = 0, T defaultValue = default);
        Task SaveAttributeAsync<T>(BaseEntity entity, string key, T value, int storeId = 0);
        Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup);
        Task DeleteAttributeAsync(GenericAttribute attribute);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _repository;

        public GenericAttributeService(IRepository<GenericAttribute> repository)
        {
            _repository = repository;
        }

        private GenericAttribute Find(BaseEntity entity, string key, int storeId)
        {
            var keyGroup = entity.GetType().Name;
            return _repository.Table.Where(a => a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.StoreId == storeId).ToList()
                .FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsSimple(TypeConverter converter) =>
            converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));

        public Task<T> GetAttributeAsync<T>(BaseEntity entity, string key, int storeId = 0, T defaultValue = default)
        {
            ArgumentNullException.ThrowIfNull(entity);
            var value = Find(entity, key, storeId)?.Value;
            if (string.IsNullOrEmpty(value))
                return Task.FromResult(defaultValue);

            var converter = TypeDescriptor.GetConverter(typeof(T));
            // In this stub, types whose converter can't go both to and from string are read and
            // written as JSON. nopCommerce converts every value with CommonHelper.To.
            return Task.FromResult(IsSimple(converter)
                ? (T)converter.ConvertFromInvariantString(value)
                : JsonConvert.DeserializeObject<T>(value));
        }

        public async Task SaveAttributeAsync<T>(BaseEntity entity, string key, T value, int storeId = 0)
        {
            ArgumentNullException.ThrowIfNull(entity);
            var converter = TypeDescriptor.GetConverter(typeof(T));
            var text = value is null ? null
                : IsSimple(converter) ? converter.ConvertToInvariantString(value) : JsonConvert.SerializeObject(value);

            var attribute = Find(entity, key, storeId);
            if (attribute is not null)
            {
                if (string.IsNullOrEmpty(text))
                    await _repository.DeleteAsync(attribute);
                else
                {
                    attribute.Value = text;
                    attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
                    await _repository.UpdateAsync(attribute);
                }
            }
            else if (!string.IsNullOrEmpty(text))
            {
                await _repository.InsertAsync(new GenericAttribute
                {
                    EntityId = entity.Id,
                    KeyGroup = entity.GetType().Name,
                    Key = key,
                    Value = text,
                    StoreId = storeId,
                    CreatedOrUpdatedDateUTC = DateTime.UtcNow
                });
            }
        }

        public Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup)
        {
            return Task.FromResult<IList<GenericAttribute>>(_repository.Table
                .Where(a => a.EntityId == entityId && a.KeyGroup == keyGroup).ToList());
        }

        public Task DeleteAttributeAsync(GenericAttribute attribute) => _repository.DeleteAsync(attribute);
    }
}
