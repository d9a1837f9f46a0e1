// Stand-in for the host (nopCommerce): the log, written through Microsoft.Extensions.Logging, and the (unused) customer activity contract. Not the real host.
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task WarningAsync(string message, Exception exception = null, Customer customer = null);
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class Logger : ILogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        public Logger(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Nop");
        }

        private Task LogAsync(LogLevel level, string message, Exception exception, Customer customer)
        {
            _logger.Log(level, exception, "{Message} (customer {CustomerId})", message, customer?.Id);
            return Task.CompletedTask;
        }

        public Task WarningAsync(string message, Exception exception = null, Customer customer = null) =>
            LogAsync(LogLevel.Warning, message, exception, customer);

        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null) =>
            LogAsync(LogLevel.Error, message, exception, customer);
    }

    /// <summary>
    /// Declares no members, unlike nopCommerce's service, which inserts and queries activity log
    /// entries.
    /// </summary>
    public interface ICustomerActivityService
    {
    }

    public class CustomerActivityService : ICustomerActivityService
    {
    }
}
