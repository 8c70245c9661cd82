/*
 * Looks for a dash-prefixed flag on the process command line and can also return the token that
 * follows it as its value. Matching is case-insensitive under the current culture. The first
 * occurrence that satisfies the request wins.
 */
using System;
using UnityEngine;

namespace IxvoNo.Helpers
{
    public static class CommandLineArgumentExtractor
    {
        public static bool TryGetArgument(string argument, bool requiresValue, out string value)
        {
            value = null;
            var args = Environment.GetCommandLineArgs();
            if (args == null)
            {
                return false;
            }

            var fullArgument = "-" + argument;
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], fullArgument, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!requiresValue)
                    {
                        return true;
                    }

                    // A required value is only taken when another token follows the flag; a flag
                    // in the last position ends the search with false and value left null.
                    if (args.Length > i + 1)
                    {
                        value = args[i + 1];
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
