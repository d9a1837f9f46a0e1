// Stand-in for the host (nopCommerce): payment methods and which are active (PaymentSettings.ActivePaymentMethodSystemNames). Not the real host.
using Microsoft.AspNetCore.Hosting;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Payments;

namespace Nop.Services.Payments
{
    public interface IPaymentPluginManager
    {
        Task<IList<IPaymentMethod>> LoadActivePluginsAsync(Customer customer = null, int storeId = 0, int filterByCountryId = 0);
        Task<IList<IPaymentMethod>> LoadAllPluginsAsync();
        Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName, Customer customer = null, int storeId = 0);
        bool IsPluginActive(IPaymentMethod paymentMethod);
        Task<bool> IsPluginActiveAsync(string systemName, Customer customer = null, int storeId = 0);
        Task<string> GetPluginLogoUrlAsync(IPaymentMethod paymentMethod);
    }

    public class PaymentPluginManager : IPaymentPluginManager
    {
        private readonly IEnumerable<IPaymentMethod> _paymentMethods;
        private readonly PaymentSettings _paymentSettings;
        private readonly IWebHostEnvironment _webHostEnvironment;

        public PaymentPluginManager(IEnumerable<IPaymentMethod> paymentMethods, PaymentSettings paymentSettings, IWebHostEnvironment webHostEnvironment)
        {
            _paymentMethods = paymentMethods;
            _paymentSettings = paymentSettings;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Ignores customer, storeId and filterByCountryId, which nopCommerce uses to drop plug-ins
        /// limited to other roles, stores or countries.
        /// </summary>
        public Task<IList<IPaymentMethod>> LoadActivePluginsAsync(Customer customer = null, int storeId = 0, int filterByCountryId = 0)
        {
            IList<IPaymentMethod> list = _paymentMethods.Where(IsPluginActive)
                .OrderBy(m => m.PluginDescriptor.DisplayOrder).ThenBy(m => m.PluginDescriptor.FriendlyName).ToList();
            return Task.FromResult(list);
        }

        public Task<IList<IPaymentMethod>> LoadAllPluginsAsync() => Task.FromResult<IList<IPaymentMethod>>(_paymentMethods.ToList());

        /// <summary>
        /// Ignores customer and storeId, which nopCommerce uses to drop plug-ins limited to other
        /// roles or stores.
        /// </summary>
        public Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName, Customer customer = null, int storeId = 0)
        {
            return Task.FromResult(string.IsNullOrEmpty(systemName) ? null : _paymentMethods.FirstOrDefault(m =>
                string.Equals(m.PluginDescriptor.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)));
        }

        public bool IsPluginActive(IPaymentMethod paymentMethod)
        {
            return paymentMethod != null && (_paymentSettings.ActivePaymentMethodSystemNames ?? new List<string>())
                .Contains(paymentMethod.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase);
        }

        public async Task<bool> IsPluginActiveAsync(string systemName, Customer customer = null, int storeId = 0)
        {
            return IsPluginActive(await LoadPluginBySystemNameAsync(systemName, customer, storeId));
        }

        public Task<string> GetPluginLogoUrlAsync(IPaymentMethod paymentMethod)
        {
            var path = $"Plugins/{paymentMethod.PluginDescriptor.SystemName}/logo.png";
            return Task.FromResult(_webHostEnvironment.WebRootFileProvider.GetFileInfo(path).Exists ? "/" + path : string.Empty);
        }
    }
}
