// Stand-in for the Unity engine: CanvasGroup, the alpha and input switches of a UI subtree.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // The enabled groups on the object and its parents decide together: one that says no is enough.
        internal static bool AllowsInteraction(GameObject go) => AllGroups(go, g => g.interactable);
        internal static bool AllowsRaycasts(GameObject go) => AllGroups(go, g => g.blocksRaycasts);
        internal static bool Visible(GameObject go) => AllGroups(go, g => g.alpha > 0f);

        private static bool AllGroups(GameObject go, System.Func<CanvasGroup, bool> allows)
        {
            for (Transform t = go.transform; t is not null; t = t.parent)
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>())
                    if (group.enabled && !allows(group)) return false;
            return true;
        }
    }
}
