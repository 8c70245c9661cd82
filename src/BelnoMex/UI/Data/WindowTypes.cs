/*
 * Presentation kinds for UI windows: full screen, popup or modal.
 */
namespace BelnoMex.UI.Data
{
	public enum WindowTypes : int
	{
		FullScreen = 0,
		Popup = 1,
		Modal = 2
	}
}
