/*
 * Supplies a font for an optional size and an optional language, and reports liveness through
 * Destroyable.
 */
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo
{
	public interface IFontsProvider : Destroyable
	{
		Font GetFont(short? fontSize, Language? language);
	}
}
