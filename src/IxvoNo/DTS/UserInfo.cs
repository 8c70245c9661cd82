/*
 * Carries a user's full profile: ids, display name, email, access level, language, avatar, and
 * promotion and blocked flags. It is built from a UserCreationKit or from every field. A static
 * Equals compares two profiles field by field. The profile narrows implicitly into User or
 * UserInfoLight, each of which keeps only some of the fields.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.DTS
{
	[Serializable]
	public struct UserInfo//UserDetailedInfo
	{
		public GuidSerializable id;
		public GuidSerializable teamId;
		public string 			displayName;
		public string 			eMail;
		public AccessLevel 		accessLevel;
		public Language 		language;
		public GuidSerializable avatarId;
		public bool promotionActivated;
        public bool isBlocked;

		/// <summary>
		/// Access level starts as NotSet and both flags as false, whatever the kit holds.
		/// </summary>
		public UserInfo(UserCreationKit userCreationKit)
		{
			id = userCreationKit.id;
			teamId = userCreationKit.teamId;
			displayName = userCreationKit.displayName;
			eMail = userCreationKit.eMail;
			accessLevel = AccessLevel.NotSet;
			language = userCreationKit.language;
			avatarId = userCreationKit.avatarId;
			promotionActivated = false;
            isBlocked = false;
		}
		public UserInfo(GuidSerializable id, GuidSerializable teamId, string displayName, string eMail, AccessLevel accessLevel, Language language, GuidSerializable avatarId, bool promotionActivated, bool isBlocked)
		{
			this.id = id;
			this.teamId = teamId;
			this.displayName = displayName;
			this.eMail = eMail;
			this.accessLevel = accessLevel;
			this.language = language;
			this.avatarId = avatarId;
			this.promotionActivated = promotionActivated;
            this.isBlocked = isBlocked;
		}	


	    /// <summary>
	    /// Checks all nine fields in order and returns false at the first difference; the strings
	    /// compare by ordinal value.
	    /// </summary>
	    public static bool Equals(UserInfo u1, UserInfo u2)
	    {

	        if(u1.id != u2.id)
	        {
	            return false;
	        }
	        if (u1.teamId != u2.teamId)
	        {
	            return false;
	        }
	        if (u1.displayName != u2.displayName)
	        {
	            return false;
	        }
	        if (u1.eMail != u2.eMail)
	        {
	            return false;
	        }
	        if (u1.accessLevel != u2.accessLevel)
	        {
	            return false;
	        }
	        if (u1.language != u2.language)
	        {
	            return false;
	        }
	        if (u1.avatarId != u2.avatarId)
	        {
	            return false;
	        }
	        if (u1.promotionActivated != u2.promotionActivated)
	        {
	            return false;
	        }
	        if (u1.isBlocked != u2.isBlocked)
	        {
	            return false;
	        }
            
	        return true;
	    }

	    /// <summary>
	    /// Keeps id, team, name, email and avatar; access level, language and both flags are
	    /// dropped.
	    /// </summary>
	    public static implicit operator User(UserInfo source)
        {
            User result;

            result.id = source.id;
            result.teamId = source.teamId;
            result.displayName = source.displayName;
            result.eMail = source.eMail;
            result.avatarId = source.avatarId;

            return result;
        }

        /// <summary>
        /// Keeps every field except teamId and promotionActivated.
        /// </summary>
        public static implicit operator UserInfoLight(UserInfo source)
        {
            UserInfoLight result;

            result.id = source.id;
            result.displayName = source.displayName;
            result.eMail = source.eMail;
            result.accessLevel = source.accessLevel;
            result.language = source.language;
            result.avatarId = source.avatarId;
            result.isBlocked = source.isBlocked;

            return result;

        }
    }
}
