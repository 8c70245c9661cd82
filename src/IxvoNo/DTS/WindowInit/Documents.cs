/*
 * Init data for the documents collection window, holding one list filter.
 */
using IxvoNo.Scenario.Windows.WindowInitData.Shared;

namespace IxvoNo.DTS.WindowInit
{
	public struct Documents : CollectionInitData
	{
		public enum Filter
		{
			All,
			My,
			/// <summary>
			/// Alias of My, so both compare equal.
			/// </summary>
			MyDocumentsOnly = My
		}

		public Filter filter;
	}
}
