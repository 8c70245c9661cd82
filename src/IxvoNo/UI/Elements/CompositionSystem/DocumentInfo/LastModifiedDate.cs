/*
 * Shows the existing document's last-modified time, stored as Unix seconds, in local time, and
 * hides the text for empty or create-new entries.
 */
using System;
using IxvoNo.FenleLin.UI;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class LastModifiedDate : Extension
	{
		[SerializeField] private TextLocalizator localizator;

		protected override void OnRootInit()
		{
			if (InfoRoot.InitData.existing.HasValue)
			{
				localizator.SetVisible(true);
				var lastModifiedDateOffset = DateTimeOffset.FromUnixTimeSeconds(InfoRoot.InitData.existing.Value.lastModifiedDate);
				// ToLocalTime treats this unspecified-kind value as UTC.
				localizator.Init(lastModifiedDateOffset.DateTime.ToLocalTime().ToString());
			}
			else
			{
				localizator.SetVisible(false);
			}
		}
	}
}
