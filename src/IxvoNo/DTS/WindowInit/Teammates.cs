/*
 * Init data for a collection window, carrying only a team id.
 */
using System;
using IxvoNo.Scenario.Windows.WindowInitData.Shared;

namespace IxvoNo.DTS.WindowInit
{
	public struct Teammates : CollectionInitData
	{
		public Guid teamId;
	}
}
