// The two InitData cases that carry no data: an empty row and a row for creating a new entry.
namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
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
