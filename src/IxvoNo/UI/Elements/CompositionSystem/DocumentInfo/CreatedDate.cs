/*
 * Shows the existing document's creation time, stored as Unix seconds, in local time, and hides
 * the text in the other modes.
 */
using System;
using IxvoNo.FenleLin.UI;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class CreatedDate : Extension
	{
		[SerializeField] private TextLocalizator localizator;

		protected override void OnRootInit()
		{
			if (InfoRoot.InitData.existing.HasValue)
			{
				localizator.SetVisible(true);
				var createdDateOffset = DateTimeOffset.FromUnixTimeSeconds(InfoRoot.InitData.existing.Value.createdDate);
				// The offset's DateTime has an unspecified kind, which ToLocalTime treats as UTC.
				localizator.Init(createdDateOffset.DateTime.ToLocalTime().ToString());
			}
			else
			{
				localizator.SetVisible(false);
			}
		}
	}
}
