// Stand-in for TextMeshPro: TMP_InputField, which keeps its text and caret and raises onValueChanged.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";
        private int m_AnchorPosition, m_FocusPosition;

        public OnChangeEvent onValueChanged { get; set; } = new();

        /// <summary>A change raises onValueChanged, also when a listener sets the text again.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_AnchorPosition = Clamp(m_AnchorPosition);
                m_FocusPosition = Clamp(m_FocusPosition);
                onValueChanged.Invoke(m_Text);
            }
        }

        // Without rich text the caret and string positions are the same; setting either collapses the selection.
        public int caretPosition { get => m_FocusPosition; set => m_AnchorPosition = m_FocusPosition = Clamp(value); }
        public int stringPosition { get => m_FocusPosition; set => m_AnchorPosition = m_FocusPosition = Clamp(value); }
        public int selectionAnchorPosition { get => m_AnchorPosition; set => m_AnchorPosition = Clamp(value); }
        public int selectionFocusPosition { get => m_FocusPosition; set => m_FocusPosition = Clamp(value); }

        private int Clamp(int position) => Mathf.Clamp(position, 0, m_Text.Length);
    }
}
