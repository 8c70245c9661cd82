/*
 * Legacy localization part: lookup by key, plus loading, editing, clearing and saving key-value
 * pairs.
 */
using IxvoNo.DTS;

namespace IxvoNo.Interfaces.Legacy {

	public partial interface ILocalization {

		string Get (string key);

		void Load (KeyValuePairs pairs);
		void Save ();

		void Set (string key, string value);
		void Remove (string key);
		void RemoveAll ();

    }

}
