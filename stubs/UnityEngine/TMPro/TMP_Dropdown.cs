// Stand-in for TextMeshPro: TMP_Dropdown, which keeps the chosen index and raises onValueChanged.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new();

        // The options are not kept, so the index is not clamped to them; -1 is a dropdown's placeholder.
        public int value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
