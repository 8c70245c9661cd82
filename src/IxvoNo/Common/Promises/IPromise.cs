/*
 * The callback contract shared by every deferred: Done, Fail and Always register handlers and
 * return a promise for chaining, and Then sequences a further step. IPromise<T> adds a Done that
 * receives the value and returns typed promises.
 */
using System;

namespace IxvoNo.Common.Promises
{
    public interface IPromise
    {
        IPromise Done(Action callback);
        IPromise Fail(Action<Exception> callback);
        IPromise Fail(Action callback);
        IPromise Always(Action callback);
        IPromise Then(Func<IPromise> next);
    }

    public interface IPromise<T> : IPromise
    {
        IPromise<T> Done(Action<T> callback);
        new IPromise<T> Done(Action callback);
        new IPromise<T> Fail(Action<Exception> callback);
        new IPromise<T> Fail(Action callback);
        new IPromise<T> Always(Action callback);
    }
}
