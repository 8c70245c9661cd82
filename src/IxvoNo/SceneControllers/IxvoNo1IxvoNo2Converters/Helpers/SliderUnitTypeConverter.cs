/*
 * Maps the UI slider control's modes to the shared slider unit types and back. Degrees, Percents,
 * Units and Numbers map one-to-one. Any other value becomes None in one direction and Degrees in
 * the other, so None converts to Degrees and comes back as Degrees.
 */
using IxvoNo.uGUIForms.Controls;
using SliderControlModes = IxvoNo.uGUIForms.Controls.SliderControl.SliderControlModes;
using SliderUnitType = ProductCreator.Runtime.Shared.Enums.SliderUnitType;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters.Helpers
{
	internal static class SliderUnitTypeConverter
	{
		internal static SliderUnitType Convert(SliderControlModes sliderControlModes)
		{
			switch (sliderControlModes)
			{
				case SliderControlModes.Degrees: return SliderUnitType.Degrees;
				case SliderControlModes.Percents: return SliderUnitType.Percents;
				case SliderControlModes.Units: return SliderUnitType.Units;
				case SliderControlModes.Numbers: return SliderUnitType.Numbers;
				default: return SliderUnitType.None;
			}
		}

		internal static SliderControlModes Convert(SliderUnitType sliderUnitType)
		{
			switch (sliderUnitType)
			{
				case SliderUnitType.Degrees: return SliderControlModes.Degrees;
				case SliderUnitType.Percents: return SliderControlModes.Percents;
				case SliderUnitType.Units: return SliderControlModes.Units;
				case SliderUnitType.Numbers: return SliderControlModes.Numbers;
				default: return SliderControlModes.Degrees;
			}
		}
	}
}
