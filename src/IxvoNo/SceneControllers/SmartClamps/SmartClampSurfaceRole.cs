/*
 * Role of a clamp surface: wall or roof.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
	public enum SmartClampSurfaceRole
	{
		Wall,
		Roof,
	}
}
