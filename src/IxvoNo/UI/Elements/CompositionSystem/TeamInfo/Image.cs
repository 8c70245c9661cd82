/*
 * Shows a team's avatar, with the application's brand logo as the fallback. Each root init first
 * shows the fallback. If the team has an avatar id, it then loads the texture asynchronously and
 * swaps it in when the load completes.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using IxvoNo.FenleLin.UI;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public class Image : Extension
    {
        [SerializeField]
        ElementBase mainImageElement;
        [SerializeField]
        RawImage mainImage;
        [SerializeField]
        ElementBase fallbackImageElement;
        [SerializeField]
        UnityEngine.UI.Image fallbackImage;

        protected override void OnRootInit()
        {
            // Captured so a texture that arrives after the root has been re-initialised can be
            // told apart and dropped.
            int lastInitCounter = InfoRoot.InitCounter;
            fallbackImage.sprite = Scenario.GetApplicationBrandLogo();
            mainImageElement.SetVisible(false);
            fallbackImageElement.SetVisible(true);

            // Matches only when the card holds an existing team and its avatarId is non-null.
            if (InfoRoot.InitData.existing is { avatarId: Guid avatarId })
            {
                Scenario.GetImage(avatarId)
                    .Done(texture =>
                    {
                        // Unity's null check catches a destroyed component. A changed counter
                        // means a newer init owns the display, so an older load must not overwrite
                        // it.
                        if (this == null || lastInitCounter != InfoRoot.InitCounter) return;

                        mainImage.texture = texture;
                        mainImageElement.SetVisible(true);
                        fallbackImageElement.SetVisible(false);
                    });
            }
        }
    }
}
