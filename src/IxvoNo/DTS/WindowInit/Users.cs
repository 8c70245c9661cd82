// Init data of the Users window: it opens on the whole list, so it carries nothing.
using IxvoNo.Scenario.Windows.WindowInitData.Shared;

namespace IxvoNo.DTS.WindowInit
{
	public struct Users : CollectionInitData
	{
	}
}
