/*
 * Reads a named parameter from the query string of the page URL, or from a cached TestTools
 * override URL when one is set. Pairs are split on '&' or ';', and the first pair whose name
 * matches exactly and case-sensitively wins.
 */
using IxvoNo.Configuration;
using System;
using UnityEngine;

namespace IxvoNo.Helpers
{
    public static class GetWebParam
    {
        public static bool TryGetValue(string paramName, out string paramValue)
        {
            var url = Application.absoluteURL;
            if (Root.Root.LocalCache.Typed.TryLoad<TestTools>(out var cachedConfig) && !string.IsNullOrEmpty(cachedConfig.webglAbsoluteUrlOverride))
            {
                url = cachedConfig.webglAbsoluteUrlOverride;
            }

            foreach (var subParam in new Uri(url).Query.TrimStart(new char[] { '?' }).Split(new char[] { '&', ';' }))
            {
                if (subParam.StartsWith(paramName + "="))
                {
                    // The value is taken as it appears in Uri.Query, without unescaping; for a
                    // pair "lang=en" and paramName "lang" this skips 5 characters and yields "en".
                    paramValue = subParam.Substring(paramName.Length + 1);
                    return true;
                }
            }

            paramValue = string.Empty;
            return false;
        }
    }
}
