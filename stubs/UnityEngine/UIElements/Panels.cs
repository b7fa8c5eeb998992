// Stand-in for Unity's UI Toolkit: UIDocument, PanelSettings and the runtime panels with their
// focus controller. One panel per PanelSettings; each enabled document puts its root in it.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ConstantPixelSize }

    public class PanelSettings : ScriptableObject
    {
        public PanelScaleMode scaleMode { get; set; }
        public float scale { get; set; } = 1f;
        public float sortingOrder { get; set; }
        public ThemeStyleSheet themeStyleSheet { get; set; }
    }

    public class UIDocument : MonoBehaviour
    {
        private PanelSettings m_PanelSettings;
        private VisualElement m_Root;
        private Panel m_Panel;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set
            {
                m_PanelSettings = value;
                if (isActiveAndEnabled) Attach();
            }
        }

        // Made when first asked for or when the document is enabled; disabling the document drops
        // it, so the next enable starts from an empty root.
        public VisualElement rootVisualElement => m_Root ??= new TemplateContainer { name = gameObject.name + "-container" };

        private void OnEnable() => Attach();

        private void OnDisable()
        {
            Detach();
            m_Root = null;
        }

        private void Attach()
        {
            Detach();
            if (!m_PanelSettings) return;
            m_Panel = UiLoop.PanelFor(m_PanelSettings);
            m_Panel.VisualTree.Add(rootVisualElement);
        }

        private void Detach()
        {
            if (m_Panel is null) return;
            m_Root?.RemoveFromParent();
            UiLoop.Forget(m_Panel);
            m_Panel = null;
        }
    }

    public interface IPanel
    {
        FocusController focusController { get; }
    }

    public sealed class FocusController
    {
        private readonly Panel m_Panel;
        internal VisualElement m_Focused;

        internal FocusController(Panel panel) { m_Panel = panel; }

        // Null once the focused element has left the panel.
        public Focusable focusedElement
        {
            get
            {
                if (m_Focused is not null && m_Focused.panel != m_Panel) m_Focused = null;
                return m_Focused;
            }
        }

        public void IgnoreEvent(EventBase evt)
        {
            if (evt is not null) evt.m_Ignored = true;
        }

        // The focus controller's own move: Tab and Shift+Tab go to the next or previous displayed,
        // enabled, focusable element with tabIndex >= 0 in tree order, wrapping; the arrows do the
        // same (Down/Right forward, Up/Left back) without wrapping. Nothing moves without a focus.
        internal void Navigate(NavigationMoveEvent.Direction direction)
        {
            if (focusedElement is not VisualElement current) return;
            var ring = new List<VisualElement>();
            int at = -1;
            Collect(m_Panel.VisualTree, current, ring, ref at);
            if (at < 0) return;
            bool forward = direction is NavigationMoveEvent.Direction.Next or NavigationMoveEvent.Direction.Down or NavigationMoveEvent.Direction.Right;
            int next = at + (forward ? 1 : -1);
            if (direction is NavigationMoveEvent.Direction.Next or NavigationMoveEvent.Direction.Previous) next = (next + ring.Count) % ring.Count;
            else if (next < 0 || next >= ring.Count) return;
            ring[next].Focus();
        }

        private static void Collect(VisualElement e, VisualElement current, List<VisualElement> ring, ref int at)
        {
            if (e.m_Parent is not null && (e.ResolvedDisplay() == DisplayStyle.None || !e.EnabledSelf)) return;
            if (e == current)
            {
                at = ring.Count;
                ring.Add(e);
            }
            else if (e.focusable && e.tabIndex >= 0) ring.Add(e);
            foreach (VisualElement child in e.Children) Collect(child, current, ring, ref at);
        }
    }

    internal sealed class Panel : IPanel
    {
        internal readonly PanelSettings Settings;
        internal readonly VisualElement VisualTree = new() { name = "panel-root", pickingMode = PickingMode.Ignore };
        // The innermost Button or Toggle that the current left press went down on.
        internal VisualElement ClickCandidate;

        internal Panel(PanelSettings settings)
        {
            Settings = settings;
            VisualTree.m_Panel = this;
            focusController = new FocusController(this);
        }

        public FocusController focusController { get; }

        internal float Scale => Settings && Settings.scale > 0f ? Settings.scale : 1f;
        internal float SortingOrder => Settings ? Settings.sortingOrder : 0f;
        internal StyleSheet Theme => Settings ? Settings.themeStyleSheet : null;
        internal bool Live => Settings && VisualTree.childCount > 0;

        // The panel covers the screen, in panel pixels (screen pixels divided by the scale).
        internal VisualElement.Geometry RootGeometry()
        {
            var size = new Rect(0f, 0f, Screen.width / Scale, Screen.height / Scale);
            return new VisualElement.Geometry { Valid = true, Layout = size, Content = size, Sx = 1f, Sy = 1f };
        }

        // Input System screen position (origin bottom left) to panel position (origin top left).
        internal Vector2 FromScreen(Vector2 screen) => new(screen.x / Scale, (Screen.height - screen.y) / Scale);

        // Keys go to the focused element, else to the topmost document root.
        internal VisualElement KeyTarget => focusController.focusedElement as VisualElement
            ?? (VisualTree.childCount > 0 ? VisualTree[VisualTree.childCount - 1] : VisualTree);
    }

    public static class RuntimePanelUtils
    {
        // Nothing is uploaded in the stand-in, so there is nothing to refresh.
        public static void SetTextureDirty(IPanel panel, Texture2D texture) { }
    }
}
