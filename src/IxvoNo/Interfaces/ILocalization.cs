/*
 * Language packs: lists pack ids, loads a pack's key-value pairs, and sets or deletes single
 * translations.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface ILocalization {

		IPromise<string[]> GetAll ();
		IPromise<KeyValuePairs> GetById (string languagePackId);
		IPromise SetTranslation (string languagePackId, string key, string value);
		IPromise DeleteTranslation (string languagePackId, string key);

	}

}
