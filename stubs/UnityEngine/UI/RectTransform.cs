// Stand-in for the Unity engine: RectTransform, the transform of a UI element. A GameObject made
// with it (new GameObject(name, typeof(RectTransform))) has it in place of its Transform.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 m_SizeDelta = new(100f, 100f);

        // Anchors and pivot stay at the centre, so the anchored position is the local position's x and y
        // and the size is sizeDelta.
        public Vector2 anchoredPosition
        {
            get => new(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Rect rect => new(-0.5f * m_SizeDelta.x, -0.5f * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }
}
