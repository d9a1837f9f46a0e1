// Stand-in for the host (nopCommerce): reward points balance. Not the real host.
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders
{
    public interface IRewardPointService
    {
        Task<int> GetRewardPointsBalanceAsync(int customerId, int storeId);
    }

    public class RewardPointService : IRewardPointService
    {
        private readonly IRepository<RewardPointsHistory> _historyRepository;

        public RewardPointService(IRepository<RewardPointsHistory> historyRepository)
        {
            _historyRepository = historyRepository;
        }

        public Task<int> GetRewardPointsBalanceAsync(int customerId, int storeId)
        {
            // Sums the Points of every matching row, while nopCommerce reads the newest row's
            // running balance.
            return Task.FromResult(_historyRepository.Table.Where(h => h.CustomerId == customerId && (storeId == 0 || h.StoreId == storeId))
                .Select(h => h.Points).ToList().Sum());
        }
    }
}
