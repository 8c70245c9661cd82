/*
 * Checks that Deferred promises settle synchronously. Callbacks wait until settlement and then run
 * in the order they were added, and a callback added afterwards runs at once. Then skips its
 * continuation on rejection and passes the error on. All resolves only once every input has
 * resolved, and rejects with a failing input's error.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using Xunit;

namespace IxvoNo.Tests
{
    public class PromiseTests
    {
        [Fact]
        public void CallbacksRunInOrderAndAtOnceWhenSettled()
        {
            var calls = new List<string>();
            var deferred = Deferred<int>.GetFromPool();
            deferred.Always(() => calls.Add("always")).Done(x => calls.Add("done " + x)).Fail(ex => calls.Add("fail"));
            Assert.Empty(calls);

            deferred.Resolve(5);
            deferred.Done(x => calls.Add("late " + x));
            Assert.Equal(new[] { "always", "done 5", "late 5" }, calls);
        }

        [Fact]
        public void ThenAndAllPassOnFailures()
        {
            var error = new InvalidOperationException();
            Exception seen = null;
            bool nextRan = false;
            Deferred.Rejected(error).Then(() => { nextRan = true; return Deferred.Resolved(); }).Fail(ex => seen = ex);
            Assert.Same(error, seen);
            Assert.False(nextRan);

            var pending = Deferred.GetFromPool();
            bool allDone = false;
            Deferred.All(Deferred.Resolved(), pending).Done(() => allDone = true);
            Assert.False(allDone);
            // Resolving pending inside a Then completes All immediately, with no frame or loop
            // needed.
            Deferred.Resolved().Then(() => pending.Resolve());
            Assert.True(allDone);

            seen = null;
            Deferred.All(Deferred.Resolved(), Deferred.Rejected(error)).Fail(ex => seen = ex);
            Assert.Same(error, seen);
        }
    }
}
