/*
 * Flattens an exception into itself and everything it wraps (inner exceptions and the
 * members of aggregate exceptions), so a check can look for a cause at any depth.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.MapView.Core
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Returns the exception followed by all exceptions it wraps, depth first.
        /// </summary>
        public static IEnumerable<Exception> InnerExceptions(this Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            var pending = new Stack<Exception>();
            pending.Push(exception);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                yield return current;

                if (current is AggregateException aggregate)
                {
                    for (int i = aggregate.InnerExceptions.Count - 1; i >= 0; i--)
                    {
                        pending.Push(aggregate.InnerExceptions[i]);
                    }
                }
                else if (current.InnerException != null)
                {
                    pending.Push(current.InnerException);
                }
            }
        }
    }
}
