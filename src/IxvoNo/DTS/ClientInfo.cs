/*
 * Carries a client's id, name, contact details and logo id together with the client's documents as
 * serializable data. A client comes either from a ClientCreationKit or from every field given
 * directly. Each nested Document holds an id, a name, uint creation and modification stamps and a
 * flag for own revisions. A Document converts implicitly to DocumentSummary.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
	[Serializable]
	public struct ClientInfo
	{
		public GuidSerializable id;
		public string name;
        public string contactName;
        public string contactInfo;
        public GuidSerializable logoId;
        public List<Document> documents;
	
		
		/// <summary>
		/// Whatever the kit holds, the document list starts empty and non-null, so callers can add
		/// documents right away.
		/// </summary>
		public ClientInfo(ClientCreationKit clientCreationKit)
		{
			id = clientCreationKit.id;
			name = clientCreationKit.name;
		    contactName = clientCreationKit.contactName;
		    contactInfo = clientCreationKit.contactInfo;
			logoId = clientCreationKit.logoId;
			documents = new List<Document>();
		}
		/// <summary>
		/// Keeps the given list reference as it is, so passing null leaves documents null.
		/// </summary>
		public ClientInfo(GuidSerializable id, string name, string contactName, string contactInfo, GuidSerializable logoId, List<Document> documents)
		{
			this.id = id;
			this.name = name;
            this.contactName = contactName;
            this.contactInfo = contactInfo;
			this.logoId = logoId;
			this.documents = documents;
		}

        [Serializable]
        public struct Document
        {
            public GuidSerializable id;
            public string name;
            public uint createdDate;
            public uint lastModifiedDate;
            public bool hasMyRevisions;


            /// <summary>
            /// A fresh document: both dates take the same timestamp, the name is empty and
            /// hasMyRevisions is false.
            /// </summary>
            public Document(GuidSerializable documentId, uint timestamp)
            {
                id = documentId;
                createdDate = timestamp;
                lastModifiedDate = timestamp;
                name = string.Empty;
                hasMyRevisions = false;
            }
            /// <summary>
            /// Unlike the other constructor, this one sets hasMyRevisions to true.
            /// </summary>
            public Document(GuidSerializable documentId, uint createdDate, uint lastModifiedDate, string documentName)
            {
                id = documentId;
                this.createdDate = createdDate;
                this.lastModifiedDate = lastModifiedDate;
                name = documentName;
                hasMyRevisions = true;
            }

            /// <summary>
            /// Copies id, both dates, name and the revisions flag into the summary field by field.
            /// </summary>
            public static implicit operator DocumentSummary(Document source)
            {
                DocumentSummary result;

                result.id = source.id;
                result.createdDate = source.createdDate;
                result.lastModifiedDate = source.lastModifiedDate;
                result.name = source.name;
                result.hasMyRevisions = source.hasMyRevisions;

                return result;
            }
        }
    }
}
