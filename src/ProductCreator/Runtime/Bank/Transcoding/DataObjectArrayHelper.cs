/*
 * Converts a sequence element by element between live objects and bank data objects, in either
 * direction, through a per-element converter. It stops at the first element that does not succeed
 * and passes that element's result back.
 */
using ProductCreator.Runtime.Bank.Data;
using System.Collections.Generic;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    static class DataObjectArrayHelper
    {
        /// <summary>
        /// Signatures for single-element converters; the task is passed by ref so converters work
        /// on the caller's task.
        /// </summary>
        internal delegate TranscodeResult TryTranscodeToBank<T>(
            ref ProductToBankTask task, T inputObject, out DataObject outputObject);

        internal delegate TranscodeResult TryTranscodeFromBank<T>(
            ref BankToProductTask task, DataObject inputObject, out T outputObject);

        internal static TranscodeResult TryTranscodeArrayToBank<T>(
            ref ProductToBankTask task, IEnumerable<T> inputObjects, TryTranscodeToBank<T> singleElementConverter, out DataObject[] outputObjects)
        {
            var output = new List<DataObject>();
            foreach (var io in inputObjects)
            {
                var result = singleElementConverter.Invoke(ref task, io, out var o);
                // Any result other than Success stops the loop, including PartiallySuccess and
                // NoneOfMyBusiness. The outputs converted so far are dropped and the out array is
                // null.
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    outputObjects = null;
                    return result;
                }

                output.Add(o);
            }

            // An empty input gives an empty array and Success.
            outputObjects = output.ToArray();
            return TranscodeResult.Success;
        }

        internal static TranscodeResult TryTranscodeArrayFromBank<T>(
            ref BankToProductTask task, IEnumerable<DataObject> inputObjects, TryTranscodeFromBank<T> singleElementConverter, out T[] outputObjects)
        {
            var output = new List<T>();
            foreach (var io in inputObjects)
            {
                var result = singleElementConverter.Invoke(ref task, io, out var o);
                // Same rule as the to-bank direction: the first non-Success result ends the
                // conversion with a null array.
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    outputObjects = null;
                    return result;
                }

                output.Add(o);
            }

            outputObjects = output.ToArray();
            return TranscodeResult.Success;
        }
    }
}
