/*
 * Declares the contract for the manager that opens and hides windows. Init returns the manager
 * itself, so setup can be chained. The manager also exposes observable window and scene flags, the
 * overlay and a drag-and-drop manager.
 */
using System;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.DTS.Enums;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Interfaces.Modules
{
    public interface IWindowsManager
    {
        IWindowsManager Init();

        IStatefulEvent<bool> AnyWindowOpened { get; }
        IStatefulEvent<bool> SceneVisibleUnderInterface { get; }
        
        IDragAndDropManager<DragAndDropIntention> DragAndDropManager { get; }

        IWindowsOverlay Overlay { get; }

        void ShowTeams();
        void ShowUsers();
        void ShowTeammates(Guid teamId);
        void ShowTeamPicker(Guid userId);
        /// <summary>
        /// This overload takes several users at once, where the overload above takes a single user.
        /// </summary>
        void ShowTeamPicker(Guid[] userIds);
        void ShowDocuments(bool myDocumentsOnly);
        void ShowTeamDeleteConfirmation(Guid teamIdToDelete, LocalizationKey confirmationMessage);
        void ShowUserDeleteConfirmation(Guid userIdToDelete, LocalizationKey confirmationMessage);
        void ShowDocumentDeleteConfirmation(Guid documentIdToDelete, LocalizationKey confirmationMessage);
        void HideAll();
        void HandleHidingLegacyGuiForm();
    }
}
