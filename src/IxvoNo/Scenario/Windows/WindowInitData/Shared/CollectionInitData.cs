// Marks the init data of the windows that show a collection (Collection<T>); the init data are structs, so this is an interface.
namespace IxvoNo.Scenario.Windows.WindowInitData.Shared
{
	/// <summary>
	/// Has no members; it only gives the collection windows' init data one shared type.
	/// </summary>
	public interface CollectionInitData
	{
	}
}
