/*
 * Maps a smart clamp's wall and roof surface kinds to a variant id and back, and converts variant
 * ids to and from display text. GetVariant combines two kinds into a variant. GetWallKind and
 * GetRoofKind split a variant back into its kinds. TryParseVariantName reads the text that
 * ToDisplayName writes.
 */
using System;

namespace IxvoNo.SceneControllers.SmartClamps
{
    public static class SmartClampVariantUtility
    {
        /// <summary>
        /// Any kind other than EGF is treated as ELB. For example, wall ELB and roof EGF give
        /// ELBToEGF, and GetWallKind and GetRoofKind of that variant return ELB and EGF.
        /// </summary>
        public static SmartClampVariantId GetVariant(SmartClampSurfaceKind wallKind, SmartClampSurfaceKind roofKind)
        {
            if (wallKind == SmartClampSurfaceKind.EGF)
            {
                return roofKind == SmartClampSurfaceKind.EGF
                    ? SmartClampVariantId.EGFToEGF
                    : SmartClampVariantId.EGFToELB;
            }

            return roofKind == SmartClampSurfaceKind.EGF
                ? SmartClampVariantId.ELBToEGF
                : SmartClampVariantId.ELBToELB;
        }

        /// <summary>
        /// Uses the wall kind for both sides, so ELB gives ELBToELB.
        /// </summary>
        public static SmartClampVariantId GetWallOnlyVariant(SmartClampSurfaceKind wallKind)
        {
            return wallKind == SmartClampSurfaceKind.EGF
                ? SmartClampVariantId.EGFToEGF
                : SmartClampVariantId.ELBToELB;
        }

        public static SmartClampSurfaceKind GetWallKind(SmartClampVariantId variant)
        {
            return variant == SmartClampVariantId.ELBToEGF || variant == SmartClampVariantId.ELBToELB
                ? SmartClampSurfaceKind.ELB
                : SmartClampSurfaceKind.EGF;
        }

        public static SmartClampSurfaceKind GetRoofKind(SmartClampVariantId variant)
        {
            return variant == SmartClampVariantId.EGFToELB || variant == SmartClampVariantId.ELBToELB
                ? SmartClampSurfaceKind.ELB
                : SmartClampSurfaceKind.EGF;
        }

        /// <summary>
        /// Spaces, underscores and hyphens are removed and case is ignored. For example, "EGF to
        /// ELB" becomes "EGFtoELB" and parses as EGFToELB. Null or empty input returns false and
        /// leaves the variant as EGFToEGF.
        /// </summary>
        public static bool TryParseVariantName(string value, out SmartClampVariantId variant)
        {
            variant = SmartClampVariantId.EGFToEGF;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return Enum.TryParse(
                value.Replace(" ", string.Empty).Replace("_", string.Empty).Replace("-", string.Empty),
                true,
                out variant);
        }

        public static string ToDisplayName(SmartClampVariantId variant)
        {
            switch (variant)
            {
                case SmartClampVariantId.EGFToELB:
                    return "EGF to ELB";
                case SmartClampVariantId.ELBToEGF:
                    return "ELB to EGF";
                case SmartClampVariantId.ELBToELB:
                    return "ELB to ELB";
                // Any value not named above displays as EGF to EGF.
                default:
                    return "EGF to EGF";
            }
        }
    }
}
