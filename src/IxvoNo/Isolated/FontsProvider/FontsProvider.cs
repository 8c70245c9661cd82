/*
 * Supplies a Unity Font for a requested pixel size and language from serialized font packs. A
 * language-specific pack is used when CustomFonts lists the language, and the default pack
 * otherwise. Within a pack only nine fixed sizes are recognised; any other size, or no size at
 * all, logs an error and returns the pack's fallback font. Every result, the fallback included, is
 * cached under a key built from language and size, so each combination is resolved and logged
 * once.
 */
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.Isolated.FontsProvider
{
    [ResourcesPath("Configurations/FontsProvider")]
    public class FontsProvider : ScriptableObject, IFontsProvider, Destroyable
    {
        [SerializeField]
        private FontsPack DefaultFontsPack;

        [SerializeField]
        private CustomFont[] CustomFonts;

        #region Nested classes

        [System.Serializable]
        private struct CustomFont
        {
            public Language Language;
            public FontsPack LanguageFontsPack;
        }

        [System.Serializable]
        private struct FontsPack
        {
            public Font fontSize11;
            public Font fontSize14;
            public Font fontSize16;
            public Font fontSize18;
            public Font fontSize22;
            public Font fontSize24;
            public Font fontSize30;
            public Font fontSize32;
            public Font fontSize36;

            public Font fontFallback;
        }

        #endregion

        /// <summary>
        /// Uses Unity's object truth test, so this turns false once the asset has been destroyed.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Cache key to font, filled lazily by GetFont and never cleared here.
        /// </summary>
        private Dictionary<int, Font> fontsCache = new Dictionary<int, Font>();

        public Font GetFont(short? fontSize, Language? language)
        {
            var id = GenerateDictionaryId(fontSize, language);
            if (!fontsCache.ContainsKey(id))
            {
                fontsCache.Add(id, GenerateFont(fontSize, language));
            }
            return fontsCache[id];
        }

        private int GenerateDictionaryId(short? fontSize, Language? language)
        {
            // The language value goes in the high 16 bits and the size in the low bits; a language
            // value of 3 with size 14 gives 3*65536+14 = 196622. A null language counts as
            // Language.Undefined and a null size as 0.
            int langModifier = ((int)(language ?? Language.Undefined)) << 16;
            return langModifier + (fontSize ?? 0);
        }

        private Font GenerateFont(short? fontSize, Language? language)
        {
            var fontsPack = GetFontsPackForLanguage(language);

            // A null size, which Localization passes for best-fit text, skips the switch and
            // reaches the error-and-fallback path below.
            if (fontSize.HasValue)
            {
                switch (fontSize)
                {
                    case 11:
                        return fontsPack.fontSize11;
                    case 14:
                        return fontsPack.fontSize14;
                    case 16:
                        return fontsPack.fontSize16;
                    case 18:
                        return fontsPack.fontSize18;
                    case 22:
                        return fontsPack.fontSize22;
                    case 24:
                        return fontsPack.fontSize24;
                    case 30:
                        return fontsPack.fontSize30;
                    case 32:
                        return fontsPack.fontSize32;
                    case 36:
                        return fontsPack.fontSize36;
                }
            }

            // This is reached for both unsupported and null sizes, and because GetFont caches the
            // result, the error is logged only on the first request for each key.
            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._ERROR_61, "font size: {0}", fontSize);
            return fontsPack.fontFallback;
        }

        /// <summary>
        /// The first CustomFonts entry whose language matches wins; a null language, a null array
        /// or no match returns DefaultFontsPack.
        /// </summary>
        private FontsPack GetFontsPackForLanguage(Language? language)
        {
            if ((CustomFonts != null) && (language.HasValue))
            {
                for (int i = 0; i < CustomFonts.Length; i++)
                {
                    if (CustomFonts[i].Language == language.Value)
                    {
                        return CustomFonts[i].LanguageFontsPack;
                    }
                }
            }
            return DefaultFontsPack;
        }
    }
}
