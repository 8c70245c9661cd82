/*
 * Keeps at most one ClipboardContent on a Unity component: Set replaces it, Clear empties it, and
 * TryGet reports presence by a flag rather than by the value.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using IxvoNo.DTS;

namespace IxvoNo.Clipboard {
    public class Clipboard : MonoBehaviour, IClipboard {
        private bool hasContent;
        private ClipboardContent content; 

        public void Set(ClipboardContent content) {
            hasContent = true;
            this.content = content; 
        }

        public bool TryGet(out ClipboardContent content) {
            // The out value is assigned even when empty, so callers get the default value before
            // any Set or after Clear.
            content = this.content;
            return hasContent;
        }

        public void Clear() {
            hasContent = false;
            content = default(ClipboardContent);
        }

    }
}
