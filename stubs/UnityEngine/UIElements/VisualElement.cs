// Stand-in for Unity's UI Toolkit: the VisualElement tree with names, classes, inline styles,
// callbacks, focus, queries, the scheduler and a plain layout rule (no layout engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        private sealed class Registration
        {
            internal Type EventType;
            internal Delegate Callback;
            internal Action<EventBase> Invoke;
            internal TrickleDown Phase;
        }

        private List<Registration> m_Callbacks;

        // Registering the same callback twice for one phase keeps one registration, as in Unity.
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback is null) return;
            m_Callbacks ??= new List<Registration>();
            foreach (Registration r in m_Callbacks)
                if (r.EventType == typeof(TEventType) && r.Phase == useTrickleDown && r.Callback.Equals(callback)) return;
            m_Callbacks.Add(new Registration { EventType = typeof(TEventType), Callback = callback, Invoke = e => callback((TEventType)e), Phase = useTrickleDown });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            m_Callbacks?.RemoveAll(r => r.EventType == typeof(TEventType) && r.Phase == useTrickleDown && r.Callback.Equals(callback));
        }

        internal bool HasCallbacks(Type eventType) => m_Callbacks is not null && m_Callbacks.Exists(r => r.EventType == eventType);

        // Runs this handler's callbacks of one phase; an exception is logged, as Unity does, and the rest still run.
        internal void InvokeCallbacks(EventBase evt, TrickleDown phase)
        {
            if (m_Callbacks is null) return;
            Type type = evt.GetType();
            foreach (Registration r in m_Callbacks.ToArray())
            {
                if (evt.m_ImmediateStopped) return;
                if (r.Phase != phase || r.EventType != type || !m_Callbacks.Contains(r)) continue;
                try { r.Invoke(evt); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public bool focusable { get; set; }
        public int tabIndex { get; set; }

        public abstract void Focus();
        public abstract void Blur();
    }

    /// <summary>
    /// Only Every, ExecuteLater and Pause are declared; Unity's scheduled item also has Resume,
    /// StartingIn, Until, ForDuration and isActive.
    /// </summary>
    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem ExecuteLater(long delayMs);
        void Pause();
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public readonly struct VisualElementStyleSheetSet
    {
        private readonly VisualElement m_Element;
        internal VisualElementStyleSheetSet(VisualElement element) { m_Element = element; }

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet is null) throw new ArgumentNullException(nameof(styleSheet));
            (m_Element.m_StyleSheets ??= new List<StyleSheet>()).Add(styleSheet);
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement m_Root;
        private readonly string m_Name, m_ClassName;

        internal UQueryBuilder(VisualElement root, string name, string className)
        {
            m_Root = root;
            m_Name = name;
            m_ClassName = className;
        }

        public void ForEach(Action<T> funcCall)
        {
            foreach (T element in ToList()) funcCall(element);
        }

        public List<T> ToList()
        {
            var found = new List<T>();
            m_Root.Collect(m_Name, m_ClassName, found, false);
            return found;
        }
    }

    public class VisualElement : Focusable, IResolvedStyle, IVisualElementScheduler
    {
        private string m_Name = "";
        private readonly List<string> m_Classes = new();
        private readonly List<VisualElement> m_Children = new();
        private readonly InlineStyle m_Style = new();
        private bool m_EnabledSelf = true;
        internal VisualElement m_Parent;
        internal List<StyleSheet> m_StyleSheets;
        internal Panel m_Panel;                 // set on a panel's root only
        internal Rect m_LastLayout;             // the layout last reported by GeometryChangedEvent
        internal bool m_LayoutKnown;
        internal bool m_RepaintDirty = true;

        public string name { get => m_Name; set => m_Name = value ?? ""; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => m_Style;
        public IResolvedStyle resolvedStyle => this;
        public VisualElementStyleSheetSet styleSheets => new(this);
        public IVisualElementScheduler schedule => this;
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public IPanel panel
        {
            get
            {
                VisualElement e = this;
                while (e.m_Parent is not null) e = e.m_Parent;
                return e.m_Panel;
            }
        }

        // ---- hierarchy ----

        public int childCount => m_Children.Count;
        public VisualElement this[int index] => m_Children[index];
        internal List<VisualElement> Children => m_Children;

        public void Add(VisualElement child) => Insert(m_Children.Count, child);

        public void Insert(int index, VisualElement element)
        {
            if (element is null) throw new ArgumentNullException(nameof(element));
            if (element.Contains(this)) throw new ArgumentException("Cannot add an element to itself or to one of its children.");
            if (element.m_Parent == this && m_Children.IndexOf(element) < index) index--;
            element.RemoveFromParent();
            element.m_Parent = this;
            m_Children.Insert(Mathf.Clamp(index, 0, m_Children.Count), element);
        }

        public void Clear()
        {
            foreach (VisualElement child in m_Children.ToArray()) child.RemoveFromParent();
        }

        // True for the element itself and every element below it, as in Unity.
        public bool Contains(VisualElement child)
        {
            for (VisualElement e = child; e is not null; e = e.m_Parent)
                if (e == this) return true;
            return false;
        }

        public void BringToFront()
        {
            if (m_Parent is null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        internal void RemoveFromParent()
        {
            if (m_Parent is null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent = null;
            m_LayoutKnown = false;
        }

        // ---- classes, enabling ----

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !m_Classes.Contains(className)) m_Classes.Add(className);
        }

        public void RemoveFromClassList(string className) => m_Classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => m_Classes.Contains(cls);

        /// <summary>
        /// Only the flag is stored here; Unity's SetEnabled also sets the :disabled pseudo-state,
        /// which style sheets can match.
        /// </summary>
        public void SetEnabled(bool value) => m_EnabledSelf = value;
        internal bool EnabledSelf => m_EnabledSelf;

        internal bool enabledInHierarchy
        {
            get
            {
                for (VisualElement e = this; e is not null; e = e.m_Parent)
                    if (!e.m_EnabledSelf) return false;
                return true;
            }
        }

        // ---- queries (depth first, the element itself included) ----

        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);

        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            var found = new List<T>(1);
            Collect(name, className, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        public UQueryBuilder<VisualElement> Query(string name = null, string className = null) => new(this, name, className);
        public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement => new(this, name, className);

        internal bool Collect<T>(string name, string className, List<T> found, bool firstOnly) where T : VisualElement
        {
            if (this is T match && (string.IsNullOrEmpty(name) || m_Name == name) && (string.IsNullOrEmpty(className) || m_Classes.Contains(className)))
            {
                found.Add(match);
                if (firstOnly) return true;
            }
            foreach (VisualElement child in m_Children)
                if (child.Collect(name, className, found, firstOnly)) return true;
            return false;
        }

        // ---- focus ----

        public override void Focus()
        {
            // Only the focused element is recorded; unlike Unity, no FocusOut, Blur, FocusIn or
            // Focus events are sent.
            if (CanGrabFocus()) ((Panel)panel).focusController.m_Focused = this;
        }

        public override void Blur()
        {
            // No focus events are sent here either, unlike Unity's Blur.
            if (panel is Panel p && p.focusController.m_Focused == this) p.focusController.m_Focused = null;
        }

        internal bool CanGrabFocus() => focusable && panel is not null && enabledInHierarchy && IsShown();

        // ---- pointer capture ----

        public void CapturePointer(int pointerId) => UiLoop.Capture(pointerId, this);
        public bool HasPointerCapture(int pointerId) => UiLoop.Captor(pointerId) == this;
        public void ReleasePointer(int pointerId) => UiLoop.Release(pointerId, this);

        // ---- scheduling and painting ----

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent) => UiLoop.Schedule(this, timerUpdateEvent);

        public void MarkDirtyRepaint() => m_RepaintDirty = true;

        // A control's own reaction to an event (a button click, a slider step), run after the
        // element's callbacks unless the propagation was stopped immediately.
        internal virtual void HandleDefault(EventBase evt) { }

        // ---- display ----

        // Inline display wins; otherwise the element is hidden when a loaded style sheet on it or
        // above it (or the panel's theme) has a plain one-class rule with display: none for one of
        // its classes. No other style sheet rule is applied.
        internal DisplayStyle ResolvedDisplay()
        {
            StyleEnum<DisplayStyle> inline = m_Style.display;
            if (inline.keyword == StyleKeyword.Undefined) return inline.value;
            if (m_Classes.Count == 0) return DisplayStyle.Flex;
            for (VisualElement e = this; e is not null; e = e.m_Parent)
            {
                if (e.m_StyleSheets is not null)
                    foreach (StyleSheet sheet in e.m_StyleSheets)
                        if (sheet && sheet.Hides(m_Classes)) return DisplayStyle.None;
                if (e.m_Panel?.Theme is { } theme && theme.Hides(m_Classes)) return DisplayStyle.None;
            }
            return DisplayStyle.Flex;
        }

        // Displayed: in a panel, with no display: none on the element or above it.
        internal bool IsShown()
        {
            VisualElement e = this;
            for (; e.m_Parent is not null; e = e.m_Parent)
                if (e.ResolvedDisplay() == DisplayStyle.None) return false;
            return e.m_Panel is not null;
        }

        // ---- layout ----

        // The layout rule: a panel's root is the screen divided by the panel scale; an element fills
        // its parent's content rect, except where left/top/right/bottom/width/height (pixels or
        // percent of the parent's content size), marginTop/marginBottom, minHeight and maxWidth are
        // set inline; paddings make the content rect; display: none (on it or above) gives an empty
        // rect. scale and transformOrigin map to world space (rotate is ignored).
        internal struct Geometry
        {
            internal bool Valid, Hidden;
            internal Rect Layout, Content;
            internal float Sx, Sy, Tx, Ty;   // local → world: (Sx·x + Tx, Sy·y + Ty)

            internal Rect World => MapRect(new Rect(0f, 0f, Layout.width, Layout.height));

            internal Rect MapRect(Rect r)
            {
                float x1 = Sx * r.xMin + Tx, x2 = Sx * r.xMax + Tx, y1 = Sy * r.yMin + Ty, y2 = Sy * r.yMax + Ty;
                return new Rect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1));
            }
        }

        private static readonly Rect NaNRect = new(float.NaN, float.NaN, float.NaN, float.NaN);

        internal Geometry ComputeGeometry()
        {
            if (m_Parent is null) return m_Panel?.RootGeometry() ?? new Geometry { Layout = NaNRect, Content = NaNRect };
            Geometry parent = m_Parent.ComputeGeometry();
            return parent.Valid ? ComputeIn(parent) : new Geometry { Layout = NaNRect, Content = NaNRect };
        }

        internal Geometry ComputeIn(in Geometry parent)
        {
            var g = new Geometry { Valid = true, Hidden = parent.Hidden || ResolvedDisplay() == DisplayStyle.None };
            if (g.Hidden)
            {
                g.Layout = g.Content = new Rect(0f, 0f, 0f, 0f);
                g.Sx = parent.Sx; g.Sy = parent.Sy; g.Tx = parent.Tx; g.Ty = parent.Ty;
                return g;
            }
            // Every child is placed in the same content rect, so siblings overlap; Unity's default
            // column flex layout would stack them one under another.
            Rect c = parent.Content;
            Place(m_Style.left, m_Style.right, m_Style.width, default, default, c.width, out float x, out float w);
            Place(m_Style.top, m_Style.bottom, m_Style.height, m_Style.marginTop, m_Style.marginBottom, c.height, out float y, out float h);
            if (m_Style.maxWidth.IsSet) w = Mathf.Min(w, m_Style.maxWidth.value.Resolve(c.width));
            if (m_Style.minHeight.IsSet) h = Mathf.Max(h, m_Style.minHeight.value.Resolve(c.height));
            w = Mathf.Max(0f, w);
            h = Mathf.Max(0f, h);
            g.Layout = new Rect(c.x + x, c.y + y, w, h);
            float pl = Resolve(m_Style.paddingLeft, c.width), pr = Resolve(m_Style.paddingRight, c.width);
            float pt = Resolve(m_Style.paddingTop, c.width), pb = Resolve(m_Style.paddingBottom, c.width);
            // Borders take no room here; in Unity the content rect is also inset by border widths,
            // which this stub's IStyle does not have.
            g.Content = new Rect(pl, pt, Mathf.Max(0f, w - pl - pr), Mathf.Max(0f, h - pt - pb));

            Vector2 s = m_Style.scale.keyword == StyleKeyword.Undefined ? (Vector2)m_Style.scale.value.value : Vector2.one;
            TransformOrigin to = m_Style.transformOrigin.value;
            bool originSet = m_Style.transformOrigin.keyword == StyleKeyword.Undefined;
            float ox = originSet ? to.x.Resolve(w) : w / 2f, oy = originSet ? to.y.Resolve(h) : h / 2f;
            g.Sx = parent.Sx * s.x;
            g.Sy = parent.Sy * s.y;
            g.Tx = parent.Sx * (g.Layout.x + ox - s.x * ox) + parent.Tx;
            g.Ty = parent.Sy * (g.Layout.y + oy - s.y * oy) + parent.Ty;
            return g;
        }

        private static float Resolve(StyleLength length, float size) => length.IsSet ? length.value.Resolve(size) : 0f;

        private static void Place(StyleLength start, StyleLength end, StyleLength size, StyleLength marginStart, StyleLength marginEnd,
            float available, out float position, out float extent)
        {
            float ms = Resolve(marginStart, available), me = Resolve(marginEnd, available);
            if (size.IsSet)
            {
                extent = size.value.Resolve(available);
                position = start.IsSet ? start.value.Resolve(available) + ms
                    : end.IsSet ? available - end.value.Resolve(available) - me - extent : ms;
            }
            else
            {
                float s = Resolve(start, available), e = Resolve(end, available);
                position = s + ms;
                extent = available - s - e - ms - me;
            }
        }

        /// <summary>
        /// Computed anew on each read, so an inline style change shows at once; in Unity, layout
        /// changes only after the panel's next layout pass.
        /// </summary>
        public Rect layout => ComputeGeometry().Layout;
        public Rect contentRect => ComputeGeometry().Content;

        public Rect worldBound
        {
            get
            {
                Geometry g = ComputeGeometry();
                return g.Valid ? g.World : NaNRect;
            }
        }

        public Vector2 WorldToLocal(Vector2 p)
        {
            Geometry g = ComputeGeometry();
            return g.Valid ? new Vector2((p.x - g.Tx) / g.Sx, (p.y - g.Ty) / g.Sy) : new Vector2(float.NaN, float.NaN);
        }

        // ---- resolved style ----

        Color IResolvedStyle.color => Color.black;
        DisplayStyle IResolvedStyle.display => ResolvedDisplay();
        float IResolvedStyle.width => layout.width;
        float IResolvedStyle.height => layout.height;
    }
}
