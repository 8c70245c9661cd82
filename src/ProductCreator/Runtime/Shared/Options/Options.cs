/*
 * Option listing selectable choices, each with a localization key, an icon and a GameObject. The
 * default choice is named by its localization key.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class Options : ProductOptionBaseWithLocalizationKey
    {
        [Serializable]
        public class Option
        {
            [LocalizationKey]
            public string localizationKey;

            public Sprite icon;
            public GameObject switchablePart;
        }

        public Option[] options;
        public string defaultOptionLocalizationKey;
    }
}
