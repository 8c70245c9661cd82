/*
 * Init data carrying both one user id and an array of user ids.
 */
using System;
using IxvoNo.Scenario.Windows.WindowInitData.Shared;

namespace IxvoNo.DTS.WindowInit
{
	public struct MoveUserToTeam : CollectionInitData
	{
		public Guid userId;
		public Guid[] userIds;
	}
}
