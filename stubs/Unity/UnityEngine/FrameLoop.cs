// Stand-in for Unity's player loop: the host (Player/, or a test) calls RunFrame once a frame. A frame runs
// Start for behaviours that have not started, then Update, then the coroutines that are due, then LateUpdate,
// then OnGUI. An exception in one behaviour is logged and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class FrameLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();

        internal static void DestroyLater(Object target, float at) => pendingDestroys.Add((target, at));
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameSeconds;

        public static void RunFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.Advance((float)(now - lastFrameSeconds), (float)now);
            lastFrameSeconds = now;

            var frame = behaviours.ToArray();
            foreach (var behaviour in frame) if (behaviour.IsRunning) behaviour.StartIfNeeded();
            foreach (var behaviour in frame) if (behaviour.IsUpdating) behaviour.Message("Update");
            foreach (var behaviour in frame) if (behaviour) behaviour.StepCoroutines();
            foreach (var behaviour in frame) if (behaviour.IsUpdating) behaviour.Message("LateUpdate");
            Rendering.RenderPipelineManager.RenderCameras();
            // OnGUI goes out once a frame here; Unity sends it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var behaviour in frame) if (behaviour.IsRunning) behaviour.Message("OnGUI");
            foreach (var pending in pendingDestroys.ToArray())
                if (Time.time >= pending.at)
                {
                    pendingDestroys.Remove(pending);
                    Object.Destroy(pending.target);
                }
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds; false when the time runs out first.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var deadline = clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > deadline) return false;
                RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Counts from the stopwatch's own origin, not from the start of the program as Unity's
        /// does.
        /// </summary>
        public static float realtimeSinceStartup => (float)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency;
        public static int frameCount { get; private set; }

        internal static void Advance(float delta, float now)
        {
            // deltaTime is the raw wall-clock gap, with no time scale and no cap; Unity keeps
            // deltaTime within Time.maximumDeltaTime.
            deltaTime = unscaledDeltaTime = delta;
            time = unscaledTime = now;
            unscaledTimeAsDouble = now;
            frameCount++;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool finished;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }
    }

    public class YieldInstruction { }

    /// <summary>An operation of the engine's; the stand-in's operations complete at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
