/*
 * Localization service: it picks the language and looks up texts by key. The text comes back as a
 * string, is written into uGUI Text or TextMeshPro controls, or is exposed as a stateful event.
 * Format arguments are passed through params. SetCustomText writes given text in place of a key's
 * translation. TrySetLanguage returns a promise, and its userCommand flag marks a change requested
 * by the user.
 */
using TMPro;
using UnityEngine.UI;
using IxvoNo.Interfaces.Legacy;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Common.Promises;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.RootInterfaces
{
	public interface ILocalization : IxvoNo.Interfaces.Legacy.ILocalization
	{
		IPromise TrySetLanguage(Language newLanguage, bool userCommand);

		Language GetCurrentLanguage();

		void Localize(Text textControl, LocalizationKey textKey, params object[] args);

		void Localize(Text textControl, LocalizationKeyKeeper textKey, params object[] args);

		void SetCustomText(Text textControl, string text, params object[] args);

		void SetCustomText(Text textControl, string text);

		void Localize(TMP_Text textControl, LocalizationKey textKey, params object[] args);

		void Localize(TMP_Text textControl, LocalizationKeyKeeper textKey, params object[] args);

		void SetCustomText(TMP_Text textControl, string text, params object[] args);

		void SetCustomText(TMP_Text textControl, string text);

		string Localize(LocalizationKeyKeeper textKey, params object[] args);

		string Localize(LocalizationKey textKey, params object[] args);

		IStatefulEvent<string> GetLocalization(LocalizationKey textKey, params object[] args);

		IStatefulEvent<string> GetLocalization(string textKey, params object[] args);
	}
}
