// Stand-in for the host (nopCommerce): registers the data layer, settings, events, cache, locker and file provider. Not the real host.
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Events;

namespace Nop.Data
{
    public static class DataRegistration
    {
        public static void Register(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddMemoryCache();
            services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
            services.AddSingleton<ILocker, InProcessLocker>();
            services.AddSingleton<INopFileProvider, NopFileProvider>();
            services.AddScoped<DataConnectionScope>();
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
            services.AddScoped<IEventPublisher, EventPublisher>();
            services.AddScoped<ISettingService, SettingService>();
        }
    }
}
