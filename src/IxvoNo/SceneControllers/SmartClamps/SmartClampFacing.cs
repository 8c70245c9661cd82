/*
 * Which side a smart clamp faces: front or back.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
	public enum SmartClampFacing
	{
		Front,
		Back,
	}
}
