// Stand-in for Unity's High Definition Render Pipeline: the volume overrides the scripts edit.
// Each keeps its parameters, with HDRP's defaults and limits.
namespace UnityEngine.Rendering.HighDefinition
{
    public class PhysicallyBasedSky : VolumeComponent
    {
        public MinFloatParameter aerosolDensity = new(0.01f, 0f);
        public MinFloatParameter spaceEmissionMultiplier = new(1f, 0f);
        public Vector3Parameter spaceRotation = new(Vector3.zero);
        public ColorParameter horizonTint = new(Color.white);
    }

    public class VolumetricClouds : VolumeComponent
    {
        public ClampedFloatParameter densityMultiplier = new(0.4f, 0f, 1f);
        public ClampedFloatParameter shapeFactor = new(0.9f, 0f, 1f);
        public ClampedFloatParameter erosionFactor = new(0.8f, 0f, 1f);
        public MinFloatParameter bottomAltitude = new(1200f, 0.01f);
        public MinFloatParameter altitudeRange = new(2000f, 100f);
        public ClampedFloatParameter shadowOpacity = new(1f, 0f, 1f);
    }

    public class Fog : VolumeComponent
    {
        public MinFloatParameter meanFreePath = new(400f, 1f);
        public FloatParameter baseHeight = new(0f);
        public FloatParameter maximumHeight = new(50f);
        public ColorParameter tint = new(Color.white);
        public ColorParameter albedo = new(Color.white);
    }

    public class Exposure : VolumeComponent
    {
        public FloatParameter fixedExposure = new(0f);
    }

    public class VisualEnvironment : VolumeComponent
    {
        // Wind speed in km/h and orientation in degrees, as HDRP's wind parameters hold them.
        public MinFloatParameter windSpeed = new(100f, 0f);
        public ClampedFloatParameter windOrientation = new(0f, 0f, 360f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public ColorParameter colorFilter = new(Color.white);
        public ClampedFloatParameter saturation = new(0f, -100f, 100f);
    }

    /// <summary>Turned on and off through VolumeComponent.active.</summary>
    public class PathTracing : VolumeComponent { }
}
