/*
 * Surface kinds for smart clamps; Edge is an alias with EGF's value.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
	public enum SmartClampSurfaceKind
	{
		EGF,
		ELB,
		Edge = EGF,
	}
}
