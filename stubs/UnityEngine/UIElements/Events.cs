// Stand-in for Unity's UI Toolkit: the events the scripts register, their callback phases, and KeyCode.
namespace UnityEngine
{
    // Unity's values for the keys that the scripts compare against.
    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
    }
}

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler { }

    public abstract class EventBase
    {
        internal bool m_Stopped, m_ImmediateStopped;
        // Set by FocusController.IgnoreEvent: the focus controller leaves the event (and, for a key,
        // the navigation it would make) alone.
        internal bool m_Ignored;
        // Set by a control's own handling (a slider step): the key makes no navigation event.
        internal bool m_Handled;

        public IEventHandler target { get; internal set; }

        // Events that go to their target only, with no trickle-down or bubble-up.
        internal virtual bool Propagates => true;

        public void StopPropagation() => m_Stopped = true;

        public void StopImmediatePropagation() => m_Stopped = m_ImmediateStopped = true;
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
        internal override bool Propagates => false;
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        // 0 left, 1 right; -1 when no button changed (moves, enter, leave).
        public int button { get; internal set; } = -1;
        public int clickCount { get; internal set; }
        public int pointerId { get; internal set; }
        // In panel coordinates (the space of worldBound).
        public Vector3 position { get; internal set; }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }

    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        internal override bool Propagates => false;
    }

    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        internal override bool Propagates => false;
    }

    public class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
    {
        internal override bool Propagates => false;
    }

    public class WheelEvent : EventBase<WheelEvent>
    {
        // y is positive when the wheel turns down (towards the user), as in UI Toolkit.
        public Vector3 delta { get; internal set; }
    }

    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyCode keyCode { get; internal set; }
        public bool shiftKey { get; internal set; }
    }

    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { Left, Up, Right, Down, Next, Previous }
        public Direction direction { get; internal set; }
    }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T newValue { get; internal set; }
    }
}
