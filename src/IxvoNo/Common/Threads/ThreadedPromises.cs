using System;
using System.Threading.Tasks;
using IxvoNo.Common.Promises;

namespace IxvoNo.Common.Threads
{
    public static class ThreadedPromises
    {
        /// <summary>Runs the job on a worker thread; the returned promise settles on the main thread, on a later frame, as the job's promise did.</summary>
        public static IPromise InAnotherThread(Func<IPromise> job)
        {
            var result = Deferred.GetFromPool();
            Exception error = null;
            bool completed = false;
            Task.Run(() =>
            {
                try
                {
                    // Fail is added before Always, so error is set before completed turns true and
                    // before the main thread reads it.
                    job().Fail(ex => error = ex).Always(() => completed = true);
                }
                catch (Exception ex)
                {
                    error = ex;
                    completed = true;
                }
            });
            // The condition is polled once per frame on the main thread. If the job's promise
            // never settles, the result stays pending.
            Timers.Timers.WaitForTrue(() => completed).Done(() =>
            {
                if (error == null) result.Resolve();
                else result.Reject(error);
            });
            return result;
        }
    }
}
