using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Common
{
    /// <summary>
    /// Rules for the comma separated recipient lists used by the email notifications.
    /// </summary>
    public static class NotificationRecipients
    {
        /// <summary>
        /// The notification lists that can be set, in the order they are shown.
        /// </summary>
        public static readonly Entry[] Entries = new Entry[] {
            new Entry { label="Crash reports from the app", help="Automatic \"[IxvoNo Bug Robot]\" reports raised on a user's machine.", key=SettingSharedKey.CrashlogRecepients.ToString(), isPrivate=false },
            new Entry { label="Problem reports sent by users", help="Sent when someone uses Report a problem in the app.", key=SettingSharedKey.UserReportRecepients.ToString(), isPrivate=false },
            new Entry { label="Automated test reports", help="Output of the automated test runs. Rarely of interest outside development.", key=SettingSharedKey.TestResultsRecepients.ToString(), isPrivate=false },
            new Entry { label="Crash reports from the server", help="Used when a crash arrives without its own recipient list.", key="CrashlogRecepients", isPrivate=true },
            new Entry { label="New account sign-ups", help="Sent when somebody registers a new account.", key="NewSignUpEmailNotificationRecepients", isPrivate=true },
            new Entry { label="Designs sent by email", help="Copy of every design a user emails out of the app.", key="ScreenshotSentEmailNotificationRecepientsJson", isPrivate=true, isJsonDefault=true }
        };

        //One stored value can really hold several addresses, so the check is per address.
        //Dots handle sub-domains, "+" and accents are allowed.
        static readonly Regex Address = new Regex("^[^@\\s,\"\\\\]+@[^@\\s,\"\\\\.]+(\\.[^@\\s,\"\\\\.]+)+$", RegexOptions.CultureInvariant);

        //Works with or without spacing, the text just has to be
        //exactly this shape.
        static readonly Regex JsonDefaultOnly = new Regex("^\\s*\\{\\s*\"default\"\\s*:\\s*\"([^\"]*)\"\\s*\\}\\s*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// A list ready to use with the spaces taken out around every address and empty entries dropped.
        /// </summary>
        public static string Normalize(string value)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            string[] parts = value.Split(',');
            var kept = new List<string>(parts.Length);
            foreach (string part in parts)
            {
                string address = part.Trim();
                if (address.Length > 0) kept.Add(address);
            }
            return string.Join(",", kept.ToArray());
        }

        /// <summary>
        /// True when the value is one address or several separated by commas which look like real
        /// email addresses.
        /// </summary>
        public static bool IsValidList(string value)
        {
            // An empty value is refused rather than treated as an empty list.
            if (string.IsNullOrEmpty(value)) return false;
            foreach (string part in value.Split(','))
            {
                // Every part must match, so a trailing or doubled comma fails. Run Normalize first
                // to drop empty entries.
                if (!Address.IsMatch(part.Trim())) return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the addresses out of a design-copy list, which only holds the single "default"
        /// entry. Anything holding other entries is refused.
        /// </summary>
        public static bool TryReadJsonDefault(string stored, out string recipients)
        {
            // Null is read as empty, which does not match, so recipients comes back null.
            var match = JsonDefaultOnly.Match(stored ?? string.Empty);
            // The captured text cannot hold a quote, so a stored value with an escaped quote is
            // refused. {"default": ""} succeeds with an empty string.
            recipients = match.Success ? match.Groups[1].Value : null;
            return match.Success;
        }

        /// <summary>
        /// Rebuilds the design-copy value in its stored shape.
        /// </summary>
        public static string WriteJsonDefault(string recipients)
        {
            // Recipients are inserted without escaping. Lists that pass IsValidList contain no
            // quote or backslash, so the result reads back through TryReadJsonDefault.
            return "{\"default\": \"" + recipients + "\"}";
        }

        /// <summary>
        /// One notification list, how it shows on the panel and the setting it backs.
        /// </summary>
        public struct Entry
        {
            public string label;

            /// <summary>What the setting switches on, shown as a note under the boxes.</summary>
            public string help;
            /// <summary>
            /// Name of the stored setting. Two entries share "CrashlogRecepients", one app and one
            /// server, so the key is unique only together with isPrivate.
            /// </summary>
            public string key;

            /// <summary>
            /// A setting used by the server rather than the app.
            /// </summary>
            public bool isPrivate;

            /// <summary>
            /// A setting whose stored value is wrapped as {"default": "a@b.com"}. The value is
            /// split out so it can be edited just like a comma list, and put back together when
            /// saving.
            /// </summary>
            public bool isJsonDefault;
        }
    }
}
