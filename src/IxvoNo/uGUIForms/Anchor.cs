/*
 * Placement of a form on screen. Hidden is 0, the nine grid positions take 1 to 9, and 10 sits
 * next to the main menu button.
 */
namespace IxvoNo.uGUIForms
{
	public enum Anchor
	{
		Hidden = 0,
		UpperLeft = 1,
		UpperCenter = 2,
		UpperRight = 3,
		MiddleLeft = 4,
		MiddleCenter = 5,
		MiddleRight = 6,
		LowerLeft = 7,
		LowerCenter = 8,
		LowerRight = 9,

		UpperLeftNextToMainMenuButton = 10
	}
}
