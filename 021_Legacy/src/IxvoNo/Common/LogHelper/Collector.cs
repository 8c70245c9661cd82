using System;
using UnityEngine;

namespace IxvoNo.Common.LogHelper
{
    /// <summary>The program's log: each entry goes to Unity's log, prefixed with the type of the object that wrote it.</summary>
    public static class Collector
    {
        public static void LogInfo(object context, string message) => Debug.Log(Format(context, message));
        public static void LogWarning(object context, string message) => Debug.LogWarning(Format(context, message));
        public static void LogError(object context, string message) => Debug.LogError(Format(context, message));
        public static void LogException(Exception exception) => Debug.LogException(exception);

        private static string Format(object context, string message) => context == null ? message : $"[{context.GetType().Name}] {message}";
    }
}
