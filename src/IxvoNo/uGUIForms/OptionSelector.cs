/*
 * A popup that lists options as toggles, with optional thumbnails, plus a lower-centre cancel
 * button that runs onCancel. The toggle matching currentOption starts switched on. When a toggle
 * turns on, every toggle is updated so that only that one stays on, and onOptionSelected receives
 * its option. Toggles turning off trigger nothing.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
	public class OptionSelector : BasePopup<SelectorPopup>
	{
		private List<ProductsListCategory> toggles = new List<ProductsListCategory>();
		private Cancel cancel;

		public IPromise Initialize(LocalizationKeyKeeper[] options, Sprite[] thumbnails, LocalizationKeyKeeper currentOption, Action<LocalizationKeyKeeper> onOptionSelected, Action<ButtonProcessResultCallbacks> onCancel)
		{
			CreateLayout();
			Layout.panel.gameObject.AddComponent<ToggleGroup>();
			for (int i = 0; i < options.Length; i++)
			{
				var option = options[i];
				var toggle = InstantiateControl<ProductsListCategory>(Layout.panel.transform);
				// The handler captures option and toggle from this iteration, so each toggle
				// reports its own option.
				toggle.Initialize(option.Equals(currentOption), isOn => {
					if (isOn) {
						foreach(var tgl in toggles) {
							// The reference comparison switches on only the toggle that fired and
							// switches off all others.
							tgl.isOn = tgl == toggle;
						}
						onOptionSelected(option);
					}
				});
				toggle.SetLabel(option);

				// Thumbnails are looked up by option index, so a non-null array needs at least as
				// many entries as there are options.
				if (thumbnails != null)
				{
					toggle.SetThumbnailSprite(thumbnails[i]);
				}
				else
				{
					toggle.AlignTextToCenter();
				}

				toggles.Add(toggle);
			}

			cancel = AddRoundButton<Cancel>(Anchor.LowerCenter, 1f);
			cancel.Initialize(onCancel);
			
			return new Deferred().Resolve();
		}
	}
}
