/*
 * Enumerates client builds as eighteen members with implicit values from zero, so inserting or
 * reordering shifts every later value.
 */
namespace IxvoNo.Configuration
{
	public enum Client
	{
		Art,
		Dev,
		DevExternalRenderer,
		IxvoNo,
		IxvoNoExternalRenderer,
		AlleDex,
		AlleDexExternalRenderer,
		GalbeRa,
		MelneZoExternalRenderer,
		EveProducts,
		EveExternalRenderer,
		Expand,
		ExpandExternalRenderer,
		ExpandDev,
		Local,
		Ultima,
		UltimaExternalRenderer,
		Player
	}
}
