using System.Security.Cryptography;
using System.Text;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;

/// <summary>
/// Provides database operations for phone orders and vendor-entered line-item price overrides.
/// </summary>
public class PhoneOrderService : IPhoneOrderService
{
    #region Fields

    private readonly IRepository<PhoneOrder> _phoneOrderRepository;
    private readonly IRepository<PhoneOrderItemPrice> _itemPriceRepository;
    private readonly IRepository<ShoppingCartItem> _shoppingCartItemRepository;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ShoppingCartSettings _shoppingCartSettings;
    private readonly PhoneAndManualOrdersSettings _pluginSettings;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    public PhoneOrderService(IRepository<PhoneOrder> phoneOrderRepository,
        IRepository<PhoneOrderItemPrice> itemPriceRepository,
        IRepository<ShoppingCartItem> shoppingCartItemRepository,
        IStaticCacheManager staticCacheManager,
        ShoppingCartSettings shoppingCartSettings,
        PhoneAndManualOrdersSettings pluginSettings)
    {
        _phoneOrderRepository = phoneOrderRepository;
        _itemPriceRepository = itemPriceRepository;
        _shoppingCartItemRepository = shoppingCartItemRepository;
        _staticCacheManager = staticCacheManager;
        _shoppingCartSettings = shoppingCartSettings;
        _pluginSettings = pluginSettings;
    }
    #endregion

    #region Methods
    #region Cache

    /// <summary>
    /// Removes the cached open/awaiting payment phone orders.
    /// </summary>
    private async Task ClearOpenPhoneOrdersStaticCacheAsync()
    {
        await _staticCacheManager.RemoveAsync(PhoneAndManualOrdersDefaults.OpenPhoneOrdersCacheKey);
    }

    /// <summary>
    /// Removes the cached per-cart-item price overrides.
    /// </summary>
    private async Task ClearPriceOverridesStaticCacheAsync()
    {
        await _staticCacheManager.RemoveAsync(PhoneAndManualOrdersDefaults.PriceOverridesCacheKey);
    }

    /// <summary>
    /// Gets the open/awaiting payment phone orders (statuses <see cref="PhoneOrderStatus.Draft" />
    /// and <see cref="PhoneOrderStatus.AwaitingPayment" />) as lightweight records, cached statically.
    /// Evaluating their expiry stays real-time via <see cref="IsPhoneOrderActiveAsync" />.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the open phone orders.</returns>
    private async Task<IList<OpenPhoneOrderInfo>> GetOpenPhoneOrdersCachedAsync()
    {
        return await _staticCacheManager.GetAsync(_staticCacheManager.PrepareKeyForDefaultCache(PhoneAndManualOrdersDefaults.OpenPhoneOrdersCacheKey), async () =>
        {
            var draftId = (int)PhoneOrderStatus.Draft;
            var awaitingId = (int)PhoneOrderStatus.AwaitingPayment;

            return await _phoneOrderRepository.Table
                .Where(po => po.StatusId == draftId || po.StatusId == awaitingId)
                .Select(po => new OpenPhoneOrderInfo
                {
                    CustomerId = po.CustomerId,
                    StoreId = po.StoreId,
                    StatusId = po.StatusId,
                    UpdatedOnUtc = po.UpdatedOnUtc,
                    LinkExpiresOnUtc = po.LinkExpiresOnUtc
                })
                .ToListAsync();
        });
    }

    #endregion
    #region Phone orders

    /// <summary>
    /// Gets a phone order by identifier.
    /// </summary>
    /// <param name="phoneOrderId">The phone order identifier.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the phone order.</returns>
    public async Task<PhoneOrder?> GetPhoneOrderByIdAsync(int phoneOrderId)
    {
        if (phoneOrderId <= 0)
            return null;

        return await _phoneOrderRepository.GetByIdAsync(phoneOrderId);
    }

    /// <summary>
    /// Gets a phone order by GUID.
    /// </summary>
    /// <param name="phoneOrderGuid">The phone order GUID.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the phone order.</returns>
    public async Task<PhoneOrder?> GetPhoneOrderByGuidAsync(Guid phoneOrderGuid)
    {
        if (phoneOrderGuid == Guid.Empty)
            return null;

        return await _phoneOrderRepository.Table.FirstOrDefaultAsync(po => po.PhoneOrderGuid == phoneOrderGuid);
    }

    /// <summary>
    /// Gets the customer's open phone order (a draft or an unpaid order awaiting payment) for a store, or <c>null</c>.
    /// </summary>
    /// <param name="customerId">The customer identifier.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the phone order.</returns>
    public async Task<PhoneOrder?> GetOpenPhoneOrderAsync(int customerId, int storeId)
    {
        if (customerId <= 0)
            return null;

        var draftId = (int)PhoneOrderStatus.Draft;
        var awaitingId = (int)PhoneOrderStatus.AwaitingPayment;

        return await _phoneOrderRepository.Table
            .Where(po => po.CustomerId == customerId && po.StoreId == storeId
                && (po.StatusId == draftId || po.StatusId == awaitingId))
            .OrderByDescending(po => po.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gets a value indicating whether the customer is signed in by phone for the specified store.
    /// </summary>
    /// <param name="customerId">The customer identifier.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <c>true</c> when signed in by phone; otherwise, <c>false</c>.</returns>
    public async Task<bool> IsPhoneOrderActiveAsync(int customerId, int storeId)
    {
        if (customerId <= 0)
            return false;

        var orders = await GetOpenPhoneOrdersCachedAsync();
        if (orders.Count == 0)
            return false;

        var now = DateTime.UtcNow;
        var activeFromUtc = _pluginSettings.DraftLifetimeDays > 0
            ? now.AddDays(-_pluginSettings.DraftLifetimeDays)
            : DateTime.MinValue;
        var awaitingId = (int)PhoneOrderStatus.AwaitingPayment;
        var anyStore = _shoppingCartSettings.CartsSharedBetweenStores;

        return orders.Any(po =>
            po.CustomerId == customerId &&
            (anyStore || po.StoreId == storeId) &&
            ((po.UpdatedOnUtc >= activeFromUtc) ||
             (po.StatusId == awaitingId && (po.LinkExpiresOnUtc == null || po.LinkExpiresOnUtc.Value >= now))));
    }

    /// <summary>
    /// Gets a paged list of phone orders by the supplied filter criteria.
    /// </summary>
    /// <param name="storeId">Store identifier; 0 for all.</param>
    /// <param name="customerId">Buyer customer identifier; 0 for all.</param>
    /// <param name="createdByCustomerId">Vendor customer identifier; 0 for all.</param>
    /// <param name="status">Phone order status; <c>null</c> for all.</param>
    /// <param name="createdFromUtc">Lower bound of creation date; <c>null</c> for no lower bound.</param>
    /// <param name="createdToUtc">Upper bound of creation date; <c>null</c> for no upper bound.</param>
    /// <param name="pageIndex">Page index to retrieve.</param>
    /// <param name="pageSize">Number of records per page; use <see cref="int.MaxValue" /> to retrieve all records.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the phone orders.</returns>
    public async Task<IPagedList<PhoneOrder>> SearchPhoneOrdersAsync(int storeId = 0, int customerId = 0,
        int createdByCustomerId = 0, PhoneOrderStatus? status = null, DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _phoneOrderRepository.Table;

        if (storeId > 0)
            query = query.Where(po => po.StoreId == storeId);

        if (customerId > 0)
            query = query.Where(po => po.CustomerId == customerId);

        if (createdByCustomerId > 0)
            query = query.Where(po => po.CreatedByCustomerId == createdByCustomerId);

        if (status != null)
        {
            var statusId = (int)status.Value;
            query = query.Where(po => po.StatusId == statusId);
        }

        if (createdFromUtc.HasValue)
            query = query.Where(po => po.CreatedOnUtc >= createdFromUtc.Value);

        if (createdToUtc.HasValue)
            query = query.Where(po => po.CreatedOnUtc <= createdToUtc.Value);

        query = query.OrderByDescending(po => po.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Inserts the phone order.
    /// </summary>
    /// <param name="phoneOrder">The phone order.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task InsertPhoneOrderAsync(PhoneOrder phoneOrder)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);

        if (phoneOrder.PhoneOrderGuid == Guid.Empty)
            phoneOrder.PhoneOrderGuid = Guid.NewGuid();

        phoneOrder.CreatedOnUtc = DateTime.UtcNow;
        phoneOrder.UpdatedOnUtc = phoneOrder.CreatedOnUtc;

        await _phoneOrderRepository.InsertAsync(phoneOrder);
        await ClearOpenPhoneOrdersStaticCacheAsync();
    }

    /// <summary>
    /// Updates the phone order.
    /// </summary>
    /// <param name="phoneOrder">The phone order.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task UpdatePhoneOrderAsync(PhoneOrder phoneOrder)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);

        phoneOrder.UpdatedOnUtc = DateTime.UtcNow;

        await _phoneOrderRepository.UpdateAsync(phoneOrder);
        await ClearOpenPhoneOrdersStaticCacheAsync();
    }

    /// <summary>
    /// Deletes the phone order.
    /// </summary>
    /// <param name="phoneOrder">The phone order.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task DeletePhoneOrderAsync(PhoneOrder phoneOrder)
    {
        ArgumentNullException.ThrowIfNull(phoneOrder);

        await _phoneOrderRepository.DeleteAsync(phoneOrder);
        await ClearOpenPhoneOrdersStaticCacheAsync();
    }
    #endregion
    #region Item price overrides

    /// <summary>
    /// Gets a SHA-256 fingerprint of a cart item's identifying data (<c>Quantity, ProductId, RentalStart,
    /// RentalEnd, AttributesXml</c>), used to verify that a price override still matches the cart item.
    /// </summary>
    /// <param name="shoppingCartItem">The shopping cart item.</param>
    /// <param name="quantity">The quantity to fingerprint; overrides the cart item's quantity when provided.</param>
    /// <returns>The uppercase hexadecimal SHA-256 hash.</returns>
    public static string GetFingerprint(ShoppingCartItem shoppingCartItem, int? quantity = null)
    {
        ArgumentNullException.ThrowIfNull(shoppingCartItem);

        const string separator = "|";

        var rawData = string.Join(separator, new[]
        {
            (quantity ?? shoppingCartItem.Quantity).ToString(System.Globalization.CultureInfo.InvariantCulture),
            shoppingCartItem.ProductId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            shoppingCartItem.RentalStartDateUtc?.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            shoppingCartItem.RentalEndDateUtc?.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            shoppingCartItem.AttributesXml ?? string.Empty
        });

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(rawData));

        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Gets all per-cart-item price overrides, keyed by cart item identifier. Backed by a static cache;
    /// invalidated by every mutation.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the overrides, keyed by cart item identifier.</returns>
    public async Task<IDictionary<int, PhoneOrderPriceOverride>> GetAllPriceOverridesAsync()
    {
        return await _staticCacheManager.GetAsync(_staticCacheManager.PrepareKeyForDefaultCache(PhoneAndManualOrdersDefaults.PriceOverridesCacheKey), async () =>
        {
            var overrides = await _itemPriceRepository.Table.ToListAsync();

            return overrides
                .GroupBy(r => r.ShoppingCartItemId)
                .ToDictionary(g => g.Key, g =>
                {
                    // The latest record is the one with the highest Id.
                    var latest = g.OrderByDescending(r => r.Id).First();

                    return new PhoneOrderPriceOverride
                    {
                        UnitPrice = latest.UnitPrice,
                        Fingerprint = latest.Fingerprint
                    };
                });
        });
    }

    /// <summary>
    /// Gets the vendor-entered unit price for a shopping cart item, or <c>null</c> when none applies.
    /// </summary>
    /// <param name="shoppingCartItem">The shopping cart item.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the vendor-entered unit price, or <c>null</c>.</returns>
    /// <remarks>
    /// Returns the vendor-entered unit price for the cart item, or <c>null</c> when none applies.
    /// An override applies only while the buyer is signed in by phone and the cart item has not
    /// been changed since it was entered (matching fingerprint).
    /// </remarks>
    public async Task<decimal?> GetPriceOverrideAsync(ShoppingCartItem? shoppingCartItem)
    {
        if (shoppingCartItem == null || shoppingCartItem.Id <= 0)
            return null;

        var overrides = await GetAllPriceOverridesAsync();
        if (overrides.Count == 0 || !overrides.TryGetValue(shoppingCartItem.Id, out var priceOverride))
            return null;

        if (!string.Equals(priceOverride.Fingerprint, GetFingerprint(shoppingCartItem), StringComparison.OrdinalIgnoreCase))
            return null;

        if (!await IsPhoneOrderActiveAsync(shoppingCartItem.CustomerId, shoppingCartItem.StoreId))
            return null;

        return priceOverride.UnitPrice;
    }

    /// <summary>
    /// Sets (inserts or updates) the vendor-entered unit price for a cart item, deleting any redundant records.
    /// </summary>
    /// <param name="shoppingCartItem">The shopping cart item.</param>
    /// <param name="unitPrice">The unit price.</param>
    /// <param name="quantity">The quantity to fingerprint; overrides the cart item's quantity when provided.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <remarks>
    /// <paramref name="quantity"/> is needed because a price is entered before the shopping cart item exists,
    /// so the cart item's own quantity may not yet be final; it defines what the fingerprint must match.
    /// </remarks>
    public async Task SetPriceOverrideAsync(ShoppingCartItem shoppingCartItem, decimal unitPrice, int? quantity = null)
    {
        ArgumentNullException.ThrowIfNull(shoppingCartItem);

        if (unitPrice < decimal.Zero)
            unitPrice = decimal.Zero;

        var existing = await _itemPriceRepository.Table
            .Where(r => r.ShoppingCartItemId == shoppingCartItem.Id)
            .ToListAsync();

        var fingerprint = GetFingerprint(shoppingCartItem, quantity);
        var first = existing.FirstOrDefault();

        if (first == null)
        {
            await _itemPriceRepository.InsertAsync(new PhoneOrderItemPrice
            {
                ShoppingCartItemId = shoppingCartItem.Id,
                CustomerId = shoppingCartItem.CustomerId,
                UnitPrice = unitPrice,
                Fingerprint = fingerprint,
                CreatedOnUtc = DateTime.UtcNow
            });
        }
        else
        {
            first.UnitPrice = unitPrice;
            first.Fingerprint = fingerprint;
            await _itemPriceRepository.UpdateAsync(first);

            // Remove any redundant duplicate records.
            if (existing.Count > 1)
                await _itemPriceRepository.DeleteAsync(existing.Skip(1).ToList());
        }

        await ClearPriceOverridesStaticCacheAsync();
    }

    /// <summary>
    /// Synchronizes the unit price override to the cart item's current fingerprint, if it exists.
    /// Used when a quantity is updated directly on the cart item.
    /// </summary>
    /// <param name="shoppingCartItem">The shopping cart item.</param>
    /// <param name="quantity">The quantity to fingerprint; overrides the cart item's quantity when provided.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task SyncPriceOverrideAsync(ShoppingCartItem? shoppingCartItem, int? quantity = null)
    {
        ArgumentNullException.ThrowIfNull(shoppingCartItem);

        var overrides = await GetAllPriceOverridesAsync();
        if (!overrides.TryGetValue(shoppingCartItem.Id, out var priceOverride))
            return;

        await SetPriceOverrideAsync(shoppingCartItem, priceOverride.UnitPrice, quantity);
    }

    /// <summary>
    /// Removes the price override for a single shopping cart item.
    /// </summary>
    /// <param name="shoppingCartItemId">The shopping cart item identifier.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task RemovePriceOverrideAsync(int shoppingCartItemId)
    {
        await RemovePriceOverridesAsync(new[] { shoppingCartItemId });
    }

    /// <summary>
    /// Removes the price overrides for several shopping cart items.
    /// </summary>
    /// <param name="shoppingCartItemIds">The shopping cart item identifiers.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task RemovePriceOverridesAsync(IEnumerable<int> shoppingCartItemIds)
    {
        var ids = shoppingCartItemIds?.Where(id => id > 0).Distinct().ToList() ?? new List<int>();
        if (!ids.Any())
            return;

        var records = await _itemPriceRepository.Table
            .Where(r => ids.Contains(r.ShoppingCartItemId))
            .ToListAsync();

        if (records.Any())
        {
            await _itemPriceRepository.DeleteAsync(records);
            await ClearPriceOverridesStaticCacheAsync();
        }
    }

    /// <summary>
    /// Removes the price overrides of a customer's cart items, optionally limited to cart items outside a store.
    /// Used when another customer signs in on a phone terminal.
    /// </summary>
    /// <param name="customerId">The customer identifier.</param>
    /// <param name="storeId">Cart items of other stores are kept unless carts are shared between stores.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task RemovePriceOverridesByCustomerAsync(int customerId, int storeId)
    {
        var records = await _itemPriceRepository.Table.Where(r => r.CustomerId == customerId).ToListAsync();
        if (!records.Any())
            return;

        if (!_shoppingCartSettings.CartsSharedBetweenStores)
        {
            var otherStoreItemIds = await _shoppingCartItemRepository.Table
                .Where(sci => sci.CustomerId == customerId && sci.StoreId != storeId)
                .Select(sci => sci.Id)
                .ToListAsync();

            records = records.Where(r => !otherStoreItemIds.Contains(r.ShoppingCartItemId)).ToList();
        }

        if (records.Any())
        {
            await _itemPriceRepository.DeleteAsync(records);
            await ClearPriceOverridesStaticCacheAsync();
        }
    }

    #endregion
    #endregion
}
