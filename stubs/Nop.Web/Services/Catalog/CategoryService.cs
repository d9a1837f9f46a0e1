// Stand-in for the host (nopCommerce): category queries. Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface ICategoryService
    {
        Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
        Task<IList<int>> GetChildCategoryIdsAsync(int parentCategoryId, int storeId = 0, bool showHidden = false);
    }

    public class CategoryService : ICategoryService
    {
        private readonly IRepository<Category> _categoryRepository;

        public CategoryService(IRepository<Category> categoryRepository)
        {
            _categoryRepository = categoryRepository;
        }

        /// <summary>
        /// storeId is ignored here, so categories are not filtered by store mapping or ACL, unlike
        /// nopCommerce, which limits them to the store and the customer's roles.
        /// </summary>
        public Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false)
        {
            IList<Category> list = _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published))
                .OrderBy(c => c.ParentCategoryId).ThenBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();
            return Task.FromResult(list);
        }

        public async Task<IList<int>> GetChildCategoryIdsAsync(int parentCategoryId, int storeId = 0, bool showHidden = false)
        {
            var all = await GetAllCategoriesAsync(storeId, showHidden);
            var result = new List<int>();
            var parents = new Queue<int>(new[] { parentCategoryId });
            while (parents.Count > 0)
            {
                var id = parents.Dequeue();
                foreach (var child in all.Where(c => c.ParentCategoryId == id && !result.Contains(c.Id)))
                {
                    result.Add(child.Id);
                    parents.Enqueue(child.Id);
                }
            }
            return result;
        }
    }
}
