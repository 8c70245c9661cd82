/*
 * Menu entry built on a Toggle, with an icon and a TextMeshPro label, in three prefab variants
 * chosen by indent level. Initialize looks up the sprite for an icon type, localizes the label,
 * sets the starting toggle state and then forwards every value change to onClick. SetLabel
 * replaces the label with literal text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Enums;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Localization;

using TMPro;

#pragma warning disable CS0114 //Functions should be hidden with the new keyword

namespace IxvoNo.UI.Controls
{
    public abstract class MainMenuButton : Base
    {
		[SerializeField] private Toggle toggle;
		[SerializeField] private IconLink[] icons;
		[SerializeField] private Image iconPlaceholder;
		[SerializeField] private TMP_Text buttonText;
		
		void SetIcon(IconTypes iconType)
		{
			// Array.Find returns null when no entry has this icon type, and the sprite is then
			// cleared.
			var icon = Array.Find(icons, (x) => x.iconType == iconType);
			iconPlaceholder.sprite = icon == null ? null : icon.icon;
		}


		public static MainMenuButton Create(Transform parent, int indentLevel)
		{
			// Levels 1 and 2 pick their own variants; 0, negative values and anything above 2 fall
			// back to the indent-0 prefab.
			switch (indentLevel)
			{
				case 1: return Create<MainMenuButtonIndent1>(parent);
				case 2: return Create<MainMenuButtonIndent2>(parent);
				default: return Create<MainMenuButtonIndent0>(parent);
			}
		}

		public MainMenuButton Initialize(LocalizationKey buttonTextKey, IconTypes iconType, bool selected, Action onClick)
		{
			SetIcon(iconType);
			Localize(buttonText, buttonTextKey);
			// Set before the listener is added, so the starting state does not fire onClick.
			toggle.isOn = selected;
			// Fires on both switching on and switching off; the new value is not passed on.
			toggle.onValueChanged.AddListener((newVal) => { onClick(); });

			return this;
		}

		public void SetLabel(string labelText)
		{
			SetCustomText(buttonText, labelText);
		}

		/// <summary>
		/// Serializable so the inspector can fill the icons array with type-to-sprite pairs.
		/// </summary>
		[Serializable]
		private class IconLink
		{
			[SerializeField] public IconTypes iconType;
			[SerializeField] public Sprite icon;
		}

		/// <summary>
		/// Unity stores these by number in serialized IconLink entries, so changing a value would
		/// remap existing links.
		/// </summary>
		public enum IconTypes : byte
		{
			Document = 10,
			Documents = 20,
			Team = 30,
			Teams = 40,
			Accounts = 50,
			Settings = 60,
			Language = 70,
			Screenshot = 80,
		}
	}
}
