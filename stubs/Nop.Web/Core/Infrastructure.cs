// Stand-in for the host (nopCommerce): engine context (service resolution), startup contract and file provider. Not the real host.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Nop.Core.Infrastructure
{
    public static class EngineContext
    {
        /// <summary>
        /// Stays null until Create is called; the host's Current creates the engine itself on first
        /// access.
        /// </summary>
        public static NopEngine Current { get; private set; }

        public static NopEngine Create(IServiceProvider root) => Current = new NopEngine(root);
    }

    public class NopEngine
    {
        private readonly IServiceProvider _root;
        private readonly Lazy<IServiceScope> _fallbackScope;

        public NopEngine(IServiceProvider root)
        {
            _root = root;
            _fallbackScope = new Lazy<IServiceScope>(root.CreateScope);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var services = _root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _fallbackScope.Value.ServiceProvider;
            // Throws for an unregistered type, where the host's engine uses GetService and returns
            // null.
            return services.GetRequiredService(type);
        }
    }

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
    }

    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(IHostEnvironment environment)
        {
            _root = environment.ContentRootPath;
        }

        public string MapPath(string path)
        {
            path = path.TrimStart('~', '/', '\\').Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(_root, path);
        }
    }
}
