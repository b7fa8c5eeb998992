// What `show` prints as the texts now shown on screen: UI Toolkit's labels and buttons, then
// uGUI's and TextMeshPro's texts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace Player
{
    public static class Texts
    {
        public static IEnumerable<string> Shown() => UiToolkit.ShownTexts().Concat(Ugui.ShownTexts());
    }
}
