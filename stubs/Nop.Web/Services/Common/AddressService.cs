// Stand-in for the host (nopCommerce): address storage. Not the real host.
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task InsertAddressAsync(Address address);
        Task UpdateAddressAsync(Address address);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _repository;

        public AddressService(IRepository<Address> repository)
        {
            _repository = repository;
        }

        public Task InsertAddressAsync(Address address)
        {
            // nopCommerce always stamps CreatedOnUtc on insert, but this stub keeps a preset
            // value.
            if (address.CreatedOnUtc == default)
                address.CreatedOnUtc = DateTime.UtcNow;
            return _repository.InsertAsync(address);
        }

        public Task UpdateAddressAsync(Address address) => _repository.UpdateAsync(address);
    }
}
