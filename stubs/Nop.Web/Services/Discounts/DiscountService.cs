// Stand-in for the host (nopCommerce): discounts and their validation. Not the real host.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Data;

namespace Nop.Services.Discounts
{
    public class DiscountValidationResult
    {
        public bool IsValid { get; set; }
        public IList<string> Errors { get; set; } = new List<string>();
    }

    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false);
        Task<DiscountValidationResult> ValidateDiscountAsync(Discount discount, Customer customer, string[] couponCodesToValidate);
    }

    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;

        public DiscountService(IRepository<Discount> discountRepository)
        {
            _discountRepository = discountRepository;
        }

        public Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false)
        {
            var query = _discountRepository.Table;
            if (discountType.HasValue)
            {
                var typeId = (int)discountType.Value;
                query = query.Where(d => d.DiscountTypeId == typeId);
            }
            if (!string.IsNullOrWhiteSpace(couponCode))
            {
                var code = couponCode.Trim();
                query = query.Where(d => d.CouponCode == code);
            }
            if (!string.IsNullOrWhiteSpace(discountName))
                query = query.Where(d => d.Name.Contains(discountName.Trim()));
            if (!showHidden)
            {
                var now = DateTime.UtcNow;
                query = query.Where(d => d.IsActive && (d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now));
            }
            IList<Discount> list = query.OrderBy(d => d.Name).ThenBy(d => d.Id).ToList();
            return Task.FromResult(list);
        }

        /// <summary>
        /// The customer argument is never read: unlike nopCommerce, no usage limitation or discount
        /// requirement rule is checked, so passing the coupon, active and date tests makes a
        /// discount valid.
        /// </summary>
        public Task<DiscountValidationResult> ValidateDiscountAsync(Discount discount, Customer customer, string[] couponCodesToValidate)
        {
            var result = new DiscountValidationResult();
            var now = DateTime.UtcNow;
            if (discount.RequiresCouponCode && !(couponCodesToValidate ?? Array.Empty<string>())
                .Any(code => string.Equals(code?.Trim(), discount.CouponCode, StringComparison.InvariantCultureIgnoreCase)))
                result.Errors.Add("The coupon code cannot be found");
            else if (!discount.IsActive)
                result.Errors.Add("Sorry, this offer is not active");
            else if (discount.StartDateUtc > now)
                result.Errors.Add("Sorry, this offer is not started yet");
            else if (discount.EndDateUtc < now)
                result.Errors.Add("Sorry, this offer is expired");
            result.IsValid = !result.Errors.Any();
            return Task.FromResult(result);
        }
    }
}
