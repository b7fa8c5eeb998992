// The sea, sky and weather that both lighthouse scenes hold: CinematicEnvironment with its five
// weather presets, the sky volume and its overrides, the ocean, sun, moon, lightning, rain, spray,
// shore foam and the coastal ambience with its clips.
using LighthouseGame;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using static Player.SceneKit;
using static Player.Lighthouse.Kit;

namespace Player.Lighthouse
{
    /// <summary>
    /// Assembles the coastal weather rig as a hierarchy under one root and hands each piece to the
    /// CinematicEnvironment that Build returns.
    /// </summary>
    internal static class Coast
    {
        /// <summary>
        /// Every object below is parented to the root's transform, so the whole coast goes with the
        /// Environment object. The menu scene passes a null session, and wetMaterials is stored as
        /// given.
        /// </summary>
        internal static CinematicEnvironment Build(BlockoutSession session, params Material[] wetMaterials)
        {
            GameObject root = Node("Environment", null, Vector3.zero);
            var environment = root.AddComponent<CinematicEnvironment>();
            environment.Session = session;
            environment.WetMaterials = wetMaterials;
            // One preset per CoastalWeather value, in the enum's order.
            environment.Presets = new[]
            {
                Preset(CoastalWeather.Clear, "Ясно", rain: 0, wet: 0, wind: 14, clouds: .2f, sun: 1, swell: .8f, foam: .1f, altitude: 1500, visibility: 14000),
                Preset(CoastalWeather.Cloudy, "Облачно", rain: 0, wet: .1f, wind: 24, clouds: .62f, sun: .55f, swell: 1, foam: .2f, altitude: 1100, visibility: 9000),
                Preset(CoastalWeather.Fog, "Туман", rain: 0, wet: .3f, wind: 8, clouds: .5f, sun: .45f, swell: .6f, foam: .08f, altitude: 900, visibility: 240),
                Preset(CoastalWeather.Rain, "Дождь", rain: .65f, wet: .85f, wind: 38, clouds: .78f, sun: .3f, swell: 1.3f, foam: .4f, altitude: 800, visibility: 2600),
                Preset(CoastalWeather.Storm, "Шторм", rain: 1, wet: 1, wind: 72, clouds: .92f, sun: .18f, swell: 1.9f, foam: .7f, altitude: 560, visibility: 1400),
            };

            // The profile is made in memory, not loaded from an asset. Add<T>(true) adds each
            // component with all of its parameters set to override, so these values take effect
            // through the volume.
            var atmosphere = Node<Volume>("Sky and fog volume", root.transform, Vector3.zero);
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = "Coast sky profile";
            profile.Add<PhysicallyBasedSky>(true);
            profile.Add<VolumetricClouds>(true);
            profile.Add<Fog>(true);
            profile.Add<Exposure>(true);
            profile.Add<VisualEnvironment>(true);
            profile.Add<ColorAdjustments>(true);
            atmosphere.sharedProfile = profile;
            environment.Atmosphere = atmosphere;

            var ocean = Node<WaterSurface>("Ocean", root.transform, Vector3.zero);
            environment.Ocean = ocean;
            // Sun, moon and flash are all directional lights, so their shared height of 100 has no
            // effect on lighting; only their rotations do. Moon and flash are built with 0 for
            // intensity.
            environment.Sun = Light("Sun", root.transform, Vector3.up * 100, LightType.Directional, 85000, new Vector3(50, -30, 0));
            environment.Moon = Light("Moon", root.transform, Vector3.up * 100, LightType.Directional, 0, new Vector3(20, 0, 0));
            environment.Lightning = Light("Lightning flash", root.transform, Vector3.up * 100, LightType.Directional, 0, new Vector3(45, 0, 0));
            // The bolt gets its own material on the Lightning shader.
            var bolt = Node<LightningBolt>("Lightning bolt", root.transform, Vector3.zero);
            bolt.BoltMaterial = Material("Lightning", "Lightning channel");
            environment.Bolt = bolt;
            // Rain and spray use the same Spray shader and differ only in material name; Particles
            // places both.
            environment.RainParticles = Particles("Rain", root.transform, Material("Spray", "Rain streaks"));
            environment.SprayParticles = Particles("Sea spray", root.transform, Material("Spray", "Sea spray"));
            // The foam decal covers a 90 by 90 region at the origin.
            var foam = Node<WaterDecal>("Shore foam", root.transform, Vector3.zero);
            foam.material = Material("Foam", "Shore foam");
            foam.regionSize = new Vector2(90, 90);
            environment.ShoreFoam = foam;

            // The clips load by name from Lighthouse/Audio through Kit.Clip, and the surf set
            // holds three of them.
            var ambience = Node<CoastalAmbience>("Coastal ambience", root.transform, Vector3.zero);
            ambience.WaterBed = Clip("water-bed");
            ambience.WindLoop = Clip("wind-loop");
            ambience.RainLight = Clip("rain-light");
            ambience.RainHeavy = Clip("rain-heavy");
            ambience.ThunderClip = Clip("thunder");
            ambience.SurfClips = new[] { Clip("surf-1"), Clip("surf-2"), Clip("surf-3") };
            environment.Ambience = ambience;
            return environment;
        }

        /// <summary>
        /// Each preset is a runtime ScriptableObject, not a saved asset. Its object name joins the
        /// enum value and " weather", so Storm gives "Storm weather", while the display name is
        /// kept apart.
        /// </summary>
        private static CoastalWeatherPreset Preset(CoastalWeather kind, string name, float rain, float wet, float wind, float clouds, float sun, float swell, float foam, float altitude, float visibility)
        {
            var preset = ScriptableObject.CreateInstance<CoastalWeatherPreset>();
            preset.name = kind + " weather";
            preset.Kind = kind;
            preset.DisplayName = name;
            preset.Rain = rain;
            preset.Wetness = wet;
            preset.WindKph = wind;
            preset.CloudDensity = clouds;
            preset.SunDimmer = sun;
            preset.Swell = swell;
            preset.Foam = foam;
            preset.CloudAltitude = altitude;
            preset.Visibility = visibility;
            return preset;
        }

        /// <summary>
        /// Puts the system 12 units above its parent. A ParticleSystem always brings a
        /// ParticleSystemRenderer, so GetComponent finds one to take the shared material.
        /// </summary>
        private static ParticleSystem Particles(string name, Transform parent, Material material)
        {
            var particles = Node<ParticleSystem>(name, parent, Vector3.up * 12);
            particles.GetComponent<ParticleSystemRenderer>().sharedMaterial = material;
            return particles;
        }
    }
}
