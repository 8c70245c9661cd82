using System;

namespace IxvoNo.DTS.WindowInit
{
	public struct Teammates
	{
		public Guid teamId;
	}
}
