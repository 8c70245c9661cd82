/*
 * Serializable record tying a revision id and its author id to the revision's data, held as a
 * string.
 */
using System;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
	[Serializable]
	public struct RevisionInfo	{
		public GuidSerializable	id;
		public GuidSerializable	authorId;
		public string           data;


		public RevisionInfo (GuidSerializable id, GuidSerializable authorId, string data)
		{
			this.id = id;
			this.authorId = authorId;
			this.data = data;
		}
	}
}
