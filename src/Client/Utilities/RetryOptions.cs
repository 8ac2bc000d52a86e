/*
 * Fluent options that RetryPolicyManager passes to a configure callback; each setter stores one
 * value and returns the same instance for chaining.
 */
using System;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// When and how often RetryPolicyManager runs an action again.
    /// </summary>
    public class RetryOptions<T>
    {
        /// <summary>
        /// Defaults to never retrying, so an unset condition makes ExecuteAsync run the action
        /// once.
        /// </summary>
        internal Func<T, int, bool> Condition { get; private set; } = (_, _) => false;

        internal int Interval { get; private set; }

        /// <summary>
        /// Defaults to 0, which also allows no retry; with 3, the action runs at most 4 times.
        /// </summary>
        internal int Attempts { get; private set; }

        public RetryOptions<T> RetryWhen(Func<T, int, bool> condition)
        {
            Condition = condition;
            return this;
        }

        public RetryOptions<T> SetRetryInterval(int milliseconds)
        {
            Interval = milliseconds;
            return this;
        }

        public RetryOptions<T> RetryAttempts(int attempts)
        {
            Attempts = attempts;
            return this;
        }
    }
}
