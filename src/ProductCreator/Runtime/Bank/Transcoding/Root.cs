/*
 * Drives both transcoding directions. It binds every static non-public method in this assembly
 * that carries the direction's marker attribute to a delegate. It then calls all of them once per
 * pass, on the same task, until a pass aggregates to NoneOfMyBusiness or an error. The task's
 * queues are the shared state. Each transcoder drains what it can, and a pass that changes nothing
 * ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    static class Root
    {
        internal static bool TryTranscodeBankToProduct(ref BankToProductTask task)
        {
            return TryTranscode<BankToProductAttribute, BankToProductTask>(ref task);
        }

        internal static bool TryTranscodeProductToBank(ref ProductToBankTask task)
        {
            return TryTranscode<ProductToBankAttribute, ProductToBankTask>(ref task);
        }

        /// <summary>
        /// Returns true only if no exception was set, either by a bind failure, an error result or
        /// leftover queue items.
        /// </summary>
        static bool TryTranscode<A, T>(ref T task) where A : Attribute where T : TranscodeTaskBase
        {
            var transcodeMethods = new List<TranscodeDelegate<T>>();
            foreach (var methodInfo in GetAllMethodsWithAttribute<A>())
            {
                try
                {
                    // throwOnBindFailure is true, so a tagged method whose signature does not fit
                    // the delegate throws, and the run fails before any transcoding.
                    transcodeMethods.Add((TranscodeDelegate<T>)Delegate.CreateDelegate(typeof(TranscodeDelegate<T>), methodInfo, true));
                }
                catch (Exception e)
                {
                    task.exception = e;
                    return false;
                }
            }

            // Example: pass one, the GameObject transcoder returns Success and the others return
            // NoneOfMyBusiness, which aggregates to PartiallySuccess, so the loop goes on. Pass
            // two, all queues are empty, every transcoder returns NoneOfMyBusiness, and the loop
            // ends.
            while (true)
            {
                var resultAggregator = new TranscodeResultAggregator();
                foreach (var transcodeMethod in transcodeMethods)
                {
                    resultAggregator.AddResult(transcodeMethod.Invoke(ref task));
                }
                var aggregatedResult = resultAggregator.GetAggregatedResult();
                switch (aggregatedResult.type)
                {
                    case TranscodeResult.ResultType.Success:
                    case TranscodeResult.ResultType.PartiallySuccess:
                        continue;
                    // This only arrives when no transcoder succeeded in the pass, since any
                    // success outranks it in the aggregator. A missing reference with no progress
                    // elsewhere ends the run.
                    case TranscodeResult.ResultType.RequiredReferencesNotReadyYet:
                        task.exception = new Exception("RequiredReferencesNotReadyYet: " + aggregatedResult.details);
                        return false;
                    case TranscodeResult.ResultType.NotSupported:
                        task.exception = new Exception("NotSupported: " + aggregatedResult.details);
                        return false;
                    // Leaves the switch; the break after it then leaves the loop.
                    case TranscodeResult.ResultType.NoneOfMyBusiness:
                        break;
                }
                break;
            }
            
            // Items left in a queue mean no transcoder took them, and they become the run's error.
            task.GenerateExceptionIfNotCompleted();
            return task.exception == null;
        }

        static IEnumerable<MethodInfo> GetAllMethodsWithAttribute<T>() where T : Attribute
        {
            foreach (var type in typeof(Root).Assembly.GetTypes())
            {
                // Only static non-public methods are scanned, so a public transcoder is never
                // found. Order follows what reflection returns.
                foreach (var methodInfo in type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    if (methodInfo.AttributeExists<T>())
                    {
                        yield return methodInfo;
                    }
                }
            }
        }
    }
}
