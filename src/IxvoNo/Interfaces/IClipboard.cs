/*
 * Clipboard of ClipboardContent that can be set, read with the Try pattern, or cleared.
 */
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IClipboard {

		void Set (ClipboardContent content);
		bool TryGet (out ClipboardContent content);
		void Clear ();

	}

}
