/*
 * Extends the client configuration with a list of custom localizations that is set in the
 * inspector.
 */
using IxvoNo.Configuration;
using IxvoNo.Localization;
using UnityEngine;

namespace IxvoNo.Common {
    
    public class BuildConfig : ClientConfig {
        [Header("Custom localizations:")]
        public CustomLocalization[] CustomLocalizations;

    }

}
