/*
 * Writes each message to Unity's console and also keeps it in a bounded queue that readers drain
 * one entry at a time with TryRead. Every log call first stores a Record under a lock, then hands
 * the same text to Unity, so the queued copy and the console line match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Common.LogHelper
{
    /// <summary>The program's log: each entry goes to Unity's log, prefixed with the type of the object that wrote it.</summary>
    public static class Collector
    {
        /// <summary>
        /// With 1000 records queued, each new entry first drops the oldest unread one.
        /// </summary>
        private const int KeptRecordsLimit = 1000;
        private static readonly Queue<Record> records = new Queue<Record>();

        public static void LogInfo(object context, string message) => Debug.Log(Keep(Format(context, message), LogType.Log, null));
        public static void LogWarning(object context, string message) => Debug.LogWarning(Keep(Format(context, message), LogType.Warning, null));
        /// <summary>
        /// Only errors record a stack trace here; it starts at the caller of LogError, skipping
        /// this method's own frame, and includes file and line info.
        /// </summary>
        public static void LogError(object context, string message) => Debug.LogError(Keep(Format(context, message), LogType.Error, new System.Diagnostics.StackTrace(1, true).ToString()));
        public static void LogException(Exception exception)
        {
            // A null exception is kept with a null message and an empty stack trace, since Keep
            // turns a null trace into "".
            Keep(exception?.Message, LogType.Exception, exception?.ToString());
            Debug.LogException(exception);
        }

        /// <summary>Takes the oldest entry not read yet (the latest <see cref="KeptRecordsLimit"/> are kept).</summary>
        public static bool TryRead(out Record record)
        {
            // Keep and TryRead lock the same queue, so a read never sees it halfway through an
            // enqueue or dequeue.
            lock (records)
            {
                if (records.Count > 0)
                {
                    record = records.Dequeue();
                    return true;
                }
            }
            // On an empty queue the result is false with a default record whose fields are null.
            record = default;
            return false;
        }

        private static string Keep(string message, LogType logType, string stackTrace)
        {
            lock (records)
            {
                if (records.Count >= KeptRecordsLimit) records.Dequeue();
                records.Enqueue(new Record(message, stackTrace ?? "", logType));
            }
            return message;
        }

        /// <summary>
        /// With a null context the message stays unprefixed; a string context, for example, gives
        /// "[String] text".
        /// </summary>
        private static string Format(object context, string message) => context == null ? message : $"[{context.GetType().Name}] {message}";
    }
}
