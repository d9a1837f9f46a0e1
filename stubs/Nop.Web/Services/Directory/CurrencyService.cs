// Stand-in for the host (nopCommerce): currencies and conversion by the stored rates. Not the real host.
using Nop.Core.Domain.Directory;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
        Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrency);
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _repository;
        private readonly IStoreMappingService _storeMappingService;
        private readonly CurrencySettings _currencySettings;

        public CurrencyService(IRepository<Currency> repository, IStoreMappingService storeMappingService, CurrencySettings currencySettings)
        {
            _repository = repository;
            _storeMappingService = storeMappingService;
            _currencySettings = currencySettings;
        }

        public async Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0)
        {
            var result = new List<Currency>();
            foreach (var currency in _repository.Table.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList())
                if (await _storeMappingService.AuthorizeAsync(currency, storeId))
                    result.Add(currency);
            return result;
        }

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) => _repository.GetByIdAsync(currencyId);

        private async Task<decimal> PrimaryRateAsync() =>
            (await GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId))?.Rate
            ?? throw new Nop.Core.NopException("Primary store currency cannot be loaded");

        public async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
        {
            ArgumentNullException.ThrowIfNull(targetCurrency);
            return amount * targetCurrency.Rate / await PrimaryRateAsync();
        }

        public async Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrency)
        {
            ArgumentNullException.ThrowIfNull(sourceCurrency);
            // A rate of zero in either division throws DivideByZeroException here, whereas
            // nopCommerce throws a NopException that names the currency.
            return amount * await PrimaryRateAsync() / sourceCurrency.Rate;
        }

        public decimal ConvertCurrency(decimal amount, decimal exchangeRate) => exchangeRate == 0 ? amount : amount * exchangeRate;
    }
}
