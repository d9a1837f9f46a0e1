using System;
using System.Threading.Tasks;
using Nop.Core.Domain.Customers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Represents the customer context switcher (WorkContext.CurrentCustomer, IStoreContext.CurrentStore)        
    /// </summary>
    public interface ICustomerContextSwitcher
    {
        /// <summary>
        /// Runs the action with the specified customer
        /// </summary>
        /// <typeparam name="T">The return value type</typeparam>
        /// <param name="customer">Customer</param>
        /// <param name="action">Action to run</param>
        /// <returns>The task result contains the return value</returns>
        Task<T> RunAsAsync<T>(Customer customer, Func<Task<T>> action);

        /// <summary>
        /// Runs the action with the specified customer
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="action">Action to run</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RunAsAsync(Customer customer, Func<Task> action);
    }
}
