using System;
using IxvoNo.DTS;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public partial struct InitData
	{
		/// <summary>
		/// This is empty document info element for empty compositions. No engine item has been selected for it, and
		/// object name,
		/// last modified date,
		/// last modified state do not make sense in this case.
		/// </summary>
		public Empty? empty;

		/// <summary>
		/// Explanation: when empty document template item is selected, it is `empty` document info element initialy.
		/// But once we click "Create new document" we are switching to a "Create New" mode for just that document info element.
		/// In this mode we are showing title editing field, last modified edit mode and some other fields are pre-initialized.
		/// </summary>
		public CreateNew? createNew;

		/// <summary>
		/// This document info element is for the existing document. Document id, name, created and last modified dates and thumbnail are known.
		/// </summary>
		public Existing? existing;

		/// <summary>
		/// All three modes are null here, so no mode-dependent element treats itself as active.
		/// </summary>
		internal static InitData NotInitialized => new InitData
		{
			empty = null,
			createNew = null,
			existing = null,
		};

		public struct Existing
		{
			public Guid documentId;
			public uint createdDate;
			public uint lastModifiedDate;
			public string documentName;
			public Guid? thumbnailId;

			/// <summary>
			/// A plain summary carries no thumbnail, so thumbnailId stays null; use Convert when a
			/// revision is available.
			/// </summary>
			public static implicit operator Existing(DocumentSummary source)
			{
				return new Existing
				{
					documentId = source.id,
					createdDate = source.createdDate,
					lastModifiedDate = source.lastModifiedDate,
					documentName = source.name,
					thumbnailId = null,
				};
			}

			/// <summary>
			/// Id and created date come from the document; name, modified time and thumbnail come
			/// from the given revision.
			/// </summary>
			public static Existing Convert(DocumentSummary document, DocumentRevision source)
			{
				return new Existing
				{
					documentId = document.id,
					createdDate = document.createdDate,
					lastModifiedDate = source.timestamp,
					documentName = source.documentName,
					thumbnailId = source.thumbnailId,
				};
			}
		}
	}
}
