// Stand-in for Unity's UI Toolkit: the runtime panels' work each frame (the scheduler, geometry
// events and repaint left from the last frame, then this frame's keyboard and pointer input from
// the Input System stand-in), and event dispatch.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Runs the UI Toolkit work of the live panels each frame. Scheduled items run first, then
    /// GeometryChangedEvent and generateVisualContent go to changed elements, and last this frame's
    /// key presses and mouse input become events sent through Dispatch. The panels, scheduled
    /// items, pointer captures, hover and press history are static state that Reset clears whenever
    /// the runtime resets.
    /// </summary>
    internal static class UiLoop
    {
        private const int MousePointerId = 0;
        private const float DoubleClickTime = 0.5f;

        private sealed class ScheduledItem : IVisualElementScheduledItem
        {
            internal VisualElement Element;
            internal Action Action;
            internal long Start, Delay, Interval = -1, LastRun = -1;

            public IVisualElementScheduledItem Every(long intervalMs)
            {
                Interval = intervalMs;
                return this;
            }

            public IVisualElementScheduledItem ExecuteLater(long delayMs)
            {
                Start = Now;
                Delay = delayMs;
                LastRun = -1;
                if (!s_Items.Contains(this)) s_Items.Add(this);
                return this;
            }

            public void Pause() => s_Items.Remove(this);
        }

        private static readonly List<Panel> s_Panels = new();
        private static readonly List<ScheduledItem> s_Items = new();
        private static readonly Dictionary<int, VisualElement> s_Captures = new();
        private static VisualElement s_Hover;
        private static Vector2? s_LastPointer;
        private static float s_LastPressTime;
        private static Vector2 s_LastPressPosition;
        private static int s_LastPressButton, s_ClickCount;

        // The Input System's key control names, and the KeyCode of their KeyDownEvent.
        private static readonly (string Name, KeyCode Code)[] s_Keys =
        {
            ("escape", KeyCode.Escape), ("tab", KeyCode.Tab), ("space", KeyCode.Space), ("enter", KeyCode.Return),
            ("numpadEnter", KeyCode.KeypadEnter), ("upArrow", KeyCode.UpArrow), ("downArrow", KeyCode.DownArrow),
            ("leftArrow", KeyCode.LeftArrow), ("rightArrow", KeyCode.RightArrow), ("home", KeyCode.Home), ("end", KeyCode.End),
            ("pageUp", KeyCode.PageUp), ("pageDown", KeyCode.PageDown), ("insert", KeyCode.Insert),
        };

        static UiLoop()
        {
            // Touching the keyboard first makes the Input System apply its feed before this runs each frame.
            _ = Keyboard.current;
            Runtime.FrameStarted += Tick;
            Runtime.Resetting += Reset;
            Reset();
        }

        private static long Now => (long)Math.Round(Time.unscaledTime * 1000.0);

        private static void Reset()
        {
            s_Panels.Clear();
            s_Items.Clear();
            s_Captures.Clear();
            s_Hover = null;
            s_LastPointer = null;
            s_LastPressTime = float.NegativeInfinity;
            s_LastPressButton = -1;
            s_ClickCount = 0;
        }

        // ---- panels ----

        internal static Panel PanelFor(PanelSettings settings)
        {
            Panel panel = s_Panels.Find(p => ReferenceEquals(p.Settings, settings));
            if (panel is null) s_Panels.Add(panel = new Panel(settings));
            return panel;
        }

        internal static void Forget(Panel panel)
        {
            if (panel.VisualTree.childCount == 0) s_Panels.Remove(panel);
        }

        // The panels with an enabled document, the highest sortingOrder first.
        internal static Panel[] LivePanels() => s_Panels.Where(p => p.Live).OrderByDescending(p => p.SortingOrder).ToArray();

        // ---- the frame ----

        private static void Tick()
        {
            if (s_Panels.Count == 0) return;
            try
            {
                RunScheduler();
                foreach (Panel panel in LivePanels()) UpdateGeometry(panel);
                foreach (Panel panel in LivePanels()) Repaint(panel.VisualTree);
                ProcessKeys();
                ProcessPointer();
            }
            catch (Exception exception) { Debug.LogException(exception); }
        }

        internal static IVisualElementScheduledItem Schedule(VisualElement element, Action action)
        {
            var item = new ScheduledItem { Element = element, Action = action, Start = Now };
            s_Items.Add(item);
            return item;
        }

        // Items run in unscaled time, only while their element is in a live panel; an item without
        // Every runs once.
        private static void RunScheduler()
        {
            long now = Now;
            foreach (ScheduledItem item in s_Items.ToArray())
            {
                if (!s_Items.Contains(item) || item.Element.panel is not Panel { Live: true }) continue;
                if (now < item.Start + item.Delay) continue;
                if (item.LastRun >= 0 && now < item.LastRun + item.Interval) continue;
                item.LastRun = now;
                if (item.Interval < 0) s_Items.Remove(item);
                try { item.Action?.Invoke(); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
        }

        // GeometryChangedEvent goes to each element whose layout rect is new or changed; the
        // callbacks' own changes are measured again, up to three rounds.
        private static void UpdateGeometry(Panel panel)
        {
            for (int round = 0; round < 3; round++)
            {
                var changed = new List<(VisualElement Element, Rect Old, Rect New)>();
                Measure(panel.VisualTree, panel.RootGeometry(), changed);
                if (changed.Count == 0) return;
                foreach (var (element, old, now) in changed)
                    if (element.HasCallbacks(typeof(GeometryChangedEvent)))
                        Dispatch(new GeometryChangedEvent { oldRect = old, newRect = now }, element, false);
            }
        }

        private static void Measure(VisualElement e, in VisualElement.Geometry g, List<(VisualElement, Rect, Rect)> changed)
        {
            if (!e.m_LayoutKnown || !e.m_LastLayout.Equals(g.Layout))
            {
                changed.Add((e, e.m_LayoutKnown ? e.m_LastLayout : new Rect(float.NaN, float.NaN, float.NaN, float.NaN), g.Layout));
                e.m_LastLayout = g.Layout;
                e.m_LayoutKnown = true;
                e.m_RepaintDirty = true;
            }
            foreach (VisualElement child in e.Children) Measure(child, child.ComputeIn(g), changed);
        }

        // generateVisualContent runs for displayed elements that are new, resized or marked dirty.
        private static void Repaint(VisualElement e)
        {
            if (e.m_Parent is not null && e.ResolvedDisplay() == DisplayStyle.None) return;
            if (e.m_RepaintDirty && e.generateVisualContent is { } draw)
            {
                e.m_RepaintDirty = false;
                try { draw(new MeshGenerationContext(e)); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
            foreach (VisualElement child in e.Children.ToArray()) Repaint(child);
        }

        // ---- keyboard ----

        // Each key pressed this frame goes to every live panel as a KeyDownEvent; unless that is
        // stopped, ignored or used by a control, the arrows and Tab follow as a NavigationMoveEvent
        // (then the focus controller moves the focus) and Enter as a NavigationSubmitEvent.
        private static void ProcessKeys()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard is null) return;
            bool shift = Pressed(keyboard, "leftShift") || Pressed(keyboard, "rightShift");
            // Only the keys listed in s_Keys give a KeyDownEvent, and no KeyUpEvent is ever sent,
            // whereas UI Toolkit sends both events for every key, letters included.
            foreach (var (name, code) in s_Keys)
            {
                if (keyboard.Find(name) is not ButtonControl key || !key.wasPressedThisFrame) continue;
                foreach (Panel panel in LivePanels()) SendKey(panel, code, shift);
            }
        }

        private static bool Pressed(Keyboard keyboard, string name) => keyboard.Find(name) is ButtonControl { isPressed: true };

        private static void SendKey(Panel panel, KeyCode code, bool shift)
        {
            var down = new KeyDownEvent { keyCode = code, shiftKey = shift };
            Dispatch(down, panel.KeyTarget, true);
            if (down.m_Stopped || down.m_Ignored || down.m_Handled || !panel.Live) return;
            EventBase navigation = code switch
            {
                KeyCode.UpArrow => Move(NavigationMoveEvent.Direction.Up),
                KeyCode.DownArrow => Move(NavigationMoveEvent.Direction.Down),
                KeyCode.LeftArrow => Move(NavigationMoveEvent.Direction.Left),
                KeyCode.RightArrow => Move(NavigationMoveEvent.Direction.Right),
                KeyCode.Tab => Move(shift ? NavigationMoveEvent.Direction.Previous : NavigationMoveEvent.Direction.Next),
                KeyCode.Return or KeyCode.KeypadEnter => new NavigationSubmitEvent(),
                _ => null,
            };
            if (navigation is null) return;
            Dispatch(navigation, panel.KeyTarget, true);
            if (navigation is NavigationMoveEvent { m_Ignored: false } move) panel.focusController.Navigate(move.direction);
        }

        private static NavigationMoveEvent Move(NavigationMoveEvent.Direction direction) => new() { direction = direction };

        // ---- pointer ----

        // Only while the cursor is not locked: enter/leave along the hovered element's parents, a
        // move when the pointer moved, presses and releases of the left (0) and right (1) buttons,
        // and the wheel. Pointer events go to the capturing element, else to the topmost displayed,
        // pickable, enabled element under the pointer (the highest panel first).
        private static void ProcessPointer()
        {
            Mouse mouse = Mouse.current;
            if (mouse is null) return;
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                SetHover(null, Vector2.zero);
                s_LastPointer = null;
                return;
            }
            Vector2 screen = mouse.position.ReadValue();
            VisualElement picked = Pick(screen);
            SetHover(picked, screen);
            if (s_LastPointer is { } last && last != screen && (Captor(MousePointerId) ?? picked) is { } moved)
                Dispatch(new PointerMoveEvent { pointerId = MousePointerId, position = PanelPosition(moved, screen) }, moved, true);
            s_LastPointer = screen;
            // Only the mouse is read here, and only its left and right buttons, whereas UI Toolkit
            // also sends pointer events for the middle button and for touch and pen input.
            MouseButton(mouse.leftButton, 0, screen, picked);
            MouseButton(mouse.rightButton, 1, screen, picked);
            Vector2 scroll = mouse.scroll.ReadValue();
            if (scroll != Vector2.zero && picked is not null)
                Dispatch(new WheelEvent { delta = new Vector3(scroll.x, -scroll.y, 0f) }, picked, true);
        }

        private static void MouseButton(ButtonControl control, int button, Vector2 screen, VisualElement picked)
        {
            if (control.wasPressedThisFrame)
            {
                float now = Time.unscaledTime;
                bool again = button == s_LastPressButton && now - s_LastPressTime <= DoubleClickTime && Vector2.Distance(screen, s_LastPressPosition) <= 5f;
                s_ClickCount = again ? s_ClickCount + 1 : 1;
                (s_LastPressTime, s_LastPressPosition, s_LastPressButton) = (now, screen, button);
                if ((Captor(MousePointerId) ?? picked) is { } target) PressAt(target, PanelPosition(target, screen), button, s_ClickCount);
            }
            if (control.wasReleasedThisFrame && (Captor(MousePointerId) ?? picked) is { } released)
                ReleaseAt(released, PanelPosition(released, screen), button);
        }

        private static Vector2 PanelPosition(VisualElement element, Vector2 screen) =>
            element.panel is Panel panel ? panel.FromScreen(screen) : screen;

        internal static void PressAt(VisualElement target, Vector2 position, int button, int clickCount)
        {
            foreach (Panel p in s_Panels) p.ClickCandidate = null;
            if (target.panel is not Panel panel) return;
            Dispatch(new PointerDownEvent { button = button, clickCount = clickCount, pointerId = MousePointerId, position = position }, target, true);
            // The press moves the focus to the nearest focusable element at or above the target, or clears it.
            for (VisualElement e = target; e is not null; e = e.m_Parent)
                if (e.focusable && e.CanGrabFocus())
                {
                    e.Focus();
                    return;
                }
            panel.focusController.m_Focused = null;
        }

        internal static void ReleaseAt(VisualElement target, Vector2 position, int button)
        {
            Dispatch(new PointerUpEvent { button = button, clickCount = s_ClickCount, pointerId = MousePointerId, position = position }, target, true);
            if (button == 0)
                foreach (Panel p in s_Panels) p.ClickCandidate = null;
        }

        // A click: the left button went down and came up on the same Button or Toggle (or inside it).
        internal static bool IsClick(VisualElement clickable, EventBase evt)
        {
            if (clickable.panel is not Panel panel) return false;
            if (evt is PointerDownEvent { button: 0 })
            {
                panel.ClickCandidate ??= clickable;
                return false;
            }
            if (evt is not PointerUpEvent { button: 0 } || panel.ClickCandidate != clickable) return false;
            panel.ClickCandidate = null;
            return true;
        }

        // The host's click on a named element: a press and release at its centre.
        internal static void Click(VisualElement element)
        {
            Rect bound = element.worldBound;
            var centre = new Vector2(bound.x + bound.width / 2f, bound.y + bound.height / 2f);
            s_ClickCount = 1;
            PressAt(element, centre, 0, 1);
            ReleaseAt(element, centre, 0);
        }

        private static VisualElement Pick(Vector2 screen)
        {
            foreach (Panel panel in LivePanels())
                if (PickIn(panel.VisualTree, panel.RootGeometry(), panel.FromScreen(screen)) is { } found) return found;
            return null;
        }

        private static VisualElement PickIn(VisualElement e, in VisualElement.Geometry g, Vector2 point)
        {
            if (g.Hidden || !e.EnabledSelf) return null;
            for (int i = e.childCount - 1; i >= 0; i--)
            {
                VisualElement child = e[i];
                if (PickIn(child, child.ComputeIn(g), point) is { } found) return found;
            }
            return e.pickingMode == PickingMode.Position && g.World.Contains(point) ? e : null;
        }

        private static void SetHover(VisualElement element, Vector2 screen)
        {
            if (element == s_Hover) return;
            List<VisualElement> before = Chain(s_Hover), after = Chain(element);
            s_Hover = element;
            foreach (VisualElement e in before)
                if (!after.Contains(e) && e.panel is not null)
                    Dispatch(new PointerLeaveEvent { pointerId = MousePointerId, position = PanelPosition(e, screen) }, e, true);
            for (int i = after.Count - 1; i >= 0; i--)
                if (!before.Contains(after[i]))
                    Dispatch(new PointerEnterEvent { pointerId = MousePointerId, position = PanelPosition(after[i], screen) }, after[i], true);
        }

        // The element and its parents, below the panel's own root.
        private static List<VisualElement> Chain(VisualElement element)
        {
            var chain = new List<VisualElement>();
            for (VisualElement e = element; e?.m_Parent is not null; e = e.m_Parent) chain.Add(e);
            return chain;
        }

        // ---- pointer capture ----

        internal static VisualElement Captor(int pointerId)
        {
            if (!s_Captures.TryGetValue(pointerId, out VisualElement captor)) return null;
            if (captor.panel is not null) return captor;
            s_Captures.Remove(pointerId);
            return null;
        }

        internal static void Capture(int pointerId, VisualElement element)
        {
            if (element.panel is null) return;
            VisualElement old = Captor(pointerId);
            if (old == element) return;
            s_Captures[pointerId] = element;
            if (old is not null) Dispatch(new PointerCaptureOutEvent(), old, false);
        }

        internal static void Release(int pointerId, VisualElement element)
        {
            if (Captor(pointerId) != element) return;
            s_Captures.Remove(pointerId);
            Dispatch(new PointerCaptureOutEvent(), element, false);
        }

        // ---- dispatch ----

        // Trickle-down callbacks from the root to the target's parent, the target's callbacks of
        // both phases, then bubble-up callbacks to the root. A control's own handling (HandleDefault)
        // runs after its callbacks unless propagation was stopped immediately. Input events skip
        // disabled elements.
        internal static void Dispatch(EventBase evt, VisualElement target, bool input)
        {
            evt.target = target;
            if (!evt.Propagates)
            {
                AtTarget(evt, target, input);
                return;
            }
            var path = new List<VisualElement>();
            for (VisualElement a = target.m_Parent; a is not null; a = a.m_Parent) path.Add(a);
            for (int i = path.Count - 1; i >= 0 && !evt.m_Stopped; i--)
                if (!input || path[i].enabledInHierarchy) path[i].InvokeCallbacks(evt, TrickleDown.TrickleDown);
            if (evt.m_Stopped) return;
            AtTarget(evt, target, input);
            for (int i = 0; i < path.Count && !evt.m_Stopped; i++)
            {
                if (input && !path[i].enabledInHierarchy) continue;
                path[i].InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                if (!evt.m_ImmediateStopped) path[i].HandleDefault(evt);
            }
        }

        private static void AtTarget(EventBase evt, VisualElement target, bool input)
        {
            if (input && !target.enabledInHierarchy) return;
            target.InvokeCallbacks(evt, TrickleDown.TrickleDown);
            target.InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
            if (!evt.m_ImmediateStopped) target.HandleDefault(evt);
        }
    }
}
