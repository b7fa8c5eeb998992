/*
 * Plays a scripted timeline of sea-event cues as a caller advances a clock. When the clock crosses
 * a scripted time, a spatial sound plays on the next of eight pooled voices and spray bursts at an
 * offset from the given centre. Between 20 and 60 seconds small drip bursts circle the centre.
 * Awake builds the voices and particle system before Evaluate can use them. ResetTimeline stops
 * the voices, clears the spray and rewinds the last-seen clock.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace LighthouseGame
{
    /// <summary>Coordinates timed sea-event sounds with authored timeline splash points.</summary>
    public class EncounterPresentation : MonoBehaviour
    {
        public AudioClip[] Clips;
        public Material SprayMaterial;
        public int AudioCues { get; private set; }
        public int SurfaceBursts { get; private set; }
        public ParticleSystem Spray { get; private set; }
        public float MeterRms { get; private set; }

        /// <summary>
        /// Clock from the previous Evaluate. Starting far below any real clock makes the first call
        /// look like a jump of a second or more, so it fires nothing and only records the clock.
        /// </summary>
        float last = -100;
        float[] times = { 18.1f, 29f, 32.5f, 35f, 36.8f, 38.45f, 40.1f, 42f, 44.1f, 48f, 53f };
        /// <summary>
        /// Clip index for each entry of times, matched by position, so both arrays must keep the
        /// same length.
        /// </summary>
        int[] sounds = { 7, 0, 4, 5, 1, 2, 1, 3, 4, 6, 7 };
        AudioSource[] voices;
        int nextVoice;
        float drip;

        void Awake()
        {
            // Cues take voices round-robin, so up to eight can overlap before a voice is reused.
            voices = new AudioSource[8];
            for (int i = 0; i < voices.Length; i++)
            {
                var source = new GameObject("Sea event voice " + i); source.transform.SetParent(transform, false);
                var voice = source.AddComponent<AudioSource>(); voices[i] = voice;
                voice.playOnAwake = false; voice.spatialBlend = 1f; voice.rolloffMode = AudioRolloffMode.Custom; voice.minDistance = 22; voice.maxDistance = 650;
                // The custom curve is read against distance as a fraction of maxDistance: volume
                // 0.32 at 260 units and silence at 650.
                voice.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(new Keyframe(0,1), new Keyframe(.15f,.8f), new Keyframe(.4f,.32f), new Keyframe(1,0)));
                 voice.dopplerLevel = 0; voice.spread = 24; voice.reverbZoneMix = .2f;
            }
            var spray = new GameObject("Sea impact spray · pooled world particles");
            spray.transform.SetParent(transform, false); spray.layer = 2;
            Spray = spray.AddComponent<ParticleSystem>(); Spray.Stop();
            var main = Spray.main;
            main.loop = false; main.playOnAwake = false; main.maxParticles = 1700;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.3f, 3.1f);
            main.startSize = new ParticleSystem.MinMaxCurve(.4f,1.5f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = .75f;
            main.startColor = new Color(.62f,.72f,.74f,.36f);
            // With emission and shape off, particles appear only through the Emit calls in Burst.
            var emission = Spray.emission; emission.enabled = false; var shape = Spray.shape; shape.enabled = false;
            var colour = Spray.colorOverLifetime; colour.enabled = true;
            Gradient sprayColour = new Gradient();
            sprayColour.SetKeys(new GradientColorKey[]{ new GradientColorKey(Color.white,0), new GradientColorKey(Color.white,1) },
                new GradientAlphaKey[]{ new GradientAlphaKey(0,0), new GradientAlphaKey(1,.08f), new GradientAlphaKey(.45f,.45f), new GradientAlphaKey(0,1) });
            colour.color = sprayColour;
            // Particle size scales from 0.35 to 2.2 times over each particle's life.
            var size = Spray.sizeOverLifetime; size.enabled = true; size.size = new ParticleSystem.MinMaxCurve(1, AnimationCurve.Linear(0,.35f,1,2.2f));
            var rendererForParticles = Spray.GetComponent<ParticleSystemRenderer>(); rendererForParticles.sharedMaterial = SprayMaterial;
            rendererForParticles.shadowCastingMode = ShadowCastingMode.Off; rendererForParticles.renderMode = ParticleSystemRenderMode.Billboard;
        }

        void OnDisable() { ResetTimeline(-100); }

        public void ResetTimeline(float time = -100)
        {
            last = time;
            drip = 0;
            if (voices != null) foreach (var source in voices) source.Stop();
            if (Spray) Spray.Clear();
        }

        public void Evaluate(float clock, Vector3 center, Quaternion heading, bool attack, bool colossal)
        {
            // A clock that moves backwards counts as a rewind: voices and spray are cleared and
            // counting restarts from the new clock, so past cues are not replayed.
            if (clock < last) ResetTimeline(clock);
            // A step of a second or more counts as a seek and fires nothing. Otherwise each time
            // in (last, clock] fires once. Without attack only cue 0 can fire, and without
            // colossal cues 4 to 7 are skipped.
            if (clock - last < 1) for (int i = 0; i < times.Length; i++)
                if (last < times[i] && clock >= times[i] && (attack || i == 0) && (colossal || i<4 || i>7))
                {
                    // Example: cue 0 sits at (-6, 2, -11) and cue 1 at (6, 2, 0), rotated by
                    // heading and scaled to 40% for a non-colossal event.
                    Vector3 point = center + heading * new Vector3(i % 2 == 0 ? -6 : 6, 2, (i % 3 - 1) * 11) * (colossal ? 1 : .4f);
                    // A missing clip or an out-of-range index skips only the sound; the spray
                    // still fires. Colossal events get lower pitch and volume 0.82 instead of
                    // 0.55, times the ambience effects volume when an active environment supplies
                    // one.
                    if (Clips != null && Clips.Length > sounds[i] && Clips[sounds[i]]) { var source = voices[nextVoice++ % voices.Length]; source.transform.position = point; source.clip = Clips[sounds[i]]; source.pitch = colossal ? Random.Range(.91f,1.02f) : Random.Range(1.15f,1.3f); var ambience = CinematicEnvironment.Active ? CinematicEnvironment.Active.Ambience : null; source.volume = (colossal?0.82f:0.55f)*(ambience?ambience.EffectsVolume:1); source.Play(); AudioCues++; }
                    Burst(point, colossal ? 95 : 40, colossal ? 12 : 6); SurfaceBursts++;
                }
            // About every 0.09 s, three slow particles burst on a 14 by 12 ellipse. The angle
            // comes from the clock, not the heading, so the splash circles the centre in world
            // axes.
            if (clock > 20 && clock < 60) { drip += Time.deltaTime; if (drip > .09f) { drip = 0; float angle = clock * 2.3f; Vector3 splash = center + new Vector3(Mathf.Cos(angle) * 14, 2, Mathf.Sin(angle) * 12); Burst(splash, 3, 3); } }
            last = clock;
        }

        /// <summary>
        /// Emits count particles one at a time so each gets its own position, velocity and size.
        /// </summary>
        public void Burst(Vector3 p, int count, float speed)
        {
            if (!Spray) return;
            for (int i = 0; i < count; i++)
            {
                // Folding y upward and stretching it by 1.4 biases every particle into an upward
                // arc.
                Vector3 direction = Random.onUnitSphere; direction.y = Mathf.Abs(direction.y) * 1.4f;
                // Speed is drawn between 30% and 100% of the given value; for a colossal burst
                // with speed 12 that is 3.6 to 12.
                var emit = new ParticleSystem.EmitParams { position = p + Random.insideUnitSphere * 1.6f, velocity = direction * Random.Range(speed * .3f, speed), startSize = Random.Range(.4f,1.5f) };
                Spray.Emit(emit, 1);
            }
        }
    }
}
