/*
 * A lighter user record without the team id or the promotion flag. It is filled either by its
 * constructor or by the implicit conversion from UserInfo.
 */
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.DTS
{
	public struct UserInfoLight
	{
		public GuidSerializable id;
		public string displayName;
		public string eMail;
		public AccessLevel accessLevel;
		public Language language;
		public GuidSerializable avatarId;
        public bool isBlocked;

		/// <summary>
		/// Takes every field in declaration order.
		/// </summary>
		public UserInfoLight(GuidSerializable id, string displayName, string eMail, AccessLevel accessLevel, Language language, GuidSerializable avatarId, bool isBlocked)
		{
			this.id = id;
			this.displayName = displayName;
			this.eMail = eMail;
			this.accessLevel = accessLevel;
			this.language = language;
			this.avatarId = avatarId;
            this.isBlocked = isBlocked;
		}
	}
}
