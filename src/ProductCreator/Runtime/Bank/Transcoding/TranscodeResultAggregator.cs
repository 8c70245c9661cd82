/*
 * Collects the results of many steps and reduces them to one, by a fixed priority. A NotSupported
 * result comes first, then partial progress, then success. Next is RequiredReferencesNotReadyYet,
 * and last NoneOfMyBusiness. Transcoders use it per item, and Root uses it per pass.
 */
using System.Collections.Generic;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    class TranscodeResultAggregator
    {
        List<TranscodeResult> results = new List<TranscodeResult>();

        internal void AddResult(TranscodeResult result)
        {
            results.Add(result);
        }

        /// <summary>
        /// Example: results Success, NoneOfMyBusiness give PartiallySuccess. Success,
        /// RequiredReferencesNotReadyYet also give PartiallySuccess. NotSupported with anything
        /// gives the first NotSupported.
        /// </summary>
        internal TranscodeResult GetAggregatedResult()
        {
            var notSupporteds = results.FindAll(x => x.type == TranscodeResult.ResultType.NotSupported);
            if (notSupporteds.Count > 0)
            {
                return notSupporteds[0];
            }
            var partials = results.FindAll(x => x.type == TranscodeResult.ResultType.PartiallySuccess);
            if (partials.Count > 0)
            {
                // Any partial result makes the whole partial, whatever else is in the list.
                return TranscodeResult.PartiallySuccess;
            }
            var successes = results.FindAll(x => x.type == TranscodeResult.ResultType.Success);
            if (successes.Count > 0)
            {
                // An empty list never gets here; with zero successes it falls through.
                if (successes.Count == results.Count)
                {
                    return TranscodeResult.Success;
                }
                return TranscodeResult.PartiallySuccess;
            }
            // Reached only when nothing succeeded; the first such result is returned with its
            // details.
            var requiredReferencesNotReadyYet = results.FindAll(x => x.type == TranscodeResult.ResultType.RequiredReferencesNotReadyYet);
            if (requiredReferencesNotReadyYet.Count > 0)
            {
                return requiredReferencesNotReadyYet[0];
            }
            
            var noneOfMyBusinesses = results.FindAll(x => x.type == TranscodeResult.ResultType.NoneOfMyBusiness);
            // An empty list gives 0 == 0, so no results aggregates to NoneOfMyBusiness. This is
            // how a transcoder with an empty queue reports that it had nothing to do.
            if (noneOfMyBusinesses.Count == results.Count)
            {
                return TranscodeResult.NoneOfMyBusiness;
            }
            // Reached only when some result has a kind outside the enum's names, such as a default
            // struct.
            throw new System.InvalidOperationException($"totalCount={results.Count}, noneOfMyBusinessCount={noneOfMyBusinesses.Count}");
        }

        public override string ToString()
        {
            return $"AggregatedResult: total={results.Count}";
        }
    }
}
