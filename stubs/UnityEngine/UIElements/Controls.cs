// Stand-in for Unity's UI Toolkit: the controls (Label, Button, Image, Slider, Toggle, ScrollView,
// TemplateContainer) and ScaleMode. They keep their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only Horizontal is defined, unlike Unity, which also has Vertical, so the vertical key cases
    /// in Slider.HandleDefault never match.
    /// </summary>
    public enum SliderDirection { Horizontal }

    public class TemplateContainer : VisualElement { }

    public class ScrollView : VisualElement
    {
        /// <summary>
        /// Stored as set, with nothing scrolled and no clamping to the content size, which Unity's
        /// ScrollView applies.
        /// </summary>
        public Vector2 scrollOffset { get; set; }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            if (clickEvent is not null) clicked += clickEvent;
        }

        internal void Click()
        {
            try { clicked?.Invoke(); }
            catch (Exception exception) { Debug.LogException(exception); }
        }

        internal override void HandleDefault(EventBase evt)
        {
            if (evt is NavigationSubmitEvent || UiLoop.IsClick(this, evt)) Click();
        }
    }

    public class Image : VisualElement
    {
        private Texture m_Image;
        private VectorImage m_VectorImage;

        // Setting one source clears the other, as Unity does.
        public Texture image
        {
            get => m_Image;
            set { m_Image = value; if (value is not null) m_VectorImage = null; }
        }

        public VectorImage vectorImage
        {
            get => m_VectorImage;
            set { m_VectorImage = value; if (value is not null) m_Image = null; }
        }

        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
    }

    // The value of a field; setting `value` raises ChangeEvent<T> when it changes.
    public abstract class BaseField<TValueType> : VisualElement
    {
        private TValueType m_Value;
        private Label m_Label;

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                TValueType next = Coerce(value);
                if (EqualityComparer<TValueType>.Default.Equals(next, m_Value)) return;
                m_Value = next;
                // Only newValue is filled in; this stub's ChangeEvent has no previousValue, which
                // Unity's ChangeEvent carries.
                UiLoop.Dispatch(new ChangeEvent<TValueType> { newValue = next }, this, false);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = Coerce(newValue);

        public bool RegisterValueChangedCallback(EventCallback<ChangeEvent<TValueType>> callback)
        {
            RegisterCallback(callback);
            return true;
        }

        internal virtual TValueType Coerce(TValueType v) => v;

        // The field's label (the UXML `label` attribute), a Label in front of the input.
        internal void SetLabel(string text)
        {
            if (m_Label is null)
            {
                m_Label = new Label();
                m_Label.AddToClassList("unity-base-field__label");
                Insert(0, m_Label);
            }
            m_Label.text = text;
        }
    }

    public class Slider : BaseField<float>
    {
        private float m_Low, m_High;
        internal SliderDirection m_Direction;

        public Slider() : this(0f, 10f) { }

        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal)
        {
            focusable = true;
            m_Low = start;
            m_High = end;
            m_Direction = direction;
            SetValueWithoutNotify(start);
        }

        // Changing the range keeps the value inside it, without notifying.
        public float lowValue { get => m_Low; set { m_Low = value; SetValueWithoutNotify(this.value); } }
        public float highValue { get => m_High; set { m_High = value; SetValueWithoutNotify(this.value); } }
        public float pageSize { get; set; }

        internal override float Coerce(float v) => Mathf.Clamp(v, Mathf.Min(m_Low, m_High), Mathf.Max(m_Low, m_High));

        // Keys on the focused slider: the arrows along its direction step by pageSize (1 % of the
        // range when pageSize is 0), Home and End go to the ends. A step makes no navigation event.
        internal override void HandleDefault(EventBase evt)
        {
            if (evt is not KeyDownEvent key || key.target != this) return;
            float step = pageSize > 0f ? pageSize : Mathf.Abs(m_High - m_Low) / 100f;
            bool horizontal = m_Direction == SliderDirection.Horizontal;
            float? next = key.keyCode switch
            {
                KeyCode.LeftArrow when horizontal => value - step,
                KeyCode.RightArrow when horizontal => value + step,
                KeyCode.DownArrow when !horizontal => value - step,
                KeyCode.UpArrow when !horizontal => value + step,
                KeyCode.Home => m_Low,
                KeyCode.End => m_High,
                _ => null,
            };
            if (next is null) return;
            value = next.Value;
            key.m_Handled = true;
        }
    }

    public class Toggle : BaseField<bool>
    {
        private readonly VisualElement m_Input;
        private Label m_Text;

        public Toggle()
        {
            focusable = true;
            AddToClassList("unity-toggle");
            m_Input = new VisualElement();
            m_Input.AddToClassList("unity-toggle__input");
            var checkmark = new VisualElement();
            checkmark.AddToClassList("unity-toggle__checkmark");
            m_Input.Add(checkmark);
            Add(m_Input);
        }

        // Shown by a Label next to the checkmark.
        public string text
        {
            get => m_Text?.text;
            set
            {
                if (m_Text is null)
                {
                    m_Text = new Label();
                    m_Text.AddToClassList("unity-toggle__text");
                    m_Input.Add(m_Text);
                }
                m_Text.text = value;
            }
        }

        internal override void HandleDefault(EventBase evt)
        {
            if (evt is NavigationSubmitEvent || UiLoop.IsClick(this, evt)) value = !value;
        }
    }
}
