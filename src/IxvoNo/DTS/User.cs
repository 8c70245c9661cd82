/*
 * Plain data record for a user, whose avatar id may be null.
 */
using System;

namespace IxvoNo.DTS
{
    public struct User
    {
        public Guid id;
        public Guid teamId;
        public string displayName;
        public string eMail;
        public Guid? avatarId;
    }
}
