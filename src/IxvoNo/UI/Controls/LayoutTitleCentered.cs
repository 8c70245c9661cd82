/*
 * Centered header row created from its prefab; Initialize puts localized text for the given key
 * into the TextMeshPro header and returns the instance for chaining.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;

using TMPro;
using IxvoNo.UI.Forms;
using IxvoNo.Root;


namespace IxvoNo.UI.Controls
{
    [ResourcesPath("UI/Controls/LayoutTitleCentered")]
    public class LayoutTitleCentered : Base
    {
		[SerializeField] private TMP_Text headerText;

		public static LayoutTitleCentered Create(Transform parent)
		{
			return Base.Create<LayoutTitleCentered>(parent);
		}

		public LayoutTitleCentered Initialize(IxvoNo.DTS.Enums.LocalizationKey headerTextKey)
		{
			Localize(headerText, headerTextKey);

			return this;
		}
	}
}
