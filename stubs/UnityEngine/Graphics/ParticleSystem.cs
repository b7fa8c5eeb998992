// Stand-in for the Unity engine: ParticleSystem, its modules, its renderer and force fields.
// No particles are simulated: the system keeps its settings (the modules are views that write
// through to it, as in Unity) and whether it plays. It starts on its first frame if playOnAwake,
// and a system that does not loop stops once its duration and its longest particle lifetime
// have passed. Enum values are Unity's.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Each system adds itself to a static list when attached, and a static tick at every frame
    /// start drops destroyed systems, skips those with no scene, a loading scene or the asset
    /// scene, starts each newly active one, advances the clock of a playing one by delta time times
    /// simulation speed, and stops a finished one that does not loop; a runtime reset empties both
    /// sets.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemScalingMode { Local = 1, Shape = 2 }
    public enum ParticleSystemRenderMode { Billboard = 0 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> s_Systems = new();
        // Systems whose object is active and that had their start (play on awake, or an explicit
        // Play or Stop). Kept outside the instance so that an Instantiate copy starts afresh.
        private static readonly HashSet<ParticleSystem> s_Awake = new();

        static ParticleSystem()
        {
            Runtime.FrameStarted += Tick;
            Runtime.Resetting += () => { s_Systems.Clear(); s_Awake.Clear(); };
        }

        // main
        private float m_Duration = 5f;
        private bool m_Loop = true, m_PlayOnAwake = true;
        private int m_MaxParticles = 1000;
        private MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_GravityModifier = 0f;
        private MinMaxGradient m_StartColor = Color.white;
        private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        private ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        private float m_SimulationSpeed = 1f;
        // the other modules
        private bool m_EmissionEnabled = true, m_ShapeEnabled = true, m_ColorEnabled, m_SizeEnabled;
        private MinMaxCurve m_RateOverTime = 10f, m_VelocityX = 0f, m_VelocityZ = 0f, m_SizeOverLifetime = 1f;
        private MinMaxGradient m_ColorOverLifetime = Color.white;
        // playback
        private bool m_Playing;
        private float m_Time;

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            s_Systems.Add(this);
        }

        public MainModule main => new(this);
        public EmissionModule emission => new(this);
        public ShapeModule shape => new(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new(this);
        public ColorOverLifetimeModule colorOverLifetime => new(this);
        public SizeOverLifetimeModule sizeOverLifetime => new(this);

        public bool isPlaying => m_Playing;

        // The properties Unity kept from its first particle API: each scales or reads the main module's value.
        public float startSpeed { get => m_StartSpeed.Multiplier; set => m_StartSpeed.Multiplier = value; }
        public float startSize { get => m_StartSize.Multiplier; set => m_StartSize.Multiplier = value; }
        public float playbackSpeed { get => m_SimulationSpeed; set => m_SimulationSpeed = value; }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                if (!system.m_Playing) system.m_Time = 0f;
                system.m_Playing = true;
                s_Awake.Add(system);
            }
        }

        /// <summary>
        /// stopBehavior is ignored, since there are no particles; in Unity StopEmittingAndClear
        /// also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.m_Playing = false;
                if (system.gameObject.activeInHierarchy) s_Awake.Add(system);
            }
        }

        /// <summary>
        /// Empty here; Unity removes the live particles, which this stub never has.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        /// <summary>
        /// Empty: no particle is made and both arguments are ignored, where Unity emits count
        /// particles with these settings.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }

        private IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private static void Tick()
        {
            s_Systems.RemoveAll(s => !s);
            s_Awake.RemoveWhere(s => !s);
            foreach (ParticleSystem system in s_Systems.ToArray())
            {
                GameObject go = system.gameObject;
                if (go.m_Scene is null || go.m_Scene.Loading || go.m_Scene == Runtime.AssetScene) continue;
                if (!go.activeInHierarchy)
                {
                    // Deactivating the object stops the system; activating it again plays it if it plays on awake.
                    system.m_Playing = false;
                    s_Awake.Remove(system);
                    continue;
                }
                if (s_Awake.Add(system))
                {
                    system.m_Playing = system.m_PlayOnAwake;
                    system.m_Time = 0f;
                    continue;
                }
                if (!system.m_Playing) continue;
                system.m_Time += Time.deltaTime * system.m_SimulationSpeed;
                // Largest reads a lifetime curve only at its two ends, so a curve that peaks
                // between them gives a shorter span than the longest lifetime Unity can draw from
                // it.
                if (!system.m_Loop && system.m_Time >= system.m_Duration + system.m_StartLifetime.Largest) system.m_Playing = false;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public MinMaxCurve gravityModifier { get => m_System.m_GravityModifier; set => m_System.m_GravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => m_System.m_ScalingMode; set => m_System.m_ScalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_ShapeEnabled; set => m_System.m_ShapeEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve x { get => m_System.m_VelocityX; set => m_System.m_VelocityX = value; }
            public MinMaxCurve z { get => m_System.m_VelocityZ; set => m_System.m_VelocityZ = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_ColorEnabled; set => m_System.m_ColorEnabled = value; }
            public MinMaxGradient color { get => m_System.m_ColorOverLifetime; set => m_System.m_ColorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal SizeOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_SizeEnabled; set => m_System.m_SizeEnabled = value; }
            public MinMaxCurve size { get => m_System.m_SizeOverLifetime; set => m_System.m_SizeOverLifetime = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new(constant);

            // The overall scale, as the legacy startSpeed/startSize read and write it: the constant, the
            // larger of two constants (setting it scales both), or the curve multiplier.
            internal float Multiplier
            {
                get => mode switch { ParticleSystemCurveMode.Constant or ParticleSystemCurveMode.TwoConstants => constantMax, _ => curveMultiplier };
                set
                {
                    if (mode == ParticleSystemCurveMode.TwoConstants && constantMax != 0f) constantMin *= value / constantMax;
                    if (mode is ParticleSystemCurveMode.Constant or ParticleSystemCurveMode.TwoConstants) constantMax = value;
                    else curveMultiplier = value;
                }
            }

            internal float Largest => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Max(constantMin, constantMax),
                _ => curveMultiplier * (curve is null || curve.length == 0 ? 0f : Mathf.Max(curve.Evaluate(0f), curve.Evaluate(1f))),
            };

            public override string ToString() => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax.ToString(CultureInfo.InvariantCulture),
                ParticleSystemCurveMode.TwoConstants => string.Format(CultureInfo.InvariantCulture, "{0}..{1}", constantMin, constantMax),
                _ => string.Format(CultureInfo.InvariantCulture, "{0} x curve", curveMultiplier),
            };
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);

            public override string ToString() => mode == ParticleSystemGradientMode.Color ? color.ToString() : "gradient";
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }

    public class ParticleSystemForceField : Behaviour
    {
        public ParticleSystem.MinMaxCurve gravity { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve drag { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionX { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionY { get; set; } = 0f;
        public ParticleSystem.MinMaxCurve directionZ { get; set; } = 0f;
    }
}
