// Stand-in for the Unity engine: Light and RenderSettings. They keep the values set on them;
// enum values are Unity's.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    /// <summary>
    /// Hard shadows (1 in Unity) are absent here, so only None and Soft can be set.
    /// </summary>
    public enum LightShadows { None = 0, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.80208f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public Rendering.LightUnit lightUnit { get; set; } = Rendering.LightUnit.Lumen;
        public bool useColorTemperature { get; set; }
        public float colorTemperature { get; set; } = 6570f;
        public float shapeRadius { get; set; }
    }

    public static class RenderSettings
    {
        static RenderSettings() => Runtime.Resetting += Reset;

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static Light sun { get; set; }

        private static void Reset()
        {
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            sun = null;
        }
    }
}
