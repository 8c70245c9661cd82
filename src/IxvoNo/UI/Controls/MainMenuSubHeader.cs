/*
 * Header row loaded from its prefab; Initialize writes localized text for the given key into the
 * header and returns the instance.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;
using TMPro;

namespace IxvoNo.UI.Controls
{
    [ResourcesPath("UI/Controls/MainMenuSubHeader")]
    public class MainMenuSubHeader : Base
    {
		[SerializeField] private TMP_Text headerText;

		public static MainMenuSubHeader Create(Transform parent)
		{
			return Base.Create<MainMenuSubHeader>(parent);
		}

		public MainMenuSubHeader Initialize(IxvoNo.DTS.Enums.LocalizationKey headerTextKey)
		{
			Localize(headerText, headerTextKey);

			return this;
		}
	}
}
