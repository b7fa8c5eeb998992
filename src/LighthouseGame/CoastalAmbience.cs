/*
 * Builds a set of child audio sources on Awake: looping 2D beds for water, wind, light rain and
 * heavy rain, a thunder source, and six 3D surf sources. Each frame it eases their volumes toward
 * targets set by the wind and rain values passed to SetMix and by the indoor flag, then scales
 * them by AmbientGain. Indoors, the water, wind, rain and surf targets drop to 0.42 of their
 * outdoor values, and every child low-pass filter slides toward 2600 Hz instead of 19000 Hz. Surf
 * one-shots fire on a random 1.8–4.2 s timer, thunder arrives through a delayed coroutine, and
 * ClearStorm cancels pending thunder and zeroes the rain.
 */
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// Layered exterior and interior beds: water, wind, rain, thunder and surf
    /// around the listener.
    /// </summary>
    public class CoastalAmbience : MonoBehaviour
    {
        [Range(0, 1)] public float Master = 0.75f;
        public float UserVolume { get; set; } = 1;
        public float MenuMultiplier { get; set; } = 1;
        public float EffectsVolume { get; set; } = 1;
        /// <summary>
        /// Update applies this product to every source, so changing any factor rescales all beds on
        /// the next frame without touching the smoothed mixes.
        /// </summary>
        public float AmbientGain => Master * UserVolume * MenuMultiplier;

        public float EffectsGain => Master * EffectsVolume;

        public AudioClip WaterBed;
        public AudioClip WindLoop;
        public AudioClip RainLight;
        public AudioClip RainHeavy;
        public AudioClip ThunderClip;
        public AudioClip[] SurfClips;
        public bool Indoors;
        public float WaterLevel;
        public float WindLevel;
        public float RainLevel;

        AudioSource water, wind, rain, heavy, thunder;
        AudioSource[] surf;
        AudioLowPassFilter[] filters;
        float nextWave;
        float windKph, rainAmount;
        /// <summary>
        /// Smoothed levels before gain; they start at 0, so the beds fade in from silence after
        /// Awake.
        /// </summary>
        float waterMix, windMix, rainMix, thunderMix;
        float[] surfMix;

        /// <summary>
        /// Creates a child GameObject with a 2D AudioSource at volume 0 and a low-pass filter left
        /// wide open at 20000 Hz. Only a looping source that has a clip starts playing here;
        /// one-shot sources and clipless loops stay stopped.
        /// </summary>
        AudioSource Source(string label, AudioClip clip, bool loop)
        {
            var go = new GameObject(label);
            go.transform.SetParent(transform, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            source.playOnAwake = false;
            source.volume = 0;
            source.priority = 100;
            source.spatialBlend = 0;
            var filter = go.AddComponent<AudioLowPassFilter>();
            filter.cutoffFrequency = 20000;
            filter.lowpassResonanceQ = 1;
            if (loop && clip)
            {
                // Start each loop at a random phase rather than at sample 0.
                source.time = Random.Range(0, clip.length * 0.8f);
                source.Play();
            }
            return source;
        }

        void Awake()
        {
            water = Source("Offshore water · stereo", WaterBed, true);
            wind = Source("Wind through gallery", WindLoop, true);
            rain = Source("Fine rain", RainLight, true);
            heavy = Source("Rain on exposed stone", RainHeavy, true);
            thunder = Source("Distant thunder", ThunderClip, false);

            // Six spatial surf sources in a ring 18 m out.
            surf = new AudioSource[6];
            surfMix = new float[surf.Length];
            for (int i = 0; i < surf.Length; i++)
            {
                surf[i] = Source("Surf at rock " + i, null, false);
                surf[i].spatialBlend = 1;
                surf[i].minDistance = 11;
                surf[i].maxDistance = 100;
                // Angles step by 60°, so rock 0 sits at (18, 1, 0) and rock 1 at about (9, 1,
                // 15.6); the position is set in world space, so the ring centres on the world
                // origin.
                float angle = i * Mathf.PI * 2f / surf.Length;
                surf[i].transform.position = new Vector3(Mathf.Cos(angle) * 18, 1,
                    Mathf.Sin(angle) * 18);
            }
            // This lookup collects the filter that Source adds to each child, so it has to run
            // after every source above is created.
            filters = GetComponentsInChildren<AudioLowPassFilter>();
            // The first surf wave is held back half a second after Awake.
            nextWave = Time.time + 0.5f;
        }

        /// <summary>
        /// Only stores the inputs; Update eases the mix toward them, so a change is heard over
        /// about a second rather than at once.
        /// </summary>
        public void SetMix(float windValue, float rainValue, bool indoors, float hour)
        {
            windKph = windValue;
            rainAmount = rainValue;
            Indoors = indoors;
        }

        void Update()
        {
            // storm is 0 for wind of 10 or less and 1 for 65 or more; at 37.5 it is 0.5, which
            // gives outdoor targets of 0.265 for water and 0.245 for wind.
            float storm = Mathf.InverseLerp(10, 65, windKph);
            float indoorScale = Indoors ? 0.42f : 1;
            // Frame-rate-independent smoothing factor: about 0.03 per frame at 60 fps, and after
            // one second about 83% of any gap to the target is closed.
            float blend = 1 - Mathf.Exp(-Time.deltaTime * 1.8f);
            waterMix = Mathf.Lerp(waterMix, Mathf.Lerp(0.21f, 0.32f, storm) * indoorScale, blend);
            windMix = Mathf.Lerp(windMix, Mathf.Lerp(0.07f, 0.42f, storm) * indoorScale, blend);
            rainMix = Mathf.Lerp(rainMix, rainAmount * indoorScale, blend);
            WaterLevel = waterMix * AmbientGain;
            WindLevel = windMix * AmbientGain;
            RainLevel = rainMix * AmbientGain;
            water.volume = WaterLevel;
            wind.volume = WindLevel;
            rain.volume = RainLevel * 0.35f;
            // The heavy layer needs both rain and wind: with RainLevel 0.5 it is silent at storm 0
            // and reaches 0.2 at storm 1.
            heavy.volume = RainLevel * storm * 0.4f;
            // thunderMix keeps its last value after a strike, so this line holds the thunder
            // source at that level under the current gain.
            thunder.volume = thunderMix * AmbientGain;
            for (int i = 0; i < surf.Length; i++)
                surf[i].volume = surfMix[i] * AmbientGain;

            // Every child filter, including the surf ones, follows the same cutoff target at the
            // same rate as the volumes.
            foreach (var filter in filters)
            {
                float target = Indoors ? 2600 : 19000;
                filter.cutoffFrequency = Mathf.Lerp(filter.cutoffFrequency, target, blend);
            }

            // A wave is tried only after nextWave and only when surf clips are assigned. If the
            // chosen rock is still playing, that interval passes with no wave, but the timer is
            // reset either way.
            if (Time.time > nextWave && SurfClips != null && SurfClips.Length > 0)
            {
                int index = Random.Range(0, surf.Length);
                var source = surf[index];
                if (!source.isPlaying)
                {
                    source.clip = SurfClips[Random.Range(0, SurfClips.Length)];
                    // surfMix keeps this level so Update can rescale the wave while it plays if
                    // AmbientGain changes.
                    surfMix[index] = Mathf.Lerp(0.27f, 0.56f, storm) * indoorScale;
                    source.volume = AmbientGain * surfMix[index];
                    source.pitch = Random.Range(0.92f, 1.05f);
                    source.Play();
                }
                nextWave = Time.time + Random.Range(1.8f, 4.2f);
            }
        }

        public void Thunder(float delay)
        {
            // Does nothing without a thunder clip; several calls queue several independent
            // strikes.
            if (ThunderClip) StartCoroutine(PlayThunder(delay));
        }

        /// <summary>Silences rain and thunder; the water and wind beds keep playing.</summary>
        public void ClearStorm()
        {
            // Also cancels any PlayThunder coroutine that is still waiting out its delay.
            StopAllCoroutines();
            // Zeroing rainMix as well as rainAmount silences the rain at once instead of fading it
            // out; it stays silent until SetMix passes rain again.
            rainAmount = RainLevel = rainMix = 0;
            if (rain) rain.volume = 0;
            if (heavy) heavy.volume = 0;
            if (thunder) thunder.Stop();
        }

        System.Collections.IEnumerator PlayThunder(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The indoor flag is read when the delay ends, not when Thunder was called.
            thunderMix = Indoors ? 0.44f : 0.7f;
            thunder.volume = AmbientGain * thunderMix;
            thunder.panStereo = Random.Range(-0.45f, 0.45f);
            thunder.pitch = Random.Range(0.84f, 1.02f);
            // PlayOneShot lets overlapping strikes layer on the single thunder source.
            thunder.PlayOneShot(ThunderClip);
        }
    }
}
