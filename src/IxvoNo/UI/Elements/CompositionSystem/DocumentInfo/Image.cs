/*
 * Shows a document's thumbnail and falls back to the app brand logo while none is known or loaded.
 * Each init resets to the logo, then requests the thumbnail asynchronously when the revision names
 * one.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class Image : Extension
	{
		[SerializeField] private ElementBase mainImageElement;
		[SerializeField] private RawImage mainImage;
		[SerializeField] private ElementBase fallbackImageElement;
		[SerializeField] private UnityEngine.UI.Image fallbackImage;

		protected override void OnRootInit()
		{
			// Captured so that a reply meant for an earlier init can be recognized and dropped.
			var lastInitCounter = this.InfoRoot.InitCounter;
			fallbackImage.sprite = Scenario.GetApplicationBrandLogo();
			mainImageElement.SetVisible(false);
			fallbackImageElement.SetVisible(true);

			if (InfoRoot.InitData.existing.HasValue)
			{
				var existing = InfoRoot.InitData.existing.Value;
				if (existing.thumbnailId.HasValue)
				{
					Scenario.GetImage(existing.thumbnailId.Value)
					        .Done(texture =>
					        {
						        // Skips the reply if this component was destroyed (Unity's null
						        // check) or the root was re-initialized in the meantime.
						        if (this == null || lastInitCounter != this.InfoRoot.InitCounter) return;
						        mainImage.texture = texture;
						        mainImageElement.SetVisible(true);
						        fallbackImageElement.SetVisible(false);
					        });
				}
			}
		}
	}
}
