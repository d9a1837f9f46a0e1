// Stand-in for the host (nopCommerce): customer registration (a guest becomes a registered customer). Not the real host.
using System.Security.Cryptography;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers
{
    public class CustomerRegistrationRequest
    {
        public CustomerRegistrationRequest(Customer customer, string email, string username, string password,
            PasswordFormat passwordFormat, int storeId, bool isApproved = true)
        {
            Customer = customer;
            Email = email;
            Username = username;
            Password = password;
            PasswordFormat = passwordFormat;
            StoreId = storeId;
            IsApproved = isApproved;
        }

        public Customer Customer { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PasswordFormat PasswordFormat { get; set; }
        public int StoreId { get; set; }
        public bool IsApproved { get; set; }
    }

    public class CustomerRegistrationResult
    {
        public bool Success => !Errors.Any();
        public IList<string> Errors { get; } = new List<string>();
        public void AddError(string error) => Errors.Add(error);
    }

    public interface ICustomerRegistrationService
    {
        Task<CustomerRegistrationResult> RegisterCustomerAsync(CustomerRegistrationRequest request);
    }

    public class CustomerRegistrationService : ICustomerRegistrationService
    {
        private readonly ICustomerService _customerService;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _roleMappingRepository;
        private readonly IRepository<CustomerPassword> _passwordRepository;

        public CustomerRegistrationService(ICustomerService customerService, IRepository<Customer> customerRepository,
            IRepository<CustomerRole> roleRepository, IRepository<CustomerCustomerRoleMapping> roleMappingRepository,
            IRepository<CustomerPassword> passwordRepository)
        {
            _customerService = customerService;
            _customerRepository = customerRepository;
            _roleRepository = roleRepository;
            _roleMappingRepository = roleMappingRepository;
            _passwordRepository = passwordRepository;
        }

        public async Task<CustomerRegistrationResult> RegisterCustomerAsync(CustomerRegistrationRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var customer = request.Customer ?? throw new ArgumentException("Can't load current customer");
            var result = new CustomerRegistrationResult();

            // Error texts are fixed English in this stub. nopCommerce reads them from localized
            // resources and also rejects search-engine and background-task accounts.
            if (await _customerService.IsRegisteredAsync(customer))
                result.AddError("Current customer is already registered");
            else if (!CommonHelper.IsValidEmail(request.Email))
                result.AddError("Wrong email");
            else if (string.IsNullOrWhiteSpace(request.Password))
                result.AddError("Password is not provided");
            else if (await _customerService.GetCustomerByEmailAsync(request.Email) is { } other && other.Id != customer.Id)
                result.AddError("The specified email already exists");
            else if (!string.IsNullOrEmpty(request.Username)
                && _customerRepository.Table.Any(c => !c.Deleted && c.Id != customer.Id && c.Username == request.Username.Trim()))
                result.AddError("The specified username already exists");
            if (!result.Success)
                return result;

            customer.Email = request.Email.Trim();
            customer.Username = request.Username?.Trim();
            customer.Active = request.IsApproved;
            customer.RegisteredInStoreId = request.StoreId;
            await _customerService.UpdateCustomerAsync(customer);

            // This stub stores every format other than Clear as the hex SHA-256 of the UTF-8
            // password, with no salt. nopCommerce hashes Hashed passwords with a salt and the
            // configured algorithm, and it encrypts Encrypted ones.
            await _passwordRepository.InsertAsync(new CustomerPassword
            {
                CustomerId = customer.Id,
                PasswordFormat = request.PasswordFormat,
                Password = request.PasswordFormat == PasswordFormat.Clear
                    ? request.Password
                    : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.Password))),
                CreatedOnUtc = DateTime.UtcNow
            });

            var roles = _roleRepository.Table.ToList();
            var guestRoleId = roles.FirstOrDefault(r => r.SystemName == NopCustomerDefaults.GuestsRoleName)?.Id;
            foreach (var mapping in _roleMappingRepository.Table.Where(m => m.CustomerId == customer.Id && m.CustomerRoleId == guestRoleId).ToList())
                await _roleMappingRepository.DeleteAsync(mapping);

            var registeredRole = roles.FirstOrDefault(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName)
                ?? throw new NopException("'Registered' role could not be loaded");
            await _roleMappingRepository.InsertAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = registeredRole.Id });

            return result;
        }
    }
}
