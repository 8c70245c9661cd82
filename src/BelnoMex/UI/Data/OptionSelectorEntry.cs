/*
 * One selectable option: its id and the localization key for its shown name.
 */
using IxvoNo.DTS.Localization;

namespace BelnoMex.UI.Data
{
	public struct OptionSelectorEntry
	{
		public string optionId;
		public LocalizationKeyKeeper nameKey;
	}
}
