/*
 * Builds a one-column popup with three centred buttons: rename, save as new, and save as new
 * without artboards. Each button is wired straight to the matching callback from the caller. The
 * popup keeps no state, and what each choice does is decided entirely by the callbacks.
 * CreateLayout runs first because every button is parented to Layout.panel.
 */
using System;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class RenameOrSaveAsNew : BasePopup<OneColumnPopup>
    {
        public IPromise Initialize
        (
            Action<ButtonProcessResultCallbacks> onRename,
            Action<ButtonProcessResultCallbacks> onSaveAsNew,
            Action<ButtonProcessResultCallbacks> onSaveAsNewWithoutArtboards)
        {
            CreateLayout();

            CenteredButton renameButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            renameButton.Initialize(onRename);
            renameButton.SetLabel(LocalizationKey.ProductRenameSaveLayout);

            CenteredButton saveAsNewButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            saveAsNewButton.Initialize(onSaveAsNew);
            saveAsNewButton.SetLabel(LocalizationKey.ProductClone);

            CenteredButton saveAsNewWithoutArtboardsButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            saveAsNewWithoutArtboardsButton.Initialize(onSaveAsNewWithoutArtboards);
            saveAsNewWithoutArtboardsButton.SetLabel(LocalizationKey.ProductCloneWithoutArtboards);

            // Resolved at once; nothing here waits on loading.
            return new Deferred().Resolve();
        }
    }
}
