/*
 * The engine under every deferred. It keeps pending callbacks together with the outcome each waits
 * for, stores the value or error on the first settle and ignores any later one, then runs the
 * queued callbacks. A callback whose kind does not match the outcome is skipped. An exception from
 * any callback is logged through Collector, and the remaining callbacks still run.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Common.Promises
{
    /// <summary>
    /// The state behind a deferred: pending until resolved or rejected once; callbacks run in the order
    /// they were added, and at once when added after the promise settled.
    /// </summary>
    public sealed class PromiseState<T>
    {
        /// <summary>
        /// Settled callbacks run on either outcome; Resolved and Rejected callbacks run only on
        /// their own.
        /// </summary>
        private enum Kind : byte { Resolved, Rejected, Settled }

        private readonly List<(Kind kind, Delegate callback)> callbacks = new List<(Kind, Delegate)>();
        private bool settled;
        private bool rejected;
        private T value;
        private Exception error;

        public bool IsPending => settled == false;

        public void OnResolved(Action<T> callback) => Add(Kind.Resolved, callback);
        public void OnRejected(Action<Exception> callback) => Add(Kind.Rejected, callback);
        public void OnSettled(Action callback) => Add(Kind.Settled, callback);

        public void Resolve(T result)
        {
            if (settled) return;
            value = result;
            Settle(false);
        }

        public void Reject(Exception exception)
        {
            if (settled) return;
            error = exception;
            Settle(true);
        }

        private void Settle(bool asRejected)
        {
            settled = true;
            rejected = asRejected;
            // The list is copied and cleared before running, so a callback that adds another finds
            // the state settled and runs the new one at once instead of changing the list being
            // iterated.
            var toRun = callbacks.ToArray();
            callbacks.Clear();
            foreach (var entry in toRun) Run(entry.kind, entry.callback);
        }

        private void Add(Kind kind, Delegate callback)
        {
            if (settled) Run(kind, callback);
            else callbacks.Add((kind, callback));
        }

        private void Run(Kind kind, Delegate callback)
        {
            try
            {
                if (kind == Kind.Settled) ((Action)callback)();
                else if (kind == Kind.Resolved && rejected == false) ((Action<T>)callback)(value);
                else if (kind == Kind.Rejected && rejected) ((Action<Exception>)callback)(error);
            }
            catch (Exception ex)
            {
                LogHelper.Collector.LogException(ex);
            }
        }
    }
}
