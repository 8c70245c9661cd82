/*
 * Serializable record pairing a language with a localization key and its text.
 */
using IxvoNo.Common.Extensions;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using System;
using UnityEngine;
namespace IxvoNo.Localization
{
    [Serializable]
    public class CustomLocalization
    {
        public Language Language;
        public string Key;
        public string Text;
    }
}
