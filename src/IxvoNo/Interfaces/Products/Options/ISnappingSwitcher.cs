using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces.Products.Options
{
	public interface ISnappingSwitcher : IBaseOption
	{
		/// <summary>
		/// Fires property value changed event
		/// </summary>
		bool ValueBool { get; set; }

		/// <summary>
		/// Returns the key, not text; resolve it through ILocalization.
		/// </summary>
		LocalizationKeyKeeper GetLocalization();
	}
}
