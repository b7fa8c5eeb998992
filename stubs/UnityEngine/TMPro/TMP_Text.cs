// Stand-in for TextMeshPro: TMP_Text and TextMeshProUGUI, which keep the text they show.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";

        // The mesh is not built; the text is already what is shown.
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
