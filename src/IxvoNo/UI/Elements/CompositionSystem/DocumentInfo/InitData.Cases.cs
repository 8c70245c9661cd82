// The two InitData cases that carry no data: an empty document row and a row for creating a new document.
namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public partial struct InitData
	{
		/// <summary>
		/// Markers without fields: only whether the InitData field is set matters.
		/// </summary>
		public struct Empty { }

		public struct CreateNew { }
	}
}
