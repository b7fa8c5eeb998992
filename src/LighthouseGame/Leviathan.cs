/*
 * Schedules and plays a sea-creature breach that can happen at most once per day.
 * LeviathanAppearance decides from a random roll whether the current day may hold an appearance,
 * and lets that appearance be taken only once. LeviathanEncounter counts down a random wait each
 * day, searches for a sea position, consumes the day's appearance, and then advances an age clock.
 * LeviathanBreach turns that age into positions and rotations for the 27 spine bones. The same age
 * drives splash particles, foam decals, splash and roar audio, and the player camera shake. A new
 * run, game over, sleep or the end of the 23-second lifetime all end the breach through Hide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>Decides once per day, from day six on, whether the leviathan may appear.</summary>
    public sealed class LeviathanAppearance
    {
        public const int FirstDay = 6;
        public const float DailyChance = 0.5f;
        public int Day { get; private set; }
        public bool Selected { get; private set; }
        public bool Consumed { get; private set; }
        public bool Pending => Selected && !Consumed;

        public void BeginDay(int day, float roll)
        {
            // Repeat calls for the same day are ignored, so the day's roll stays fixed once made,
            // and only a new day clears Consumed.
            if (Day == day) return;
            Day = day;
            // Example: day 6 with roll 0.3 selects; roll 0.5, a negative roll or day 5 does not.
            Selected = day >= FirstDay && roll >= 0 && roll < DailyChance;
            Consumed = false;
        }
        /// <summary>
        /// Returns true at most once per selected day; later calls return false until BeginDay
        /// moves to another day.
        /// </summary>
        public bool TryConsume() { if (!Pending) return false; Consumed = true; return true; }
        /// <summary>
        /// With Day set to 0, the next BeginDay for any day from 1 onward takes effect.
        /// </summary>
        public void Reset() { Day = 0; Selected = Consumed = false; }
    }

    /// <summary>
    /// Breach path of the head and every trailing bone: each rises at -Z,
    /// arcs over a half circle, and dives again at +Z.
    /// </summary>
    public static class LeviathanBreach
    {
        /// <summary>
        /// Factor applied to the encounter transform's scale, to foam and surface offsets, and to
        /// particle size and speed; the arc constants below are in the unscaled local space.
        /// </summary>
        public const float WorldScale = 3;
        /// <summary>
        /// Local units: the arc radius, the head's speed along the path per second, and the
        /// distance from head to last bone; Lifetime is in seconds of age before the encounter
        /// hides.
        /// </summary>
        public const float Radius = 110, Speed = 32, SpineLength = 156, Lifetime = 23f;
        public const int BoneCount = 27;
        public const float EntryTime = 1.5f;
        /// <summary>
        /// Age at which the head reaches the far end of the half circle: 1.5 + π·110/32 ≈ 12.3
        /// seconds.
        /// </summary>
        public static float DiveTime => EntryTime + Mathf.PI * Radius / Speed;

        /// <summary>
        /// Product of a 0.7 s fade-in, a fade-out over the last 2.5 s of Lifetime, and a base of
        /// 0.32 lifted toward 1 by Gaussian peaks at entry (width 1.1 s) and dive (width 1.5 s). At
        /// age 1.5 the result is 1; at age 7 both peaks are near zero and it is about 0.32.
        /// </summary>
        public static float ShakeEnvelope(float age) =>
            Mathf.SmoothStep(0, 1, Mathf.Clamp01(age / .7f)) * Mathf.SmoothStep(0, 1, Mathf.Clamp01((Lifetime - age) / 2.5f)) *
            (.32f + .68f * Mathf.Max(Mathf.Exp(-Mathf.Pow((age - EntryTime) / 1.1f, 2)), Mathf.Exp(-Mathf.Pow((age - DiveTime) / EntryTime, 2))));

        public static Vector3 Point(float age, float behindHead = 0)
        {
            // s is the arc length travelled. behindHead shifts a bone back along the same path, so
            // each bone follows the head's track delayed by behindHead/Speed seconds.
            float s = (age - EntryTime) * Speed - behindHead;
            // Before the arc, the point rises straight up under the -Z end, one unit of height per
            // unit of s, ending at y = -8.
            if (s < 0) return new Vector3(0, s - 8, -Radius);
            // Past the arc, it sinks straight down at the +Z end at the same rate.
            if (s > Mathf.PI * Radius) return new Vector3(0, -(s - Mathf.PI * Radius) - 8, Radius);
            float a = s / Radius;
            // Half circle centred 8 below the local origin: s = 0 gives (0, -8, -110), and s =
            // π·110/2 ≈ 172.8 gives the top at (0, 102, 0).
            return new Vector3(0, Mathf.Sin(a) * Radius - 8, -Mathf.Cos(a) * Radius);
        }
        public static Quaternion Rotation(float age, float behindHead = 0)
        {
            // Clamping keeps the bone pointing straight up during the vertical rise and straight
            // down during the descent.
            float s = Mathf.Clamp((age - EntryTime) * Speed - behindHead, 0, Mathf.PI * Radius) / Radius;
            // Forward is the arc tangent and up points away from the arc centre: at angle 0,
            // forward is +Y and up is -Z; at π/2, forward is +Z.
            return Quaternion.LookRotation(new Vector3(0, Mathf.Cos(s), Mathf.Sin(s)), new Vector3(0, Mathf.Sin(s), -Mathf.Cos(s)));
        }
    }

    /// <summary>
    /// The leviathan encounter: drives the skinned spine along the breach arc
    /// at world scale, with spray, foam decals, audio and camera shake.
    /// </summary>
    [DefaultExecutionOrder(90)]
    public sealed class LeviathanEncounter : MonoBehaviour
    {
        public const int PhotoPoints = 1000;
        /// <summary>
        /// Also passed to the radio as the key of its forecast.
        /// </summary>
        public const string PhotoKey = "leviathan";
        [SerializeField] private BlockoutSession _session;
        [SerializeField] private SkinnedMeshRenderer _body;
        [SerializeField] private Transform[] _spine;
        [SerializeField] private Material _sprayMaterial, _foamMaterial;
        [SerializeField] private AudioClip _splashClip, _roarClip;
        /// <summary>
        /// Passed by reference to PhotoEvidence.Skinned, and destroyed in OnDestroy if set.
        /// </summary>
        private Mesh _photoPose;
        private readonly LeviathanAppearance _appearance = new LeviathanAppearance();
        private readonly List<Vector3> _photoVertices = new List<Vector3>();
        private ParticleSystem _spray;
        /// <summary>
        /// Index 0 is the breach foam at the -Z end and index 1 the dive foam at the +Z end; the
        /// array length sets how many decals CreateWaterEffects makes.
        /// </summary>
        private WaterDecal[] _foam = new WaterDecal[2];
        private AudioSource _audio, _roar;
        private bool _audioPaused;
        /// <summary>
        /// Frame in which HoldForPhoto was called; Update does not advance the breach during that
        /// frame.
        /// </summary>
        private int _heldFrame = -1;
        private Quaternion _heading;
        private Vector3 _anchor;
        /// <summary>
        /// _wait counts down to the day's first placement attempt, _retry spaces later attempts,
        /// and _previousAge lets Evaluate detect when age crosses the entry and dive times.
        /// </summary>
        private float _wait, _retry, _previousAge;
        private bool _radioForecastOffered;
        /// <summary>
        /// Seconds of age accumulated since the last drip spray burst.
        /// </summary>
        private float _drip;

        public bool Showing { get; private set; }
        public float Age { get; private set; }
        public int AppearanceDay => _appearance.Day;
        public bool Pending => _appearance.Pending;
        public bool Consumed => _appearance.Consumed;
        public int SpawnCount { get; private set; }
        public int RoarCount { get; private set; }
        public float ShakeStrength { get; private set; }
        public Bounds LastAdmissionBounds { get; private set; }
        /// <summary>
        /// Point 85 + 110 = 195 units above the anchor, in world units, not multiplied by
        /// WorldScale.
        /// </summary>
        public Vector3 Focus => _anchor + Vector3.up * (85 + LeviathanBreach.Radius);

        private void Awake()
        {
            // The bone count must equal BoneCount, since spine spacing and sway weight divide by
            // Length - 1.
            if (!_session || !_body || _spine == null || _spine.Length != LeviathanBreach.BoneCount)
            {
                Debug.LogError("Leviathan requires its session, skinned body and 27 spine bones.", this);
                enabled = false;
                return;
            }
            CreateWaterEffects();
            // Each new run hides any breach and clears the day's selection and both counters.
            _session.RunBegan += ResetRun;
            ResetRun();
        }
        private void ResetRun()
        {
            Hide();
            _appearance.Reset();
            SpawnCount = RoarCount = 0;
        }

        private void Update()
        {
            if (!_session) return;
            // Game over and sleep end a running breach outright rather than pausing it.
            if (_session.GameOver || _session.Sleeping)
            {
                if (Showing) Hide();
                return;
            }
            bool paused = _session.MenuOpen || Time.timeScale <= 0;
            // Audio is paused or unpaused only when the pause state changes, so each menu open or
            // timescale drop issues one Pause per source.
            if (paused != _audioPaused)
            {
                _audioPaused = paused;
                if (paused) { if (_audio) _audio.Pause(); if (_roar) _roar.Pause(); }
                else { if (_audio) _audio.UnPause(); if (_roar) _roar.UnPause(); }
            }
            if (paused || Time.deltaTime <= 0) return;
            // On the first running frame of a new day, the breach is hidden and the day's roll
            // made; days before FirstDay pass 1, which never selects.
            if (_session.Running && _appearance.Day != _session.Day)
            {
                Hide();
                _appearance.BeginDay(_session.Day, _session.Day >= LeviathanAppearance.FirstDay ? Random.value : 1);
                // A wait of 12 to 28 seconds comes before the first placement attempt, and the
                // forecast flag and retry timer restart with it.
                _wait = Random.Range(12f, 28f); _radioForecastOffered = false; _retry = 0;
            }
            if (Showing)
            {
                // The breach does not advance in a frame held by HoldForPhoto or while the session
                // takes a photo. With execution order 90, this Update runs after default-order
                // scripts, so a hold set earlier in the same frame is seen.
                if (_heldFrame == Time.frameCount || _session.TakingPhoto) return;
                Evaluate(Age + Time.deltaTime);
                // Lifetime 23 s outlasts the dive foam, which ends 10 s after the ≈12.3 s dive.
                if (Age >= LeviathanBreach.Lifetime) Hide();
                return;
            }
            // The countdown only runs while the session is running, an appearance is pending and
            // no preparation time is left.
            if (!_session.Running || !_appearance.Pending || _session.Preparation > 0) return;
            _wait -= Time.deltaTime; _retry -= Time.deltaTime;
            // The forecast is offered once, on the first frame where the remaining wait is 12 s or
            // less and an event may start; with a 20 s wait, that is about 8 s into the countdown.
            if (!_radioForecastOffered && _wait > 0 && _wait <= 12 && _session.CanStartEvent)
            {
                _radioForecastOffered = true;
                _session.Radio?.ConsiderForecast(PhotoKey, _wait);
            }
            if (_wait > 0 || _retry > 0 || !_session.CanStartEvent) return;
            // After the wait, placement is tried at most every 1.2 s until it succeeds or the day
            // changes.
            _retry = 1.2f;
            // Direction from the world origin toward the sea event, flattened to the horizontal.
            Vector3 horizontal = _session.SeaEvent.position; horizontal.y = 0;
            // Admission box of 1020 × 600 × 1020 world units.
            Vector3 scaled = new Vector3(340, 200, 340) * LeviathanBreach.WorldScale;
            // The two distance arguments work out to 650 and 850. On failure the appearance stays
            // pending and the search repeats after the retry delay.
            if (!SeaPlacement.TryFind(_session.Player.View, horizontal.normalized, LeviathanBreach.Radius * 2 + 430,
                    LeviathanBreach.Radius * 2 + 630, scaled, 165, out var candidate)) return;
            // The appearance is consumed only once a place has been found, so one breach spends
            // the day's appearance.
            if (!_appearance.TryConsume()) return;
            // Public record of the last admitted box, centred 165 units above the candidate point.
            LastAdmissionBounds = new Bounds(candidate + Vector3.up * 165, scaled);
            BeginBreach(candidate);
        }

        private void BeginBreach(Vector3 position)
        {
            // The anchor sits on y = 0; the arc's own -8 offset and WorldScale place the bones
            // relative to it.
            _anchor = position; _anchor.y = 0;
            // The heading's forward is horizontal and perpendicular to the line from the world
            // origin to the spot, so the arc runs across that line.
            _heading = Quaternion.LookRotation(Vector3.Cross(Vector3.up, position.normalized));
            transform.SetPositionAndRotation(_anchor, _heading);
            transform.localScale = Vector3.one * LeviathanBreach.WorldScale;
            // _previousAge restarts at 0 so the entry splash and roar fire once, at age 1.5 of
            // this breach.
            Showing = true; SpawnCount++; Age = _previousAge = _drip = 0;
            _body.enabled = true;
            // Fixed local bounds for the skinned body, spanning local y from -455 to 135.
            _body.localBounds = new Bounds(new Vector3(0, -160, 0), new Vector3(110, 590, 290));
            // Poses the spine at age 0 in the same frame the body is enabled.
            Evaluate(0);
        }

        private void Evaluate(float age)
        {
            Age = age;
            for (int i = 0; i < _spine.Length; i++)
            {
                // Bones are spaced 156/26 = 6 units apart along the path, with bone 0 as the head.
                float behind = i * LeviathanBreach.SpineLength / (_spine.Length - 1);
                Vector3 local = LeviathanBreach.Point(age, behind);
                // Side sway travels tailward as a wave. The (i/26)^1.5 weight keeps the head still
                // and gives the last bone a 3-unit amplitude.
                local.x = Mathf.Sin(age * 1.7f - i * .38f) * Mathf.Pow((float)i / (_spine.Length - 1), 1.5f) * 3;
                _spine[i].localPosition = local;
                _spine[i].localRotation = LeviathanBreach.Rotation(age, behind);
            }
            const float entry = LeviathanBreach.EntryTime;
            float divePoint = LeviathanBreach.DiveTime;
            // Testing against the previous age fires each event once, even when a frame step jumps
            // past the exact time.
            if (_previousAge < entry && age >= entry)
            {
                Splash(0, 210, 28, .65f);
                if (_roar && _roarClip) { _roar.clip = _roarClip; _roar.Play(); RoarCount++; }
            }
            if (_previousAge < divePoint && age >= divePoint) Splash(1, 360, 38, .9f);
            // Only forward steps in age feed the drip timer.
            _drip += Mathf.Max(0, age - _previousAge);
            // Bursts come every 0.1 s of age, from entry until the tail has passed the dive end,
            // 156/32 ≈ 4.9 s after DiveTime.
            if (_drip > .1f && age > entry && age < divePoint + LeviathanBreach.SpineLength / LeviathanBreach.Speed)
            {
                _drip = 0;
                // Every second bone emits, so 14 of the 27 bones contribute per burst.
                for (int i = 0; i < _spine.Length; i += 2)
                {
                    Vector3 p = _spine[i].position;
                    // Bones more than 4 units above world zero shed small drips; bones within 39
                    // units of it raise spray at the sampled water height.
                    if (p.y > 4) Emit(p, 2, 1.2f, .65f);
                    if (Mathf.Abs(p.y) < 39) Emit(new Vector3(p.x, SurfaceHeight(p) + 1, p.z), 8, 18, 2.6f);
                }
            }
            for (int i = 0; i < _foam.Length; i++) if (_foam[i])
            {
                // e is the number of seconds since this decal's event; each decal shows for 10 s
                // after it.
                float e = age - (i == 0 ? entry : divePoint);
                bool visible = e >= 0 && e < 10; _foam[i].gameObject.SetActive(visible);
                if (visible)
                {
                    _foam[i].transform.position = SurfacePosition(i);
                    // The region grows 9 units per second from 36, times WorldScale: at e = 4 it
                    // is 72 × 3 = 216.
                    _foam[i].regionSize = Vector2.one * (36 + e * 9) * LeviathanBreach.WorldScale;
                    // Surface foam holds at 0.85 for 5 s, then falls to 0 at 10 s; at e = 7.5 it
                    // is 0.425.
                    _foam[i].surfaceFoamDimmer = Mathf.Clamp01((10 - e) / 5) * .85f; _foam[i].deepFoamDimmer = .25f;
                }
            }
            if (_roar)
            {
                // The roar source follows the head bone every frame.
                _roar.transform.position = _spine[0].position;
                var ambience = CinematicEnvironment.Active ? CinematicEnvironment.Active.Ambience : null;
                _roar.volume = ambience ? ambience.EffectsVolume : 1;
            }
            ShakeStrength = LeviathanBreach.ShakeEnvelope(age);
            // Three Perlin channels, sampled at different fixed offsets and rates and mapped from
            // [0,1] to [-1,1], give separate shake axes.
            float wave = (Mathf.PerlinNoise(7.1f, age * 6.3f) - .5f) * 2;
            float rock = (Mathf.PerlinNoise(age * 7.9f, 23.4f) - .5f) * 2;
            float sway = (Mathf.PerlinNoise(53.2f, age * 5.7f) - .5f) * 2;
            // The position offset scales with ShakeStrength; the rotation offset reuses the same
            // noise at 5 % of it.
            _session.Player.SetLeviathanShake(new Vector3(wave, rock * .7f, sway * 1.1f) * ShakeStrength,
                new Vector3(rock, wave, 0) * (.05f * ShakeStrength));
            // Saved for the crossing tests of the next call.
            _previousAge = age;
        }

        /// <summary>
        /// Returns false while hidden, without running the skinned test.
        /// </summary>
        public bool VisibleIn(Camera camera) => Showing && PhotoEvidence.Skinned(camera, _body, ref _photoPose, _photoVertices);
        public void HoldForPhoto() => _heldFrame = Time.frameCount;

        private void Hide()
        {
            Showing = false;
            if (_body) _body.enabled = false;
            if (_spray) _spray.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (_audio) _audio.Stop();
            if (_roar) _roar.Stop();
            // Stopped sources are not left flagged as paused, so the next pause check compares
            // against false.
            _audioPaused = false;
            ShakeStrength = 0;
            // Zeroes the camera shake, which Evaluate no longer updates.
            if (_session && _session.Player) _session.Player.SetLeviathanShake(Vector3.zero, Vector3.zero);
            foreach (var decal in _foam) if (decal) decal.gameObject.SetActive(false);
        }

        /// <summary>
        /// Water-surface point at the breach end (index 0, -Z) or the dive end
        /// (index 1, +Z) of the arc, just above the surface.
        /// </summary>
        private Vector3 SurfacePosition(int index)
        {
            // ±110 local units times WorldScale gives ±330 world units along the heading, at the
            // two ends of the scaled arc.
            Vector3 local = new Vector3(0, 0, index == 0 ? -LeviathanBreach.Radius : LeviathanBreach.Radius) * LeviathanBreach.WorldScale;
            Vector3 world = _anchor + _heading * local;
            // The height comes from the water surface, plus 0.1 to sit just above it.
            world.y = SurfaceHeight(world) + .1f;
            return world;
        }
        private static float SurfaceHeight(Vector3 point)
        {
            var active = CinematicEnvironment.Active;
            // Falls back to y = 0 with no active environment or ocean, or when the projection
            // fails.
            if (!active || !active.Ocean) return 0;
            // The search starts at the point itself and includes deformation, with 0.1 error and
            // at most 8 iterations.
            var search = new WaterSearchParameters { targetPositionWS = point, startPositionWS = point, error = .1f, maxIterations = 8, includeDeformation = true };
            return active.Ocean.ProjectPointOnWaterSurface(search, out var result) ? result.projectedPositionWS.y : 0;
        }

        private void Splash(int index, int count, float speed, float volume)
        {
            Vector3 position = SurfacePosition(index);
            Emit(position, count, speed, 4);
            // Particles are still emitted when the splash source or clip is missing.
            if (!_audio || !_splashClip) return;
            _audio.transform.position = position;
            var ambience = CinematicEnvironment.Active ? CinematicEnvironment.Active.Ambience : null;
            _audio.volume = volume * (ambience ? ambience.EffectsVolume : 1);
            // PlayOneShot lets the dive splash layer over a still-playing entry splash on the same
            // source.
            _audio.PlayOneShot(_splashClip);
        }

        private void Emit(Vector3 position, int count, float speed, float size)
        {
            if (!_spray) return;
            // Size scales linearly with WorldScale.
            size *= LeviathanBreach.WorldScale;
            speed *= Mathf.Sqrt(LeviathanBreach.WorldScale); // Froude scaling with linear dimensions.
            for (int i = 0; i < count; i++)
            {
                // A random direction folded into the upper hemisphere and stretched upward by 1.7,
                // so spray leaves upward and outward.
                var direction = Random.onUnitSphere; direction.y = Mathf.Abs(direction.y) * 1.7f;
                // Each particle starts within ±27 world units horizontally of the position, with
                // speed between 30 % and 100 % and size between 40 % and 100 % of the scaled
                // values.
                _spray.Emit(new ParticleSystem.EmitParams
                {
                    position = position + new Vector3(Random.Range(-9f, 9f), 0, Random.Range(-9f, 9f)) * LeviathanBreach.WorldScale,
                    velocity = direction * Random.Range(speed * .3f, speed), startSize = Random.Range(size * .4f, size)
                }, 1);
            }
        }

        private void CreateWaterEffects()
        {
            var sprayObject = new GameObject("Leviathan · salt spray"); sprayObject.transform.SetParent(transform, false);
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            sprayObject.layer = 2;
            // Particles come only from Emit calls; the system is stopped and cleared when created.
            _spray = sprayObject.AddComponent<ParticleSystem>(); _spray.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = _spray.main; main.playOnAwake = false; main.loop = false; main.maxParticles = 1800;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2, 4.5f); main.startColor = new Color(.66f, .8f, .83f, .5f);
            // World simulation keeps spray where it was emitted while the parent moves. Shape
            // scaling keeps the parent's 3× scale off particle sizes, which Emit scales itself.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.gravityModifier = .8f;
            var emission = _spray.emission; emission.enabled = false;
            var shape = _spray.shape; shape.enabled = false;
            var colour = _spray.colorOverLifetime; colour.enabled = true;
            var gradient = new Gradient(); gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .08f), new GradientAlphaKey(0, 1) });
            colour.color = gradient;
            var renderer = sprayObject.GetComponent<ParticleSystemRenderer>(); renderer.sharedMaterial = _sprayMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            for (int i = 0; i < _foam.Length; i++)
            {
                var decalObject = new GameObject(i == 0 ? "Breach foam" : "Dive foam"); decalObject.transform.SetParent(transform, false);
                // Cancels the parent's WorldScale, so regionSize is set in world units.
                decalObject.transform.localScale = Vector3.one / LeviathanBreach.WorldScale;
                _foam[i] = decalObject.AddComponent<WaterDecal>(); _foam[i].material = _foamMaterial;
                _foam[i].resolution = new Vector2Int(128, 128); _foam[i].updateMode = CustomRenderTextureUpdateMode.Realtime;
                decalObject.SetActive(false);
            }
            var sourceObject = new GameObject("Leviathan · distant water impact"); sourceObject.transform.SetParent(transform, false);
            _audio = sourceObject.AddComponent<AudioSource>();
            _audio.playOnAwake = false; _audio.spatialBlend = 1; _audio.pitch = .72f; _audio.dopplerLevel = 0; _audio.spread = 20;
            _audio.minDistance = 80; _audio.maxDistance = 1500;
            _audio.rolloffMode = AudioRolloffMode.Custom;
            // Custom rolloff: full volume up close, 45 % halfway, silent at 1500.
            _audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff,
                new AnimationCurve(new Keyframe(0, 1), new Keyframe(.5f, .45f), new Keyframe(1, 0)));
            var roarObject = new GameObject("Leviathan · recorded voice"); roarObject.transform.SetParent(transform, false);
            _roar = roarObject.AddComponent<AudioSource>();
            _roar.playOnAwake = false; _roar.loop = false; _roar.spatialBlend = 1; _roar.dopplerLevel = 0; _roar.spread = 35;
            // The roar stays at full volume out to 180 units, then follows its own curve to
            // silence at 2000.
            _roar.minDistance = 60 * LeviathanBreach.WorldScale; _roar.maxDistance = 2000;
            _roar.rolloffMode = AudioRolloffMode.Custom;
            _roar.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(
                new Keyframe(0, 1), new Keyframe(.4f, .8f), new Keyframe(.75f, .3f),
                new Keyframe(1, 0)));
            // A 4200 Hz low-pass cuts the roar's high frequencies.
            var muffled = roarObject.AddComponent<AudioLowPassFilter>();
            muffled.cutoffFrequency = 4200;
        }

        /// <summary>
        /// Disabling the component clears the body, effects, audio and shake.
        /// </summary>
        private void OnDisable() => Hide();
        private void OnDestroy()
        {
            if (_session) _session.RunBegan -= ResetRun;
            if (_photoPose) Destroy(_photoPose);
        }
    }
}
