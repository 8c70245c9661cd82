/*
 * Legacy document record with an id, a short id, an ordered list of revision ids, flags and an
 * optional share key. It converts implicitly to Document. HasRevisions guards both the
 * latest-revision lookup and that conversion against a null or empty list.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
	[Serializable]
	public struct DocumentInfo_OLD
	{
		public GuidSerializable id;
		public string shortId;
		public List<GuidSerializable> revisions; //may be empty
		public bool canBeUsedAsTemplate;
        public bool isHidden;
        public bool hasMyRevisions;
        public bool hasShareKey;
        public GuidSerializable shareKey;

        /// <summary>
        /// Starts with an empty revision list and an empty share key, with hasShareKey false.
        /// </summary>
        public DocumentInfo_OLD(Guid documentId)
		{
			id = documentId;
			shortId = string.Empty;
			revisions = new List<GuidSerializable>();
			canBeUsedAsTemplate = false;
            this.isHidden = false;
            this.hasMyRevisions = false;
            this.hasShareKey = false;
            this.shareKey = new GuidSerializable();
		}
        public DocumentInfo_OLD(GuidSerializable documentId, string shortID, List<GuidSerializable> revisions, bool canBeUsedAsTemplate, bool isHidden, bool hasMyRevisions, Guid? shareKey)
		{
			id = documentId;
			shortId = shortID;
			this.revisions = revisions;
			this.canBeUsedAsTemplate = canBeUsedAsTemplate;
            this.isHidden = isHidden;
            this.hasMyRevisions = hasMyRevisions;

            // The nullable key is split into a flag plus a value; a null key gives false and a
            // default GuidSerializable.
            hasShareKey = shareKey.HasValue;
            this.shareKey = shareKey.GetValueOrDefault();


		}
		public bool HasRevisions
		{
			get { return revisions != null && revisions.Count > 0; }
		}

		/// <summary>
		/// Returns the last entry, relying on revisions being stored oldest first. With none, it
		/// returns a default GuidSerializable.
		/// </summary>
		public GuidSerializable GetLatestRevisionId()
		{
			if ( HasRevisions )
			{
				return revisions [revisions.Count-1]; //last must be latest
			}

			return new GuidSerializable ();//empty one
		}

		/// <summary>
		/// Converts each revision id to Guid. A null or empty list becomes a new empty list, so
		/// revisionIds in the result is never null.
		/// </summary>
		public static implicit operator Document(DocumentInfo_OLD source)
		{
			Document result;

			result.id = source.id;
			result.revisionIds = source.HasRevisions ? source.revisions.ConvertAll(
				x => (Guid)x
			) : new List<Guid>();
			return result;
		}
	}
}
