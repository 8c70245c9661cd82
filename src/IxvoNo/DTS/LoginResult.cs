/*
 * What a login returns: the user's id, the team's id and a token.
 */
using System;

namespace IxvoNo.DTS
{
    public struct LoginResult
    {
        public Guid userId;
        public Guid teamId;
        public string token;
    }
}
