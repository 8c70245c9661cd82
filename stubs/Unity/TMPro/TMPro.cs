// Stand-in for TextMeshPro (TMPro): the text components keep their text and settings, the input field keeps its
// text and raises onValueChanged / onEndEdit as TextMeshPro does. Nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// TextMeshPro's enum has more members, such as justified, flush and baseline alignments, which
    /// this stub lacks.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }

    /// <summary>
    /// TextMeshPro also defines Superscript, Subscript and Highlight styles, which this stub lacks.
    /// </summary>
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public void SetText(string sourceText) => text = sourceText;

        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A text field: text raises onValueChanged when it changes, the end of an edit raises onEndEdit.</summary>
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected bool m_OnFocusSelectAll = true;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private int position;
        private bool editing;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            position = Math.Min(position, m_Text.Length);
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }

        public int stringPosition
        {
            get => position;
            set => position = Math.Clamp(value, 0, m_Text.Length);
        }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public void ActivateInputField()
        {
            if (!IsInteractable() || !isActiveAndEnabled) return;
            Select();
            editing = true;
        }

        /// <summary>The edit ends: onEndEdit with the text, as TextMeshPro raises it on submit.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsInteractable() || !isActiveAndEnabled) return;
            editing = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            editing = true;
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
    }
}
