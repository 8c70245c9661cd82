// Stand-in for Unity's keyboard input and uGUI's selection: the host (the player, or a test) presses and releases
// keys between frames; a key pressed before a frame is "down" during that frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();

        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => pressedThisFrame.Count > 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressedThisFrame.Contains(key);

        /// <summary>The host's part: a key goes down (and stays held until released).</summary>
        public static void PressKey(KeyCode key)
        {
            if (held.Add(key)) pressedThisFrame.Add(key);
        }

        public static void ReleaseKey(KeyCode key) => held.Remove(key);

        internal static void EndFrame() => pressedThisFrame.Clear();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI control that can take the focus; automatic navigation picks the nearest control in a direction.</summary>
    public class Selectable : MonoBehaviour
    {
        private static readonly List<Selectable> active = new List<Selectable>();

        public bool interactable { get; set; } = true;

        private void OnEnable() => active.Add(this);
        private void OnDisable() => active.Remove(this);

        public void Select() => EventSystems.EventSystem.current?.SetSelectedGameObject(gameObject);

        public Selectable FindSelectableOnRight() => FindSelectable(Vector3.right);
        public Selectable FindSelectableOnLeft() => FindSelectable(Vector3.left);
        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        /// <summary>Unity's scoring: the candidate in front with the best (alignment / squared distance).</summary>
        private Selectable FindSelectable(Vector3 direction)
        {
            Selectable best = null;
            float bestScore = 0;
            foreach (var candidate in active)
            {
                if (candidate == this || !candidate.interactable) continue;
                var offset = candidate.transform.position - transform.position;
                float dot = Vector3.Dot(direction, offset);
                if (dot <= 0) continue;
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore) (best, bestScore) = (candidate, score);
            }
            return best;
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
