// Stand-in for the host (nopCommerce): gift cards, their remaining amounts and the cards a customer applied. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Services.Orders
{
    public interface IGiftCardService
    {
        Task<GiftCard> GetGiftCardByIdAsync(int giftCardId);
        Task<IPagedList<GiftCard>> GetAllGiftCardsAsync(string giftCardCouponCode = null, bool? isGiftCardActivated = null, int pageIndex = 0, int pageSize = int.MaxValue);
        Task<bool> IsGiftCardValidAsync(GiftCard giftCard);
        Task<decimal> GetGiftCardRemainingAmountAsync(GiftCard giftCard);
        Task<IList<GiftCard>> GetActiveGiftCardsAppliedByCustomerAsync(Customer customer);
    }

    public class GiftCardService : IGiftCardService
    {
        private readonly IRepository<GiftCard> _giftCardRepository;
        private readonly IRepository<GiftCardUsageHistory> _usageRepository;
        private readonly IGenericAttributeService _genericAttributeService;

        public GiftCardService(IRepository<GiftCard> giftCardRepository, IRepository<GiftCardUsageHistory> usageRepository,
            IGenericAttributeService genericAttributeService)
        {
            _giftCardRepository = giftCardRepository;
            _usageRepository = usageRepository;
            _genericAttributeService = genericAttributeService;
        }

        public async Task<GiftCard> GetGiftCardByIdAsync(int giftCardId)
        {
            return giftCardId > 0 ? await _giftCardRepository.GetByIdAsync(giftCardId) : null;
        }

        public async Task<IPagedList<GiftCard>> GetAllGiftCardsAsync(string giftCardCouponCode = null, bool? isGiftCardActivated = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _giftCardRepository.Table;
            if (!string.IsNullOrWhiteSpace(giftCardCouponCode))
            {
                var code = giftCardCouponCode.Trim();
                query = query.Where(gc => gc.GiftCardCouponCode == code);
            }
            if (isGiftCardActivated.HasValue)
                query = query.Where(gc => gc.IsGiftCardActivated == isGiftCardActivated.Value);
            return await query.OrderByDescending(gc => gc.CreatedOnUtc).ThenBy(gc => gc.Id).ToPagedListAsync(pageIndex, pageSize);
        }

        public async Task<bool> IsGiftCardValidAsync(GiftCard giftCard)
        {
            return giftCard is { IsGiftCardActivated: true } && await GetGiftCardRemainingAmountAsync(giftCard) > decimal.Zero;
        }

        public Task<decimal> GetGiftCardRemainingAmountAsync(GiftCard giftCard)
        {
            var used = _usageRepository.Table.Where(h => h.GiftCardId == giftCard.Id).Select(h => h.UsedValue).ToList().Sum();
            return Task.FromResult(Math.Max(giftCard.Amount - used, decimal.Zero));
        }

        public async Task<IList<GiftCard>> GetActiveGiftCardsAppliedByCustomerAsync(Customer customer)
        {
            var result = new List<GiftCard>();
            if (customer == null)
                return result;
            var codes = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.GiftCardCouponCodesAttribute, 0);
            foreach (var code in ParseCodes(codes))
                foreach (var giftCard in await GetAllGiftCardsAsync(code, true))
                    if (await IsGiftCardValidAsync(giftCard) && result.All(gc => gc.Id != giftCard.Id))
                        result.Add(giftCard);
            return result;
        }

        /// <summary>
        /// Applied codes are read as a comma-separated list. nopCommerce stores a customer's
        /// applied gift card codes as XML.
        /// </summary>
        private static IEnumerable<string> ParseCodes(string codes)
        {
            return (codes ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
