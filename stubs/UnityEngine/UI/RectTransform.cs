// Stand-in for the Unity engine: RectTransform, the transform of a UI element. A GameObject made
// with it (new GameObject(name, typeof(RectTransform))) has it in place of its Transform.
namespace UnityEngine
{
    public class RectTransform : Transform { }
}
