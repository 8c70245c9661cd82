// A promise that resolves with two values (e.g. a dialog's result and the callbacks of the button that gave it).
using System;

namespace IxvoNo.Common.Promises
{
    /// <summary>
    /// Same contract as IPromise&lt;T&gt;, but Done can take both values; the new members keep
    /// chained calls typed as the pair promise.
    /// </summary>
    public interface IPromise<T1, T2> : IPromise
    {
        IPromise<T1, T2> Done(Action<T1, T2> callback);
        new IPromise<T1, T2> Done(Action callback);
        new IPromise<T1, T2> Fail(Action<Exception> callback);
        new IPromise<T1, T2> Fail(Action callback);
        new IPromise<T1, T2> Always(Action callback);
    }

    /// <summary>
    /// Both values are stored as one tuple in the state and unpacked for two-argument Done
    /// callbacks.
    /// </summary>
    public class Deferred<T1, T2> : IPromise<T1, T2>
    {
        private readonly PromiseState<(T1, T2)> state = new PromiseState<(T1, T2)>();

        /// <summary>
        /// Only the first settle counts; later Resolve or Reject calls do nothing, because
        /// PromiseState ignores them.
        /// </summary>
        public IPromise<T1, T2> Resolve(T1 value1, T2 value2)
        {
            state.Resolve((value1, value2));
            return this;
        }

        public IPromise<T1, T2> Reject(Exception exception)
        {
            state.Reject(exception);
            return this;
        }

        public IPromise<T1, T2> Done(Action<T1, T2> callback)
        {
            state.OnResolved(values => callback(values.Item1, values.Item2));
            return this;
        }

        public IPromise<T1, T2> Done(Action callback)
        {
            state.OnResolved(_ => callback());
            return this;
        }

        public IPromise<T1, T2> Fail(Action<Exception> callback)
        {
            state.OnRejected(callback);
            return this;
        }

        public IPromise<T1, T2> Fail(Action callback) => Fail(_ => callback());

        public IPromise<T1, T2> Always(Action callback)
        {
            state.OnSettled(callback);
            return this;
        }

        /// <summary>
        /// Then drops both values and yields an untyped promise, as Deferred&lt;T&gt; does.
        /// </summary>
        public IPromise Then(Func<IPromise> next) => Deferred.Chain(this, next);

        /// <summary>
        /// These explicit members forward to the typed ones, so both views of the promise register
        /// on one state.
        /// </summary>
        IPromise IPromise.Done(Action callback) => Done(callback);
        IPromise IPromise.Fail(Action<Exception> callback) => Fail(callback);
        IPromise IPromise.Fail(Action callback) => Fail(callback);
        IPromise IPromise.Always(Action callback) => Always(callback);
    }
}
