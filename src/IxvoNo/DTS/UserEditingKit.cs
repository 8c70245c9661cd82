/*
 * Serializable changes to an existing user, with passwordChanged flagging whether newPassword
 * carries a new password.
 */
using System;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct UserEditingKit
    {
        public Guid id;
        public string displayName;
        public string eMail;
        public Guid avatarId;
        public bool passwordChanged;
        public string newPassword;
    }
}
