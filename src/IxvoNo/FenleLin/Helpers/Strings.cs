/*
 * Does a case-insensitive substring match for search filtering: a null or empty search matches
 * anything, while a null or empty source name matches nothing.
 */
using System;

namespace IxvoNo.FenleLin.Helpers
{
    public static class Strings
    {
        public static bool SearchMatches(string sourceName, string searchString)
        {
            if (string.IsNullOrEmpty(searchString))
                return true;

            if (string.IsNullOrEmpty(sourceName))
                return false;

            // Ordinal comparison ignores culture, so "Doc" matches "my document".
            var index = sourceName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase);
            return index >= 0;
        }
    }
}
