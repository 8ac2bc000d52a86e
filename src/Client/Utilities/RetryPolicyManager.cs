using System;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class RetryPolicyManager
    {
        /// <summary>
        /// Runs the action, and again after the interval while the options ask for it.
        /// </summary>
        /// <returns>The last result.</returns>
        public static async Task<T> ExecuteAsync<T>(Func<T> action, Action<RetryOptions<T>> configure)
        {
            var options = new RetryOptions<T>();
            configure(options);

            T result = action();
            for (int retryCount = 0; retryCount < options.Attempts && options.Condition(result, retryCount); retryCount++)
            {
                await Task.Delay(options.Interval).ConfigureAwait(false);
                result = action();
            }
            return result;
        }
    }
}
