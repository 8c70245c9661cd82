// Stand-in for Unity's keyboard input and uGUI's selection: the host (the player, or a test) presses and releases
// keys between frames; a key pressed before a frame is "down" during that frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<int> mouseHeld = new HashSet<int>();
        private static readonly HashSet<int> mousePressedThisFrame = new HashSet<int>();

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => mousePressedThisFrame.Contains(button);

        /// <summary>The host's part: the pointer moves to a screen point (pixels, origin bottom-left).</summary>
        public static void MoveMouse(Vector2 position) => mousePosition = position;

        /// <summary>The host's part: a mouse button (0 left, 1 right, 2 middle) goes down, and stays held until released.</summary>
        public static void PressMouseButton(int button)
        {
            if (mouseHeld.Add(button)) mousePressedThisFrame.Add(button);
        }

        public static void ReleaseMouseButton(int button) => mouseHeld.Remove(button);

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

        internal static void EndFrame()
        {
            pressedThisFrame.Clear();
            mousePressedThisFrame.Clear();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Set on enable and never cleared, so a disabled event system stays current; Unity's
        /// current is only ever an enabled event system, or null when none is.
        /// </summary>
        protected override void OnEnable() => current = this;

        /// <summary>Unity's rule: the old selection is told it is deselected, the new one that it is selected.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            var data = new BaseEventData(this);
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            // Each component with the handler interface is told, whether or not it is enabled;
            // Unity's event dispatch skips behaviours that are not active and enabled.
            if (old) foreach (var handler in old.GetComponents<IDeselectHandler>()) handler.OnDeselect(data);
            if (selected) foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(data);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    /// <summary>A UI control that can take the focus; automatic navigation picks the nearest control in a direction.
    /// It keeps its selection state from the pointer events it is sent and shows it through DoStateTransition.</summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        private static readonly List<Selectable> active = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public Animator animator => GetComponent<Animator>();

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled
            : isPointerDown ? SelectionState.Pressed
            : hasSelection ? SelectionState.Selected
            : isPointerInside ? SelectionState.Highlighted
            : SelectionState.Normal;

        /// <summary>Unity's rule: a control inside a CanvasGroup that is not interactable is not interactable either.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.IgnoresParentGroups) return true;
                }
            return true;
        }

        protected override void OnEnable()
        {
            // Unity also marks the control selected here when the event system already has its
            // object selected; this stub starts it unselected until OnSelect arrives.
            active.Add(this);
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            active.Remove(this);
            isPointerInside = isPointerDown = hasSelection = false;
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>Shows the state; the stand-in draws nothing.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void Select()
        {
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>Navigation by the move keys is not rebuilt; the event reaches the overrides.</summary>
        public virtual void OnMove(AxisEventData eventData) { }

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
                // Candidates are screened by their own interactable flag only, not by
                // IsInteractable with its CanvasGroups, and offsets run between transform
                // positions; Unity checks IsInteractable and measures from the point on this
                // control's rect edge in that direction to each candidate's rect centre.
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

    /// <summary>A text field: it keeps its text and raises onValueChanged when the text changes, onEndEdit when the
    /// edit is submitted or the field loses the focus while it was being edited.</summary>
    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class EndEditEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private EndEditEvent m_OnEndEdit = new EndEditEvent();
        private int caret;
        private bool editing;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                // The value is stored as given: contentType is not applied, while Unity's field
                // drops the characters its validation rejects and, on a single line, line breaks.
                if (m_Text == value) return;
                m_Text = value;
                caret = Math.Min(caret, m_Text.Length);
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        public TouchScreenKeyboardType keyboardType
        {
            get => m_KeyboardType;
            set => m_KeyboardType = value;
        }

        public int caretPosition
        {
            get => caret;
            set => caret = Math.Clamp(value, 0, m_Text.Length);
        }

        public OnChangeEvent onValueChanged => m_OnValueChanged;
        public EndEditEvent onEndEdit => m_OnEndEdit;

        public void ActivateInputField()
        {
            // Unity also gives up without a text component that has a font, and otherwise only
            // flags the field to start editing in its next LateUpdate; here it is selected and
            // editing at once.
            if (!IsInteractable() || !isActiveAndEnabled) return;
            Select();
            editing = true;
        }

        /// <summary>The edit ends: onEndEdit with the text, as Unity raises it on submit.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsInteractable() || !isActiveAndEnabled) return;
            editing = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (editing)
            {
                editing = false;
                m_OnEndEdit.Invoke(m_Text);
            }
            base.OnDeselect(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            editing = true;
        }
    }
}
