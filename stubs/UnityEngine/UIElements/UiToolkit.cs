// Stand-in for Unity's UI Toolkit: what the host (the player and the tests) asks of the live panels.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

namespace UnityEngine.StandIn
{
    public static class UiToolkit
    {
        // Clicks the first displayed, enabled Button (or Toggle) of that name, the highest panel
        // first: a left press and release at its centre, which raise its pointer events, move the
        // focus to it and fire clicked. False when there is none.
        public static bool Click(string elementName)
        {
            foreach (VisualElement element in Elements(true))
                if (element.name == elementName && element is UIElements.Button or Toggle && element.enabledInHierarchy)
                {
                    UiLoop.Click(element);
                    return true;
                }
            return false;
        }

        // The text of every displayed Label, Button or other text element that has one, the highest
        // panel first, in tree order.
        public static IEnumerable<string> ShownTexts() =>
            Elements(true).OfType<TextElement>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();

        // The first element of that name in the live panels, displayed or not.
        public static VisualElement Find(string elementName) => Elements(false).FirstOrDefault(e => e.name == elementName);

        // Displayed: in a live panel, with no display: none on it or above it.
        public static bool IsShown(VisualElement element) =>
            element is not null && element.panel is Panel { Live: true } && element.IsShown();

        private static IEnumerable<VisualElement> Elements(bool shownOnly)
        {
            var found = new List<VisualElement>();
            foreach (Panel panel in UiLoop.LivePanels())
                foreach (VisualElement root in panel.VisualTree.Children) Walk(root, shownOnly, found);
            return found;
        }

        private static void Walk(VisualElement e, bool shownOnly, List<VisualElement> found)
        {
            if (shownOnly && e.ResolvedDisplay() == DisplayStyle.None) return;
            found.Add(e);
            foreach (VisualElement child in e.Children) Walk(child, shownOnly, found);
        }
    }
}
