/*
 * Promises that producing code settles with Resolve or Reject while consumers register Done, Fail
 * and Always callbacks or chain a next step with Then. Each instance keeps its outcome in a
 * PromiseState, which queues the callbacks and runs them. All joins several promises into one, and
 * Chain backs Then in every deferred kind, starting the next step only after the first one
 * resolves. Each method that adds a callback returns the same instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Common.Promises
{
    public class Deferred : IPromise
    {
        private readonly PromiseState<bool> state = new PromiseState<bool>();

        /// <summary>
        /// Returns a new pending Deferred on each call.
        /// </summary>
        public static Deferred GetFromPool() => new Deferred();

        /// <summary>
        /// Already resolved, so Done and Always callbacks added later run at once.
        /// </summary>
        public static IPromise Resolved()
        {
            var result = new Deferred();
            result.Resolve();
            return result;
        }

        public static IPromise Rejected(Exception exception)
        {
            var result = new Deferred();
            result.Reject(exception);
            return result;
        }

        /// <summary>Resolves when every promise resolved; rejects with the first failure, once all settled.</summary>
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var result = new Deferred();
            var list = new List<IPromise>(promises);
            // Counts the promises not yet settled; it reaches 0 when the last one settles.
            int left = list.Count;
            Exception firstError = null;
            // An empty list resolves at once, since no Always callback would ever fire to settle
            // it.
            if (left == 0) result.Resolve();
            // Fail is added before Always on each promise, so an error is recorded before that
            // promise's countdown. With three promises where the second fails, the result rejects
            // with that error only after the third settles.
            foreach (var promise in list)
                promise.Fail(ex => firstError = firstError ?? ex).Always(() =>
                {
                    // Only the last promise to settle decides the result.
                    if (--left > 0) return;
                    if (firstError == null) result.Resolve();
                    else result.Reject(firstError);
                });
            return result;
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; passing the array directly would bind to this
        /// method again.
        /// </summary>
        public static IPromise All(params IPromise[] promises) => All((IEnumerable<IPromise>)promises);

        public IPromise Resolve()
        {
            state.Resolve(true);
            return this;
        }

        public IPromise Reject(Exception exception)
        {
            state.Reject(exception);
            return this;
        }

        /// <summary>Rejects with no reason given: the failure callbacks get an exception that says so.</summary>
        public IPromise Reject() => Reject(new Exception("Rejected with no reason given"));

        public IPromise Done(Action callback)
        {
            // Wraps the no-argument callback so the state can call it with its value, which is
            // ignored.
            state.OnResolved(_ => callback());
            return this;
        }

        public IPromise Fail(Action<Exception> callback)
        {
            state.OnRejected(callback);
            return this;
        }

        public IPromise Fail(Action callback) => Fail(_ => callback());

        public IPromise Always(Action callback)
        {
            state.OnSettled(callback);
            return this;
        }

        public IPromise Then(Func<IPromise> next) => Chain(this, next);

        /// <summary>
        /// Builds the promise that Then returns. next is called only after first resolves, and the
        /// result then follows the promise next returns. A rejection of first, an exception from
        /// next, or a rejection of the following promise rejects the result, and next is never
        /// called if first rejected.
        /// </summary>
        internal static IPromise Chain(IPromise first, Func<IPromise> next)
        {
            var result = new Deferred();
            first.Done(() =>
            {
                IPromise following;
                // An exception from next rejects the chain instead of reaching PromiseState, which
                // would only log it.
                try { following = next(); }
                catch (Exception ex) { result.Reject(ex); return; }
                following.Done(() => result.Resolve()).Fail(ex => result.Reject(ex));
            }).Fail(ex => result.Reject(ex));
            return result;
        }
    }

    /// <summary>
    /// Same as Deferred, but it resolves with a T that Done(Action&lt;T&gt;) callbacks receive.
    /// </summary>
    public class Deferred<T> : IPromise<T>
    {
        private readonly PromiseState<T> state = new PromiseState<T>();

        /// <summary>
        /// Returns a new pending instance on each call.
        /// </summary>
        public static Deferred<T> GetFromPool() => new Deferred<T>();

        public static IPromise<T> Resolved(T value)
        {
            var result = new Deferred<T>();
            result.Resolve(value);
            return result;
        }

        public static IPromise<T> Rejected(Exception exception)
        {
            var result = new Deferred<T>();
            result.Reject(exception);
            return result;
        }

        public IPromise<T> Resolve(T value)
        {
            state.Resolve(value);
            return this;
        }

        public IPromise<T> Reject(Exception exception)
        {
            state.Reject(exception);
            return this;
        }

        /// <summary>Rejects with no reason given: the failure callbacks get an exception that says so.</summary>
        public IPromise<T> Reject() => Reject(new Exception("Rejected with no reason given"));

        public IPromise<T> Done(Action<T> callback)
        {
            state.OnResolved(callback);
            return this;
        }

        public IPromise<T> Done(Action callback)
        {
            state.OnResolved(_ => callback());
            return this;
        }

        public IPromise<T> Fail(Action<Exception> callback)
        {
            state.OnRejected(callback);
            return this;
        }

        public IPromise<T> Fail(Action callback) => Fail(_ => callback());

        public IPromise<T> Always(Action callback)
        {
            state.OnSettled(callback);
            return this;
        }

        /// <summary>
        /// Then drops the T: the next step gets no value and yields an untyped promise.
        /// </summary>
        public IPromise Then(Func<IPromise> next) => Deferred.Chain(this, next);

        /// <summary>
        /// These explicit IPromise members forward to the typed methods, so code holding only an
        /// IPromise registers on the same state.
        /// </summary>
        IPromise IPromise.Done(Action callback) => Done(callback);
        IPromise IPromise.Fail(Action<Exception> callback) => Fail(callback);
        IPromise IPromise.Fail(Action callback) => Fail(callback);
        IPromise IPromise.Always(Action callback) => Always(callback);
    }
}
