/*
 * Static palette that reads each color from the client configuration held by Root, or uses a
 * legacy ThemeConfig constant when that is unavailable. Properties are evaluated on every access
 * with no caching, so a configuration loaded or changed later is picked up on the next read.
 */
using IxvoNo.Root;
using UnityEngine;

namespace BelnoMex.UI.Theme
{
    internal static class ThemeColors
    {
        /// <summary>
        /// Each property pairs one theme getter with its matching legacy constant.
        /// </summary>
        public static Color Primary =>
            ResolveThemeColor(theme => theme.GetThemePrimaryColor(), IxvoNo.Configuration.ThemeConfig.LegacyPrimary);

        public static Color PrimarySoft =>
            ResolveThemeColor(theme => theme.GetThemePrimarySoftColor(), IxvoNo.Configuration.ThemeConfig.LegacyPrimarySoft);

        public static Color PrimarySoftHover =>
            ResolveThemeColor(theme => theme.GetThemePrimarySoftHoverColor(), IxvoNo.Configuration.ThemeConfig.LegacyPrimarySoftHover);

        public static Color PrimaryPale =>
            ResolveThemeColor(theme => theme.GetThemePrimaryPaleColor(), IxvoNo.Configuration.ThemeConfig.LegacyPrimaryPale);

        public static Color TextOnPrimary =>
            ResolveThemeColor(theme => theme.GetThemeTextOnPrimaryColor(), IxvoNo.Configuration.ThemeConfig.LegacyTextOnPrimary);

        public static Color AccentText =>
            ResolveThemeColor(theme => theme.GetThemeAccentTextColor(), IxvoNo.Configuration.ThemeConfig.LegacyAccentText);

        public static Color Muted =>
            ResolveThemeColor(theme => theme.GetThemeMutedColor(), IxvoNo.Configuration.ThemeConfig.LegacyMuted);

        public static Color Line =>
            ResolveThemeColor(theme => theme.GetThemeLineColor(), IxvoNo.Configuration.ThemeConfig.LegacyLine);

        public static Color AvatarFill =>
            ResolveThemeColor(theme => theme.GetThemeAvatarFillColor(), IxvoNo.Configuration.ThemeConfig.LegacyAvatarFill);

        /// <summary>
        /// Returns fallback when the configuration is null. It also returns fallback when a
        /// NullReferenceException comes from either the Root lookup or the selector. Any other
        /// exception type reaches the caller.
        /// </summary>
        private static Color ResolveThemeColor(
            System.Func<IxvoNo.Configuration.ClientConfig, Color> selector,
            Color fallback
        )
        {
            try
            {
                IxvoNo.Configuration.ClientConfig theme = IxvoNo.Root.Root.ClientConfig;
                return theme != null ? selector(theme) : fallback;
            }
            catch (System.NullReferenceException)
            {
                return fallback;
            }
        }
    }
}
