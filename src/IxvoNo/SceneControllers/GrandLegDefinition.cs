/*
 * Clamp head positions for a leg: left, middle or right.
 */
using IxvoNo.Data.Enums;

namespace IxvoNo.SceneControllers
{
	public enum GrandFabricLegClampHead
	{
		Left, Middle, Right
	}
}
