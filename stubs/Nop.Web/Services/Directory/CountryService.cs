// Stand-in for the host (nopCommerce): countries and their states or provinces. Not the real host.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
        Task<Country> GetCountryByIdAsync(int countryId);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _repository;

        public CountryService(IRepository<Country> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Here languageId is ignored, so countries and, below, states sort by their stored Name,
        /// whereas nopCommerce sorts by the localized name when a language above zero is given.
        /// </summary>
        public Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Country>>(_repository.Table.Where(c => showHidden || c.Published)
                .OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name).ToList());

        public Task<Country> GetCountryByIdAsync(int countryId) => _repository.GetByIdAsync(countryId);
    }

    public interface IStateProvinceService
    {
        Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
        Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _repository;

        public StateProvinceService(IRepository<StateProvince> repository)
        {
            _repository = repository;
        }

        public Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
            Task.FromResult<IList<StateProvince>>(_repository.Table.Where(s => s.CountryId == countryId && (showHidden || s.Published))
                .OrderBy(s => s.DisplayOrder).ThenBy(s => s.Name).ToList());

        public Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId) => _repository.GetByIdAsync(stateProvinceId);
    }
}
