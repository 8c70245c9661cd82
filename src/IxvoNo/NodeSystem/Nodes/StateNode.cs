/*
 * Tracks which document is open and copies its revision's metadata into public properties.
 * SetNewCurrentDocument loads the document and then its revision through chained promises. Only
 * after both succeed does it store the revision, copy its fields, raise OnNewDocumentOpened and
 * call onDone; a failure at either step logs and calls onError. CloseDocument clears the state and
 * raises the event with null. The unsaved-change check also runs when the profile's UserExists
 * changes to true, through a subscription made in Initialize and removed in OnDestroy.
 */
using IxvoNo;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Root;
using System;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace IxvoNo.NodeSystem.Nodes
{
    public class StateNode : NodeBase
    {
        private DocumentInfo_OLD? currentDocument;
        private DocumentRevisionInfo? currentDocumentRevision;

        public event Action<Guid?> OnNewDocumentOpened = (x) => { };

        public Guid? ParentRevisionId { get; set; }
        public long SaveTimeStampUTC { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid PreviewImageId { get; set; }


        public void SetValuesFromRevisionData(DTS.Products.RevisionData data)
        {
            Description = data.description;
            Name = data.name;
            // The parent id is read only when hasParentRevision is set; otherwise the property
            // becomes null.
            ParentRevisionId = !data.hasParentRevision ? null : (Guid?)(Guid)data.parentRevisionId;
            PreviewImageId = (Guid)data.previewImageId;
            SaveTimeStampUTC = data.saveTimeStampUTC;
        }

        /// <summary>
        /// An empty array means this node reports no readiness flags.
        /// </summary>
        protected override bool[] EverythingIsReadyForInit()
        {
            return System.Array.Empty<bool>();
        }

        protected override void Initialize()
        {
            IxvoNo.Root.Root.Profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            IxvoNo.Root.Root.Profile.UserExists.OnValueChanged -= UserExists_OnValueChanged;
        }

        private void UserExists_OnValueChanged(bool userExists)
        {
            if (userExists)
            {
                CheckUnsavedDocumentChanges();
            }
        }

        public void CheckUnsavedDocumentChanges() 
        {
            if (currentDocument.HasValue && currentDocumentRevision.HasValue)
            {
                // The comparison is against the stored revision; a difference is only logged and
                // does not stop the document from closing.
                var unsavedChanges = BelnoMex.Core.SceneController.GetCurrent().ChangesToSave(currentDocumentRevision.Value);

                if (unsavedChanges != DTS.Products.RevisionDelta.NoChanges) Debug.LogError($"document has unsaved changes but you closing it: {unsavedChanges}");
            }
        }

        public void SetNewCurrentDocument(Guid documentId, bool checkForUnsavedChanges, Action onError)
        {
            var uiNode = NodesController.GetExistingNode<UI>();
            // The UI node is looked up now, before the load finishes; the default completion hides
            // all forms and opens the new current document.
            SetNewCurrentDocument(documentId, checkForUnsavedChanges, () =>
            {
                uiNode.HideAllFormsAndOpenCurrentDocument(true, null);
            },
            onError);
        }

        public DocumentInfo_OLD? CurrentDocument { get => currentDocument; }

        public void SetNewCurrentDocument(Guid documentId, bool checkForUnsavedChanges, Action onDone, Action onError)
        {
            IxvoNo.Root.Root.Data.Documents.Get(documentId, false).Done((doc) => 
            {
                // This runs before currentDocument is replaced, so it checks the previously open
                // document.
                if (checkForUnsavedChanges) CheckUnsavedDocumentChanges();
                // This is set before the revision loads, so if that load fails the new document is
                // paired with the old revision.
                currentDocument = doc;
                Core_old.GetRevisionByDocId(documentId).Done((revision) => 
                {
                    currentDocumentRevision = revision;
                    SetValuesFromRevisionData(revision.data);
                    // This replaces the parent id set on the line above: null for a default
                    // revision, otherwise the revision's own id.
                    ParentRevisionId = revision.isDefaultRevision ? null : (Guid?)(Guid)revision.id;
                    OnNewDocumentOpened.Invoke(documentId);
                    onDone();
                })
                .Fail(() => 
                {
                    Debug.LogError("critical error - we can't load current document's revision");
                    onError();
                });
            })
            .Fail(()=> 
            {
                Debug.LogError("critical error - we can't change current document");
                onError();
            });
        }

        public void CloseDocument()
        {
            // With both cleared, CheckUnsavedDocumentChanges does nothing until another document
            // is opened.
            currentDocument = null;
            currentDocumentRevision = null;
            OnNewDocumentOpened.Invoke(null);
            IxvoNo.Root.Root.Data.ClearMemoryCache();
        }

    }

}
