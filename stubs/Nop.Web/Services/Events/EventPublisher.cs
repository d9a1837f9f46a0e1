// Stand-in for the host (nopCommerce): event consumers and the publisher that calls them. Not the real host.
using Nop.Services.Plugins;

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EventPublisher : IEventPublisher
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IHttpContextAccessor httpContextAccessor, IServiceProvider serviceProvider)
        {
            _httpContextAccessor = httpContextAccessor;
            _serviceProvider = serviceProvider;
        }

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var services = _httpContextAccessor.HttpContext?.RequestServices ?? _serviceProvider;
            // An exception from a consumer escapes here and skips the rest, whereas nopCommerce
            // logs it and calls the remaining consumers.
            foreach (var consumer in services.GetServices<IConsumer<TEvent>>().Where(c => !PluginRegistry.IsUninstalled(c.GetType())))
                await consumer.HandleEventAsync(@event);
        }
    }
}
