/*
 * Holds a stack of height slices, each a path of samples, and returns the path for a given local
 * height. TryGetSamplesAtLocalHeight clamps heights at or below the first slice and above the last
 * valid slice. It returns a slice directly when the height matches within a small tolerance, and
 * otherwise blends the two valid slices around the height through TryInterpolate. Slices that are
 * null or have fewer than two samples are skipped by way of IsValidSlice. The caller owns the
 * interpolation buffer, which is reused across calls.
 */
using System;
using static ProductCreator.Runtime.Shared.Components.ClipOnTarget;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerClipOnHeightProfile : MonoBehaviour
    {
        /// <summary>
        /// Tolerance for every height comparison, so heights within this distance of a slice count
        /// as that slice.
        /// </summary>
        private const float HeightEpsilon = 0.0001f;

        [Serializable]
        public sealed class HeightSlice
        {
            public float height;
            public PathSample[] pathSamples;
        }

        public HeightSlice[] slices;

        public bool HasProfile => slices != null && slices.Length > 0;

        /// <summary>
        /// The returned array is either a slice's own array or the caller's buffer, which the next
        /// interpolating call overwrites.
        /// </summary>
        public bool TryGetSamplesAtLocalHeight(float localHeight, ref PathSample[] interpolationBuffer, out PathSample[] samples)
        {
            samples = null;
            if (slices == null || slices.Length == 0)
                return false;

            var firstSlice = slices[0];
            // An invalid first slice fails the whole lookup, even when later slices are valid.
            if (!IsValidSlice(firstSlice))
                return false;

            if (localHeight <= firstSlice.height + HeightEpsilon)
            {
                samples = firstSlice.pathSamples;
                return true;
            }

            // The scan expects ascending heights: it stops at the first valid slice at or above
            // the height.
            for (var i = 1; i < slices.Length; i++)
            {
                var nextSlice = slices[i];
                if (!IsValidSlice(nextSlice))
                    continue;
                if (localHeight > nextSlice.height + HeightEpsilon)
                    continue;

                if (Mathf.Abs(localHeight - nextSlice.height) <= HeightEpsilon)
                {
                    samples = nextSlice.pathSamples;
                    return true;
                }

                // For example, with slices at 0, 1 and 2 and a height of 1.5, the scan stops at
                // index 2 and steps back to the slice at 1.
                var previousSlice = FindPreviousValidSlice(i - 1);
                if (!IsValidSlice(previousSlice))
                {
                    samples = nextSlice.pathSamples;
                    return true;
                }

                if (Mathf.Abs(localHeight - previousSlice.height) <= HeightEpsilon)
                {
                    samples = previousSlice.pathSamples;
                    return true;
                }

                return TryInterpolate(previousSlice, nextSlice, localHeight, ref interpolationBuffer, out samples);
            }

            // Reached when the height lies above every valid slice, so the topmost valid slice is
            // used.
            var lastSlice = FindPreviousValidSlice(slices.Length - 1);
            if (!IsValidSlice(lastSlice))
                return false;

            samples = lastSlice.pathSamples;
            return true;
        }

        private HeightSlice FindPreviousValidSlice(int startIndex)
        {
            // Mathf.Min keeps the start index inside the array.
            for (var i = Mathf.Min(startIndex, slices.Length - 1); i >= 0; i--)
            {
                if (IsValidSlice(slices[i]))
                    return slices[i];
            }

            return null;
        }

        private static bool TryInterpolate(
            HeightSlice previous,
            HeightSlice next,
            float localHeight,
            ref PathSample[] interpolationBuffer,
            out PathSample[] samples)
        {
            samples = null;

            // Paths with different sample counts can't be paired index by index, so the nearer
            // slice is used instead, and a tie goes to the lower one.
            if (previous.pathSamples.Length != next.pathSamples.Length)
            {
                samples = Mathf.Abs(localHeight - previous.height) <= Mathf.Abs(localHeight - next.height)
                    ? previous.pathSamples
                    : next.pathSamples;
                return true;
            }

            // The buffer is reallocated only when its length differs, so repeated calls with equal
            // counts don't allocate.
            if (interpolationBuffer == null || interpolationBuffer.Length != previous.pathSamples.Length)
                interpolationBuffer = new PathSample[previous.pathSamples.Length];

            // For heights 1 and 2 and a local height of 1.25, the blend is 0.25, and InverseLerp
            // clamps it to the range 0 to 1.
            var blend = Mathf.InverseLerp(previous.height, next.height, localHeight);
            for (var i = 0; i < interpolationBuffer.Length; i++)
            {
                var previousSample = previous.pathSamples[i];
                var nextSample = next.pathSamples[i];
                var interpolatedNormal = Vector3.Lerp(previousSample.localNormal, nextSample.localNormal, blend);

                // The blended normal is renormalized, but when opposing normals cancel to near
                // zero the lower slice's normal is kept.
                interpolationBuffer[i] = new PathSample
                {
                    localPosition = Vector3.Lerp(previousSample.localPosition, nextSample.localPosition, blend),
                    localNormal = interpolatedNormal.sqrMagnitude > 0.000001f
                        ? interpolatedNormal.normalized
                        : previousSample.localNormal,
                    normalizedPosition = Mathf.Lerp(
                        previousSample.normalizedPosition,
                        nextSample.normalizedPosition,
                        blend)
                };
            }

            samples = interpolationBuffer;
            return true;
        }

        private static bool IsValidSlice(HeightSlice slice)
        {
            // A path needs at least two samples to count.
            return slice != null && slice.pathSamples != null && slice.pathSamples.Length >= 2;
        }
    }
}
