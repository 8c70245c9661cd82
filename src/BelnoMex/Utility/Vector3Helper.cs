// Line-segment geometry for snapping two bars: where two crossing bars meet, and how far two parallel bars overlap.
using UnityExtensions.Extensions;
using UnityEngine;

namespace BelnoMex.Utility
{
    public static class Vector3Helper
    {
        public struct LinesIntersection
        {
            public Vector3 line1point;
            public Vector3 line2point;
        }

        public struct LinesOverlappingResult
        {
            public bool overlappingLengthIsZero;
            public Vector3 line1overlappingRangeStart;
            public Vector3 line1overlappingRangeEnd;
            public Vector3 line2overlappingRangeStart;
        }

        /// <summary>The nearest points of two segments that cross (in 3D: pass each other); null when they are parallel or pass beside each other's ends.</summary>
        public static LinesIntersection? GetLinesIntersection(Vector3 line1Start, Vector3 line1End, Vector3 line2Start, Vector3 line2End)
        {
            // d1 and d2 are the segment directions unnormalised, so s and t below come out as
            // fractions of each segment: 0 at its start, 1 at its end.
            Vector3 d1 = line1End - line1Start;
            Vector3 d2 = line2End - line2Start;
            Vector3 w = line1Start - line2Start;

            float a = Vector3.Dot(d1, d1);
            float b = Vector3.Dot(d1, d2);
            float c = Vector3.Dot(d2, d2);
            float d = Vector3.Dot(d1, w);
            float e = Vector3.Dot(d2, w);
            // Equals the squared length of the cross product of d1 and d2, so it is zero exactly
            // when the segments are parallel.
            float denominator = a * c - b * b;

            // Scaled by a*c so the test checks the angle, not the lengths: it rejects angles whose
            // squared sine is at most 1e-6, about 0.057 degrees. A zero-length segment gives 0 <=
            // 0 and also returns null.
            if (denominator <= 1e-6f * a * c)
                return null;

            float s = (b * e - c * d) / denominator;
            float t = (a * e - b * d) / denominator;

            // The nearest points are not clamped, so a nearest point beyond either end rejects the
            // pair.
            if (s < 0f || s > 1f || t < 0f || t > 1f)
                return null;

            return new LinesIntersection
            {
                line1point = line1Start + d1 * s,
                line2point = line2Start + d2 * t
            };
        }

        /// <summary>The part of line 1 that line 2 lies alongside, and the point of line 2 next to its start; when they do not overlap, the nearest ends.</summary>
        public static LinesOverlappingResult GetLinesOverlapping(Vector3 line1Start, Vector3 line1End, Vector3 line2Start, Vector3 line2End)
        {
            Vector3 d1 = line1End - line1Start;
            float sqrLength = d1.sqrMagnitude;

            float t2Start = sqrLength > 0f ? Vector3.Dot(line2Start - line1Start, d1) / sqrLength : 0f;
            float t2End = sqrLength > 0f ? Vector3.Dot(line2End - line1Start, d1) / sqrLength : 0f;
            float from = Mathf.Max(0f, Mathf.Min(t2Start, t2End));
            float to = Mathf.Min(1f, Mathf.Max(t2Start, t2End));

            var result = new LinesOverlappingResult { overlappingLengthIsZero = (to - from) * Mathf.Sqrt(sqrLength) <= 1e-4f };
            if (result.overlappingLengthIsZero)
                from = to = Mathf.Max(t2Start, t2End) < 0f ? 0f : Mathf.Min(t2Start, t2End) > 1f ? 1f : from;

            result.line1overlappingRangeStart = line1Start + d1 * from;
            result.line1overlappingRangeEnd = line1Start + d1 * to;
            result.line2overlappingRangeStart = result.line1overlappingRangeStart.GetClosestPointOnLine(line2Start, line2End);
            return result;
        }
    }
}
