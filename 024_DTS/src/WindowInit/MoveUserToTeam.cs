using System;

namespace IxvoNo.DTS.WindowInit
{
	public struct MoveUserToTeam
	{
		public Guid userId;
		public Guid[] userIds;
	}
}
