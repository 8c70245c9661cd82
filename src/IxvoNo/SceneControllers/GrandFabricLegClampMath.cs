// Pure helpers of the GrandFabric leg clamp: head from the clip position, position along the host's width, and which walls may host the clamp.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace IxvoNo.SceneControllers {
    public static class GrandFabricLegClampMath {
        /// <summary>Name prefix of GrandFabric (EGF) wall pieces.</summary>
        public const string GrandFabricPrefix = "egf_";

        /// <summary>Host heights, in metres, that the upright raisers can cover.</summary>
        public const float MinHostHeightMeters = 0.5f;
        public const float MaxHostHeightMeters = 3f;

        /// <summary>
        /// Matches sizes such as "100x250" or "1,2 X 2,5"; group 2 is the second figure.
        /// </summary>
        private static readonly Regex SizePattern = new Regex(@"(\d+(?:[.,]\d+)?)\s*x\s*(\d+(?:[.,]\d+)?)", RegexOptions.IgnoreCase);
        /// <summary>
        /// The lookahead keeps the unit from being the start of a longer word, so "3max" yields no
        /// height while "3m_" yields 3 m.
        /// </summary>
        private static readonly Regex HeightWithUnitPattern = new Regex(@"(\d+(?:[.,]\d+)?)\s*(mm|cm|m)(?![a-z])", RegexOptions.IgnoreCase);

        /// <summary>The head for a position along the wall (0 = one end, 1 = the other): Left up to leftZoneMax, Right from rightZoneMin, Middle between (and when unknown).</summary>
        public static GrandFabricLegClampHead ResolveHeadFromNormalizedPosition(float normalizedPosition, float leftZoneMax, float rightZoneMin) {
            if (float.IsNaN(normalizedPosition))
                return GrandFabricLegClampHead.Middle;
            // Tested before the right zone, so where the zones overlap, Left wins.
            if (normalizedPosition <= leftZoneMax)
                return GrandFabricLegClampHead.Left;
            if (normalizedPosition >= rightZoneMin)
                return GrandFabricLegClampHead.Right;
            return GrandFabricLegClampHead.Middle;
        }

        /// <summary>Where x lies between min and max, as 0..1 (the middle when the span has no width).</summary>
        public static float NormalizeAlongWidth(float x, float min, float max) {
            float width = max - min;
            // A zero or inverted span would divide by zero or flip the scale, so it maps to the
            // middle.
            if (width <= 0f)
                return 0.5f;
            // For example, x = 3 between 1 and 5 gives 0.5, and any x past max gives 1.
            return Mathf.Clamp01((x - min) / width);
        }

        /// <summary>A plain straight GrandFabric wall: an "egf_" wall piece that is not curved.</summary>
        public static bool IsStraightWallName(string name) {
            if (string.IsNullOrEmpty(name) || !name.StartsWith(GrandFabricPrefix, StringComparison.OrdinalIgnoreCase))
                return false;
            return name.IndexOf("wall", StringComparison.OrdinalIgnoreCase) >= 0
                   && name.IndexOf("curved", StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>The wall height written in its name: the second figure of a "width x height" size, else a figure with a unit (m, cm, mm); plain sizes over 10 are read as cm, over 1000 as mm.</summary>
        public static bool TryParseWallHeightMeters(string name, out float heightMeters) {
            heightMeters = 0f;
            if (string.IsNullOrEmpty(name))
                return false;

            var sizes = SizePattern.Matches(name);
            if (sizes.Count > 0) {
                // The last size in the name wins; without a unit, its height goes through the size
                // guess in ToMeters.
                heightMeters = ToMeters(ParseNumber(sizes[sizes.Count - 1].Groups[2].Value), null);
                // A parsed height of zero counts as no height.
                return heightMeters > 0f;
            }

            var heights = HeightWithUnitPattern.Matches(name);
            if (heights.Count > 0) {
                var last = heights[heights.Count - 1];
                // Lower-cased so "CM" or "MM" reach the matching switch cases.
                heightMeters = ToMeters(ParseNumber(last.Groups[1].Value), last.Groups[2].Value.ToLowerInvariant());
                return heightMeters > 0f;
            }
            return false;
        }

        /// <summary>Whether the raisers can cover a host of this height.</summary>
        public static bool IsHostHeightEligible(float heightMeters) {
            // Both bounds are inclusive: 0.5 m and 3 m are eligible.
            return !float.IsNaN(heightMeters)
                   && heightMeters >= MinHostHeightMeters
                   && heightMeters <= MaxHostHeightMeters;
        }

        private static float ParseNumber(string text) {
            // The comma becomes a dot and the invariant culture is used, so "2,5" reads as 2.5 on
            // any locale.
            return float.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static float ToMeters(float value, string unit) {
            switch (unit) {
                case "mm": return value / 1000f;
                case "cm": return value / 100f;
                case "m": return value;
                // 2500 gives 2.5, 250 gives 2.5, and 2.5 stays 2.5; exactly 10 stays 10 m and
                // exactly 1000 gives 10 m.
                default: return value > 1000f ? value / 1000f : value > 10f ? value / 100f : value;
            }
        }
    }
}
