using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Stores;
using Nop.Web.Framework;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Infrastructure
{
    /// <summary>
    /// Represents a PhoneOrderStoreContext
    /// </summary>
    public class PhoneOrderStoreContext : WebStoreContext
    {
        #region Fields

        /// <summary>
        /// Stores the "MemberwiseClone" method of the <see cref="object"/> type
        /// </summary>
        private static readonly MethodInfo _memberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;
        private readonly IStoreService _storeService;

        private bool _storeWasLoaded;
        private Store? _cachedStore;

        #endregion

        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="genericAttributeService">Generic attribute service</param>
        /// <param name="httpContextAccessor">HTTP context accessor</param>
        /// <param name="storeRepository">Store repository</param>
        /// <param name="storeService">Store service</param>
        public PhoneOrderStoreContext(IGenericAttributeService genericAttributeService,
            IHttpContextAccessor httpContextAccessor,
            IRepository<Store> storeRepository,
            IStoreService storeService) : base(genericAttributeService, httpContextAccessor, storeRepository, storeService)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeRepository = storeRepository;
            _storeService = storeService;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Returns the current store identifier
        /// </summary>
        /// <returns>Current store identifier</returns>
        private int GetCurrentStoreId()
        {
            var request = _httpContextAccessor.HttpContext?.Request;

            if (request?.Path.StartsWithSegments(PhoneAndManualOrdersDefaults.AdminPathPrefix, StringComparison.OrdinalIgnoreCase) != true
                || !int.TryParse(request.Query[PhoneAndManualOrdersDefaults.StoreIdQueryParameter].FirstOrDefault(), out int storeId)
                || storeId <= 0)
                return 0;

            return storeId;
        }

        /// <summary>
        /// Tries to get a clone of the <paramref name="store"/> entity with the SSL setting of the current store
        /// </summary>
        /// <param name="store">(nop) Store</param>
        /// <param name="currentStore">Current store</param>
        /// <returns>The (nop) Store or its clone if required; otherwise, <see langword="null"/></returns>
        private static Store? TryGetCleanClone(Store? store, Store currentStore)
        {
            if (store is null || store.Id == currentStore.Id)
                return null;

            if (store.SslEnabled == currentStore.SslEnabled)
                return store;

            var storeClone = (Store)_memberwiseCloneMethod.Invoke(store, default)!;

            storeClone.SslEnabled = currentStore.SslEnabled;

            return storeClone;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the current store
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains the store</returns>
        public override async Task<Store> GetCurrentStoreAsync()
        {
            var currentStore = await base.GetCurrentStoreAsync();
            var storeOfAddress = currentStore;

            if (!_storeWasLoaded)
            {
                int storeId;

                if ((storeId = GetCurrentStoreId()) > 0 && storeId != storeOfAddress.Id)
                {
                    currentStore = await _storeService.GetStoreByIdAsync(storeId);

                    _cachedStore = TryGetCleanClone(currentStore, storeOfAddress);
                }

                _storeWasLoaded = true;
            }

            return _cachedStore ?? storeOfAddress;
        }

        /// <summary>
        /// Gets the current store
        /// </summary>
        /// <returns>The store</returns>
        public override Store GetCurrentStore()
        {
            var currentStore = base.GetCurrentStore();

            if (!_storeWasLoaded)
            {
                int storeId;

                if ((storeId = GetCurrentStoreId()) > 0 && storeId != currentStore.Id)
                {
                    var requestedStore = _storeRepository.GetAll(query => query.OrderBy(store => store.DisplayOrder).ThenBy(store => store.Id), _ => null)
                        .FirstOrDefault(s => s.Id == storeId);

                    _cachedStore = TryGetCleanClone(requestedStore, currentStore);
                }

                _storeWasLoaded = true;
            }

            return _cachedStore ?? currentStore;
        }

        #endregion
    }
}
