/*
 * Implements an HSV color picker popup. Initialize splits the starting color into the hue,
 * saturation and value fields. Pointer events on HueSlider edit those fields, then UpdateUIColors
 * pushes them to the marker position, the gradient material, the swatch and the text readout. A
 * press inside the ring around HueAnchor starts hue rotation, which lasts until release; any other
 * drag shifts saturation and value by the pointer delta. Submit hands the current HSV color to the
 * callback.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.uGUIForms.Overrides;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
	[ResourcesPath("UI/Forms/ColorPicker")]
	public class ColorPicker : BasePopup<Layouts.BasePopup>
	{
		#region Serialized fields
		public ButtonDraggable HueSlider;
		public RectTransform HueAnchor;
		public RectTransform HueSlideArea;
		public Material ColorPickerSelectedColorGradientMaterial;
		public Image ColorIndicator;
		public TMP_Text ColorInformer;
		public ButtonDraggable ColorPalette;
		public Button SubmitButton;
		public float MinHueRingRadius;
		public float MaxHueRingRadius;
		#endregion
		
		private float hue;
		private float saturation;
		private float value;
		private bool hueRotatingMode;
		
		public IPromise Initialize(Color currentColor, Action<Color> onColorSelected)
		{
			// HueSlider receives all pointer input, while the palette gets an empty handler.
			HueSlider.onEvent = OnDragEvent;
			ColorPalette.onEvent = (x, y) => { };
			SubmitButton.onClick.AddListener(() =>
			{
				onColorSelected(hue.FromHSV(saturation, value));
			});
			var hsv = currentColor.ToHSV();
			hue = hsv[0];
			saturation = hsv[1];
			this.value = hsv[2];
			UpdateUIColors();
			return new Deferred().Resolve();
		}

		private void OnDragEvent(PointerEventTypes pType, UnityEngine.EventSystems.PointerEventData pData)
		{
			// The position is in HueAnchor's local space. Since UpdateUIColors moves HueAnchor to
			// the saturation/value marker, the ring is measured around the marker.
			Vector2 localPos = HueAnchor.InverseTransformPoint(pData.position);
			if (pType == PointerEventTypes.Down)
			{
				// Squared lengths avoid a square root. With radii 100 and 150, a press 120 units
				// away gives 14400, which lies between 10000 and 22500 and enters hue mode. A
				// press outside the ring matches no branch and changes nothing.
				if (localPos.sqrMagnitude > MinHueRingRadius * MinHueRingRadius &&
				    localPos.sqrMagnitude < MaxHueRingRadius * MaxHueRingRadius)
				{
					hueRotatingMode = true;
					return;
				}
			}
			
			if (pType == PointerEventTypes.Drag)
			{
				if (hueRotatingMode)
				{
					// Vector3.Angle returns 0 to 180 degrees, and the sign of x extends the range
					// to -180 to 180. For example, (1,1) gives 45 and (-1,0) gives -90.
					hue = Vector3.Angle(Vector3.up, localPos) * Mathf.Sign(localPos.x);
					UpdateUIColors();
				}
				else
				{
					// The screen-pixel delta is divided by the area's size in screen pixels, so a
					// drag across the whole area changes the value by 1. For example, width 200,
					// scale 2 and delta 40 add 0.1; Clamp01 keeps the result within 0 to 1.
					saturation = Mathf.Clamp01(saturation +
					                           (pData.delta.x / (Canvas.scaleFactor * (HueSlideArea.rect.xMax - HueSlideArea.rect.xMin))));
					value = Mathf.Clamp01(value +
					                      (pData.delta.y / (Canvas.scaleFactor * (HueSlideArea.rect.yMax - HueSlideArea.rect.yMin))));
					UpdateUIColors();
				}
				return;
			}

			if (pType == PointerEventTypes.Up)
			{
				// Release ends hue mode, so later drags edit saturation and value unless the next
				// press lands in the ring.
				hueRotatingMode = false;
				return;
			}
		}

		private void UpdateUIColors()
		{
			var actualColor = hue.FromHSV(saturation, value);
			// The marker is placed by lerp. For example, saturation 0.5 between xMin -100 and xMax
			// 100 gives x = 0.
			HueAnchor.anchoredPosition =
				new Vector2(
					Mathf.Lerp(HueSlideArea.rect.xMin, HueSlideArea.rect.xMax, saturation),
					Mathf.Lerp(HueSlideArea.rect.yMin, HueSlideArea.rect.yMax, value));
				// The gradient material is tinted with the pure hue, while the indicator shows the
				// full HSV color.
				ColorPickerSelectedColorGradientMaterial.SetColor("_Color", hue.ColorFromHue());
			ColorIndicator.color = actualColor;
			ColorInformer.text = actualColor.ToWebString();
		}
	}
}
