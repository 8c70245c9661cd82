/*
 * Shows the existing document's name in the label and hides the label when the element is empty or
 * in create-new mode.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class Name : Extension
	{
		[SerializeField] private TextLocalizator localizator;

		protected override void OnRootInit()
		{
			if (InfoRoot.InitData.existing.HasValue)
			{
				localizator.SetVisible(true);
				var name = InfoRoot.InitData.existing.Value.documentName;
				// A null or empty name shows the localized unknown text instead of a blank label.
				if (String.IsNullOrEmpty(name))
				{
					this.localizator.Init(LocalizationKey.Unknown);
				}
				else
				{
					this.localizator.Init(name);
				}
			}
			else
			{
				localizator.SetVisible(false);
			}
		}
	}
}
