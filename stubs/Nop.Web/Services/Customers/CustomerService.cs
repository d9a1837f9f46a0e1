// Stand-in for the host (nopCommerce): customers, their roles, addresses and checkout data. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<IPagedList<Customer>> GetAllCustomersAsync(string email = null, int pageIndex = 0, int pageSize = int.MaxValue);
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<Customer> InsertGuestCustomerAsync();
        Task UpdateCustomerAsync(Customer customer);
        Task DeleteCustomerAsync(Customer customer);
        Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer);
        Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true);
        Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true);
        Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true);
        Task<string> GetCustomerFullNameAsync(Customer customer);
        Task<Address> GetCustomerAddressAsync(int customerId, int addressId);
        Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId);
        Task InsertCustomerAddressAsync(Customer customer, Address address);
        Task<Address> GetCustomerBillingAddressAsync(Customer customer);
        Task<Address> GetCustomerShippingAddressAsync(Customer customer);
        Task ResetCheckoutDataAsync(Customer customer, int storeId, bool clearCouponCodes = false, bool clearCheckoutAttributes = false,
            bool clearRewardPoints = true, bool clearShippingMethod = true, bool clearPaymentMethod = true);
        Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode);
        Task RemoveDiscountCouponCodeAsync(Customer customer, string couponCode);
        Task<string[]> ParseAppliedDiscountCouponCodesAsync(Customer customer);
        Task ApplyGiftCardCouponCodeAsync(Customer customer, string couponCode);
        Task RemoveGiftCardCouponCodeAsync(Customer customer, string couponCode);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _roleMappingRepository;
        private readonly IRepository<CustomerAddressMapping> _addressMappingRepository;
        private readonly IRepository<Address> _addressRepository;
        private readonly IGenericAttributeService _genericAttributeService;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerRole> roleRepository,
            IRepository<CustomerCustomerRoleMapping> roleMappingRepository, IRepository<CustomerAddressMapping> addressMappingRepository,
            IRepository<Address> addressRepository, IGenericAttributeService genericAttributeService)
        {
            _customerRepository = customerRepository;
            _roleRepository = roleRepository;
            _roleMappingRepository = roleMappingRepository;
            _addressMappingRepository = addressMappingRepository;
            _addressRepository = addressRepository;
            _genericAttributeService = genericAttributeService;
        }

        public Task<IPagedList<Customer>> GetAllCustomersAsync(string email = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _customerRepository.Table.Where(c => !c.Deleted && c.Email != null && c.Email != "");
            if (!string.IsNullOrWhiteSpace(email))
                query = query.Where(c => c.Email.ToLower().Contains(email.Trim().ToLower()));
            return Task.FromResult<IPagedList<Customer>>(new PagedList<Customer>(query.OrderByDescending(c => c.CreatedOnUtc).ToList(), pageIndex, pageSize));
        }

        public async Task<Customer> GetCustomerByIdAsync(int customerId) =>
            customerId > 0 ? await _customerRepository.GetByIdAsync(customerId) : null;

        public Task<Customer> GetCustomerByEmailAsync(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return Task.FromResult<Customer>(null);
            var lower = email.Trim().ToLower();
            return Task.FromResult(_customerRepository.Table.Where(c => !c.Deleted && c.Email.ToLower() == lower).OrderBy(c => c.Id).FirstOrDefault());
        }

        public async Task<Customer> InsertGuestCustomerAsync()
        {
            var customer = new Customer
            {
                CustomerGuid = Guid.NewGuid(),
                Active = true,
                CreatedOnUtc = DateTime.UtcNow,
                LastActivityDateUtc = DateTime.UtcNow
            };
            await _customerRepository.InsertAsync(customer);

            var guestRole = GetRole(NopCustomerDefaults.GuestsRoleName)
                ?? throw new NopException("'Guests' role could not be loaded");
            await _roleMappingRepository.InsertAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = guestRole.Id });

            return customer;
        }

        public Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

        public Task DeleteCustomerAsync(Customer customer)
        {
            // This stub only sets the Deleted flag. nopCommerce throws for system accounts and,
            // when its settings ask, adds a suffix to the email and username.
            customer.Deleted = true;
            return _customerRepository.UpdateAsync(customer);
        }

        private CustomerRole GetRole(string systemName) =>
            _roleRepository.Table.FirstOrDefault(r => r.SystemName == systemName);

        private IList<CustomerRole> GetRoles(Customer customer, bool onlyActive)
        {
            var roleIds = _roleMappingRepository.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToList();
            return _roleRepository.Table.Where(r => roleIds.Contains(r.Id) && (!onlyActive || r.Active)).ToList();
        }

        public Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer) => Task.FromResult(GetRoles(customer, true));

        private Task<bool> IsInRoleAsync(Customer customer, string roleSystemName, bool onlyActive)
        {
            ArgumentNullException.ThrowIfNull(customer);
            return Task.FromResult(GetRoles(customer, onlyActive).Any(r => r.SystemName == roleSystemName));
        }

        public Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
            IsInRoleAsync(customer, NopCustomerDefaults.GuestsRoleName, onlyActiveCustomerRoles);

        public Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
            IsInRoleAsync(customer, NopCustomerDefaults.RegisteredRoleName, onlyActiveCustomerRoles);

        public Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
            IsInRoleAsync(customer, NopCustomerDefaults.AdministratorsRoleName, onlyActiveCustomerRoles);

        public async Task<string> GetCustomerFullNameAsync(Customer customer)
        {
            ArgumentNullException.ThrowIfNull(customer);
            var firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.FirstNameAttribute);
            var lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.LastNameAttribute);
            return $"{firstName} {lastName}".Trim();
        }

        public Task<Address> GetCustomerAddressAsync(int customerId, int addressId)
        {
            if (customerId == 0 || addressId == 0)
                return Task.FromResult<Address>(null);
            var mapped = _addressMappingRepository.Table.Any(m => m.CustomerId == customerId && m.AddressId == addressId);
            return Task.FromResult(mapped ? _addressRepository.Table.FirstOrDefault(a => a.Id == addressId) : null);
        }

        public Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId)
        {
            var addressIds = _addressMappingRepository.Table.Where(m => m.CustomerId == customerId).Select(m => m.AddressId).ToList();
            return Task.FromResult<IList<Address>>(_addressRepository.Table.Where(a => addressIds.Contains(a.Id)).ToList());
        }

        public async Task InsertCustomerAddressAsync(Customer customer, Address address)
        {
            ArgumentNullException.ThrowIfNull(customer);
            ArgumentNullException.ThrowIfNull(address);
            if (!_addressMappingRepository.Table.Any(m => m.CustomerId == customer.Id && m.AddressId == address.Id))
                await _addressMappingRepository.InsertAsync(new CustomerAddressMapping { CustomerId = customer.Id, AddressId = address.Id });
        }

        public Task<Address> GetCustomerBillingAddressAsync(Customer customer) =>
            GetCustomerAddressAsync(customer.Id, customer.BillingAddressId ?? 0);

        public Task<Address> GetCustomerShippingAddressAsync(Customer customer) =>
            GetCustomerAddressAsync(customer.Id, customer.ShippingAddressId ?? 0);

        public async Task ResetCheckoutDataAsync(Customer customer, int storeId, bool clearCouponCodes = false, bool clearCheckoutAttributes = false,
            bool clearRewardPoints = true, bool clearShippingMethod = true, bool clearPaymentMethod = true)
        {
            ArgumentNullException.ThrowIfNull(customer);

            if (clearCouponCodes)
            {
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.DiscountCouponCodeAttribute, null);
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.GiftCardCouponCodesAttribute, null);
            }

            if (clearCheckoutAttributes)
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, null, storeId);

            if (clearRewardPoints)
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.UseRewardPointsDuringCheckoutAttribute, null, storeId);

            if (clearShippingMethod)
            {
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, null, storeId);
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.OfferedShippingOptionsAttribute, null, storeId);
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, null, storeId);
            }

            if (clearPaymentMethod)
                await _genericAttributeService.SaveAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, null, storeId);
        }

        /// <summary>
        /// This stub keeps codes as a comma-separated list. nopCommerce stores applied discount and
        /// gift card codes as XML under these attributes.
        /// </summary>
        private async Task<List<string>> ParseCodesAsync(Customer customer, string key)
        {
            ArgumentNullException.ThrowIfNull(customer);
            var codes = await _genericAttributeService.GetAttributeAsync<string>(customer, key);
            return (codes ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        private async Task ChangeCodeAsync(Customer customer, string key, string code, bool add)
        {
            var codes = await ParseCodesAsync(customer, key);
            codes.RemoveAll(c => string.Equals(c, code?.Trim(), StringComparison.InvariantCultureIgnoreCase));
            if (add && !string.IsNullOrWhiteSpace(code))
                codes.Add(code.Trim());
            await _genericAttributeService.SaveAttributeAsync(customer, key, string.Join(",", codes));
        }

        public Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode) =>
            ChangeCodeAsync(customer, NopCustomerDefaults.DiscountCouponCodeAttribute, couponCode, true);

        public Task RemoveDiscountCouponCodeAsync(Customer customer, string couponCode) =>
            ChangeCodeAsync(customer, NopCustomerDefaults.DiscountCouponCodeAttribute, couponCode, false);

        public async Task<string[]> ParseAppliedDiscountCouponCodesAsync(Customer customer) =>
            (await ParseCodesAsync(customer, NopCustomerDefaults.DiscountCouponCodeAttribute)).ToArray();

        public Task ApplyGiftCardCouponCodeAsync(Customer customer, string couponCode) =>
            ChangeCodeAsync(customer, NopCustomerDefaults.GiftCardCouponCodesAttribute, couponCode, true);

        public Task RemoveGiftCardCouponCodeAsync(Customer customer, string couponCode) =>
            ChangeCodeAsync(customer, NopCustomerDefaults.GiftCardCouponCodesAttribute, couponCode, false);
    }
}
