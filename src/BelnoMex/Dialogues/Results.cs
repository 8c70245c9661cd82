/*
 * Dialogue outcome codes, used for the no-action, end-of-dialogue and line-finish results in
 * Config.
 */
namespace BelnoMex.Dialogues
{
	public enum Results : int
	{
		None = 0,
		NoAnswer = 1,
		Yes = 10,
		No = 20
	}
}
