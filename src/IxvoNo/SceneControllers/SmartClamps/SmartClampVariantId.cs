/*
 * Clamp variants named by the surface kind on each side, covering all four pairings.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
	public enum SmartClampVariantId
	{
		EGFToEGF,
		EGFToELB,
		ELBToEGF,
		ELBToELB,
	}
}
