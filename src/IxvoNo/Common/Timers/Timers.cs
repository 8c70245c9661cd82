/*
 * Turns Unity waits into promises. Each public wait wraps a small coroutine, and WaitForCoroutine
 * runs it on one hidden behaviour, created the first time it is needed. A pooled Deferred is
 * resolved once the coroutine has finished. These promises are only ever resolved, never rejected,
 * and they settle on the main thread.
 */
using System;
using System.Collections;
using IxvoNo.Common.Promises;
using UnityEngine;

namespace IxvoNo.Common.Timers
{
    /// <summary>Promises that settle on a later frame, run by a hidden behaviour's coroutines.</summary>
    public static class Timers
    {
        private class Runner : MonoBehaviour { }

        private static Runner runner;

        private static Runner GetRunner()
        {
            // Unity's overloaded bool test is also false after the object has been destroyed, for
            // example when the scene changes, so a new runner is made then.
            if (!runner) runner = new GameObject("Timers").AddComponent<Runner>();
            return runner;
        }

        public static IPromise Wait(float seconds) => WaitForCoroutine(WaitRoutine(seconds));

        /// <summary>Waits real seconds, whatever the time scale.</summary>
        public static IPromise WaitUnscaled(float seconds) => WaitForCoroutine(WaitUnscaledRoutine(seconds));

        public static IPromise WaitOneFrame() => WaitForCoroutine(WaitFrameRoutine());

        public static IPromise WaitForTrue(Func<bool> condition) => WaitForCoroutine(WaitUntilTrue(condition));

        public static IPromise WaitForCoroutine(IEnumerator routine)
        {
            var result = Deferred.GetFromPool();
            GetRunner().StartCoroutine(RunToEnd(routine, result));
            return result;
        }

        private static IEnumerator RunToEnd(IEnumerator routine, Deferred result)
        {
            // Yielding an IEnumerator makes Unity run it as a nested coroutine and wait here until
            // it ends.
            yield return routine;
            result.Resolve();
        }

        private static IEnumerator WaitRoutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        private static IEnumerator WaitUnscaledRoutine(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
        }

        private static IEnumerator WaitFrameRoutine()
        {
            yield return null;
        }

        /// <summary>
        /// The condition is checked once per frame on the main thread until it returns true.
        /// </summary>
        private static IEnumerator WaitUntilTrue(Func<bool> condition)
        {
            while (!condition()) yield return null;
        }
    }
}
