/*
 * Describes what a user card shows through three nullable cases: empty, create-new or existing.
 * NotInitialized clears all three, and each init method of the root then sets one. Existing can be
 * created implicitly from a cached UserSummary or a fetched User.
 */
using IxvoNo.DTS;
using System;
using UnityEngine;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public partial struct InitData
    {
        public InitData.Empty? empty;
        public InitData.CreateNew? createNew;
        public InitData.Existing? existing;

        internal static InitData NotInitialized => new InitData
        {
            empty = null,
            createNew = null,
            existing = null
        };

        public struct Existing
        {
            public Guid userId;
            public string displayName;
            public string eMail;
            public Guid? avatarId;
            public Guid? teamId;

            /// <summary>
            /// A summary carries no team, so teamId stays null until the full User is loaded.
            /// </summary>
            public static implicit operator Existing(UserSummary source)
                => new Existing()
                {
                    userId = source.id,
                    displayName = source.displayName,
                    eMail = source.eMail,
                    avatarId = source.avatarId,
                    teamId = null,
                };

            public static implicit operator Existing(User source)
                => new Existing()
                    {
                        userId = source.id,
                        displayName = source.displayName,
                        eMail = source.eMail,
                        avatarId = source.avatarId,
                        teamId = source.teamId
                    };
        }
    }
}
