/*
 * Fills the popup's layout panel with one color swatch per given color and adds a cancel button at
 * the lower left. Tapping a swatch passes its color to onColorSelected.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	public class ColorSelector : BasePopup<SelectorPopup>
	{
		Controls.Cancel noButton;

		public IPromise Initialize(Color[] colors, Action<ButtonProcessResultCallbacks> onCancel, Action<Color> onColorSelected)
		{
			CreateLayout();
			for (var i = 0; i < colors.Length; i++)
			{
				// Declaring the local inside the loop gives each closure its own color rather than
				// a shared loop index.
				var color = colors[i];
				var item = InstantiateControl<Controls.ProductOptionColor>(Layout.panel.transform);
				item.Initialize(color, () =>
				{
					onColorSelected(color);
				});
				item.SetLabelEmpty();
			}

			noButton = AddRoundButton<Controls.Cancel>(Anchor.LowerLeft);
			noButton.Initialize(onCancel);
			
			return new Deferred().Resolve();
		}
	}
}
