// Stand-in for the host (nopCommerce): languages. Not the real host.
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _repository;

        public LanguageService(IRepository<Language> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// storeId is ignored here, whereas nopCommerce drops languages not mapped to a nonzero
        /// store.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(_repository.Table.Where(l => showHidden || l.Published)
                .OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList());
    }
}
