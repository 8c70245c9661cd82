/*
 * Serializable set of fields for a new user: identity, credentials, language, avatar and team,
 * passed together.
 */
using System;
using IxvoNo.DTS.Localization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct UserCreationKit
    {
        public Guid id;
        public string displayName;
        public string eMail;
        public string password;
        public Language language;
        public Guid avatarId;
        public Guid teamId;
    }
}
