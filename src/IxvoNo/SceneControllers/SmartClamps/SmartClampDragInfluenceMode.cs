/*
 * Modes for how a clamp drag acts: ClampOnly, DriveConnectedAssembly or FollowLocked.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
	public enum SmartClampDragInfluenceMode
	{
		ClampOnly,
		DriveConnectedAssembly,
		FollowLocked,
	}
}
