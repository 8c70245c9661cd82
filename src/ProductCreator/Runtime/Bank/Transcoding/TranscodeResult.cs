/*
 * Outcome of one transcoding step: a kind plus an optional message. Error kinds carry details and
 * the other kinds leave details null. Transcoders return these per item, and
 * TranscodeResultAggregator and Root rank them to decide whether to run another pass.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    struct TranscodeResult
    {
        internal enum ResultType : byte
        {
            /// <summary>
            /// Values are grouped by tens: successes in the 10s, errors in the 20s and the neutral
            /// result in the 30s. Zero is not a named value, so a default struct has no valid kind.
            /// </summary>
            Success = 10,
            // AggregatedResult only
            PartiallySuccess = 12,
            // Not supported results are valid errors - no point to retry
            RequiredReferencesNotReadyYet = 20,
            NotSupported = 21,
            // Not a "Success", but it's not an error either.
            NoneOfMyBusiness = 30
        }

        internal ResultType type;
        /// <summary>
        /// Null except for the two error kinds, which hold a message Root puts into its exception.
        /// </summary>
        internal string details;

        /// <summary>
        /// These properties build a new value on each access.
        /// </summary>
        internal static TranscodeResult Success => CreateSuccess();
        internal static TranscodeResult PartiallySuccess => CreatePartiallySuccess();
        internal static TranscodeResult NoneOfMyBusiness => CreateNoneOfMyBusiness();

        internal static TranscodeResult CreateSuccess()
        {
            TranscodeResult sr;
            sr.type = ResultType.Success;
            sr.details = null;
            return sr;
        }

        internal static TranscodeResult CreatePartiallySuccess()
        {
            TranscodeResult sr;
            sr.type = ResultType.PartiallySuccess;
            sr.details = null;
            return sr;
        }

        internal static TranscodeResult CreateRequiredReferencesNotReadyYet(string details)
        {
            TranscodeResult sr;
            sr.type = ResultType.RequiredReferencesNotReadyYet;
            sr.details = details;
            return sr;
        }

        internal static TranscodeResult CreateNotSupported(string details)
        {
            TranscodeResult sr;
            sr.type = ResultType.NotSupported;
            sr.details = details;
            return sr;
        }

        internal static TranscodeResult CreateNoneOfMyBusiness()
        {
            TranscodeResult sr;
            sr.type = ResultType.NoneOfMyBusiness;
            sr.details = null;
            return sr;
        }
    }
}
