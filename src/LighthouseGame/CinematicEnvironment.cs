/*
 * Drives a coastal scene's clock and weather each frame. It eases the current weather values
 * toward the active preset and writes them into the volume profile overrides, the sun and moon
 * lights, the ocean surface, particles, ambience and wet materials. Weather changes are picked
 * ahead at random intervals and announced through the session radio. During storms, lightning
 * strikes are timed and flashed. When a session is present, it gates the clock, automatic weather
 * and lightning, and a change of its day resets the day's state. Awake caches the volume
 * components and the dry material values that wetness later modulates and OnDestroy puts back.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Order -100 runs Awake and Update before scripts at the default order 0, so Active is already
    /// set when their Awake runs.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class CinematicEnvironment : MonoBehaviour
    {
        private static readonly int SmoothnessId = Shader.PropertyToID("_Smoothness");
        private static readonly int SmoothnessRemapMinId = Shader.PropertyToID("_SmoothnessRemapMin");
        private static readonly int SmoothnessRemapMaxId = Shader.PropertyToID("_SmoothnessRemapMax");
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// Holds the most recently awakened instance; OnDestroy clears it only if it still points
        /// here.
        /// </summary>
        public static CinematicEnvironment Active { get; private set; }
        /// <summary>
        /// Indexed by the integer value of Weather, so the preset at index n describes enum value
        /// n.
        /// </summary>
        public CoastalWeatherPreset[] Presets;
        public CoastalWeather Weather;
        public bool AutoWeather;
        public bool CleanView;
        public Volume Atmosphere;
        public WaterSurface Ocean;
        public Light Sun;
        public Light Moon;
        public Light Lightning;
        public LightningBolt Bolt;
        public ParticleSystem RainParticles;
        public ParticleSystem SprayParticles;
        public WaterDecal ShoreFoam;
        public CoastalAmbience Ambience;
        public BlockoutSession Session;
        public Material[] WetMaterials;

        /// <summary>
        /// Fractional hours: 6.5 means 06:30.
        /// </summary>
        [Range(0f, 24f)] public float Hour = 17.2f;
        public bool AdvanceTime = true;
        /// <summary>
        /// Real seconds per 24 in-game hours; AdvanceClock clamps it to at least 60 again at
        /// runtime.
        /// </summary>
        [Min(60)] public float DayDurationSeconds = 300f;
        public float Wind;
        public float RainAmount;
        public float Wetness;
        public float Visibility;
        public float CloudDensity;
        /// <summary>
        /// Used as the time constant of the exponential blend in Update; after TransitionSeconds
        /// the values are about 95% of the way to the preset (1 - e^-3).
        /// </summary>
        [Min(1f)] public float TransitionSeconds = 14f;
        public int LightningCount;

        private PhysicallyBasedSky sky;
        private VolumetricClouds clouds;
        private Fog fog;
        private Exposure exposure;
        private VisualEnvironment visual;
        private ColorAdjustments grade;
        /// <summary>
        /// Blended copies of preset fields that only feed the volume and water, updated by
        /// BlendPreset.
        /// </summary>
        private float cloudShape, cloudErosion, cloudAltitude, cloudDepth;
        private float foam, sunDimmer, swell;
        private Color fogTint;
        /// <summary>
        /// nextWeather and nextLightning are Time.time deadlines; flashEnd ends the plain flash
        /// window and flashPower is its intensity.
        /// </summary>
        private float nextWeather, nextLightning, flashEnd, flashPower;
        /// <summary>
        /// -1 means nothing is scheduled, and ScheduledWeather then reports the current Weather.
        /// </summary>
        private int _scheduledWeather = -1;
        /// <summary>
        /// This flag and the next make each radio forecast go out once per scheduled change or
        /// strike; rescheduling resets them.
        /// </summary>
        private bool _weatherForecastOffered;
        private bool _lightningForecastOffered;
        /// <summary>
        /// The session day last handled by BeginDay; Update compares against it to detect a new
        /// day.
        /// </summary>
        private int observedDay;
        /// <summary>
        /// Indoor state from the previous ApplyPrecipitation, used to clear rain only on the frame
        /// the camera goes inside.
        /// </summary>
        private bool wasIndoors;
        /// <summary>
        /// Dry values recorded once, parallel to WetMaterials, so wetness is always applied from
        /// the originals and never compounds.
        /// </summary>
        private float[] drySmoothness, dryRemapMin, dryRemapMax;
        private Color[] dryColors;
        /// <summary>
        /// NaN compares unequal to every value, so the first ApplyWetness after caching always
        /// writes the materials.
        /// </summary>
        private float _appliedWetness = float.NaN;
        private BlockoutHUD hud;
        private BlockoutLabel[] labels;

        private System.Random rng;

        public CoastalWeather ScheduledWeather => _scheduledWeather >= 0 ? (CoastalWeather)_scheduledWeather : Weather;
        /// <summary>
        /// Falls back to the enum name when no preset exists for the current weather.
        /// </summary>
        public string WeatherName => Presets == null || Presets.Length <= (int)Weather ? Weather.ToString() : Presets[(int)Weather].DisplayName;
        /// <summary>
        /// Formats Hour as HH:MM, e.g. 6.5 gives "06:30".
        /// </summary>
        public string ClockLabel => Mathf.FloorToInt(Hour).ToString("00") + ":" + Mathf.FloorToInt(Hour % 1f * 60f).ToString("00");
        /// <summary>
        /// Lightning counts as active while the bolt holds an event slot or the plain flash window
        /// is still open.
        /// </summary>
        public bool LightningActive => (Bolt && Bolt.OccupiesEventSlot) || Time.time < flashEnd;

        void Awake()
        {
            Active = this;
            rng = new System.Random();

            // Passing true reads Volume.profile, which Unity instantiates per volume, so overrides
            // edited here do not write into the shared profile asset.
            CacheVolume(true);
            CacheMaterials();
            hud = FindAnyObjectByType<BlockoutHUD>();
            labels = FindObjectsByType<BlockoutLabel>();
            // Snaps to the preset of the serialized Weather so the first frame shows it with no
            // blend.
            ApplyInstant();
            // The first change has its target picked now; a session's BeginDay schedules its own.
            if (Presets != null) ScheduleWeather();
            // Replaces the random delay ScheduleWeather just set, so the first automatic change is
            // due 150 seconds after start.
            nextWeather = Time.time + 150f;
            nextLightning = Time.time + 20f;
        }

        /// <summary>
        /// TryGet leaves a field null when the profile lacks that override; ApplyLighting treats a
        /// null sky as not ready.
        /// </summary>
        public void CacheVolume(bool clone)
        {
            if (!Atmosphere) return;
            var profile = clone ? Atmosphere.profile : Atmosphere.sharedProfile;
            profile.TryGet(out sky);
            profile.TryGet(out clouds);
            profile.TryGet(out fog);
            profile.TryGet(out exposure);
            profile.TryGet(out visual);
            profile.TryGet(out grade);
        }

        /// <summary>
        /// Must run before any ApplyWetness, because the dry arrays are its baseline.
        /// </summary>
        void CacheMaterials()
        {
            if (WetMaterials == null) return;
            drySmoothness = new float[WetMaterials.Length];
            dryColors = new Color[WetMaterials.Length];
            dryRemapMin = new float[WetMaterials.Length];
            dryRemapMax = new float[WetMaterials.Length];
            for (int i = 0; i < WetMaterials.Length; i++)
            {
                drySmoothness[i] = WetMaterials[i].GetFloat(SmoothnessId);
                dryColors[i] = WetMaterials[i].GetColor(BaseColorId);
                dryRemapMin[i] = WetMaterials[i].GetFloat(SmoothnessRemapMinId);
                dryRemapMax[i] = WetMaterials[i].GetFloat(SmoothnessRemapMaxId);
            }
            // Forces the next ApplyWetness to rewrite the materials from the freshly read dry
            // values.
            _appliedWetness = float.NaN;
        }

        public void SetWeather(CoastalWeather weather, bool instant = false)
        {
            // Обучающий день всегда начинается с ясного неба
            if (Session && Session.IsTutorialDay) { weather = CoastalWeather.Clear; instant = true; }
            // Only the target changes here; Update blends toward it unless instant is set.
            Weather = weather;
            if (Session) Session.Storm = weather == CoastalWeather.Storm;
            // A weather change restarts the lightning timer at 9 to 19 seconds and withdraws any
            // pending lightning forecast.
            nextLightning = Time.time + Random.Range(9f, 19f);
            _lightningForecastOffered = false;
            Session?.Radio?.CancelForecast("lightning");
            if (instant) ApplyInstant();
        }

        /// <summary>Начало новых суток: светлый и тихий день для обучения или случайная погода.</summary>
        public void BeginDay(int day)
        {
            // Recorded first so Update does not see the day as new again and call BeginDay twice.
            observedDay = day;
            AdvanceTime = true;
            // Day 1 opens at 13:00; later days open at 19.2, i.e. 19:12.
            SetHour(day == 1 ? 13f : 19.2f);
            if (day == 1)
            {
                SetWeather(CoastalWeather.Clear, true);
                if (Bolt) Bolt.Clear();
                flashEnd = flashPower = 0f;
                if (Lightning) Lightning.intensity = 0f;
                if (RainParticles) RainParticles.Clear();
                if (SprayParticles) SprayParticles.Clear();
                if (Ambience) Ambience.ClearStorm();
                ApplyPrecipitation();
            }
            else if (Presets != null && Presets.Length > 0)
            {
                // Picks any preset at random and blends into it; SetWeather still forces Clear on
                // a tutorial day.
                SetWeather((CoastalWeather)rng.Next(Presets.Length));
            }
            ScheduleWeather();
        }

        /// <summary>
        /// Needs a non-null Presets array. The offset 1..Length-1 keeps the next weather different
        /// from the current one: with 5 presets and Weather 3, rng values 0..3 give 4, 0, 1 or 2.
        /// With a single preset it is always 0.
        /// </summary>
        void ScheduleWeather()
        {
            // Schedules the next change 130 to 210 seconds ahead.
            nextWeather = Time.time + Random.Range(130f, 210f);
            _scheduledWeather = Presets.Length > 1 ? ((int)Weather + 1 + rng.Next(Presets.Length - 1)) % Presets.Length : 0;
            _weatherForecastOffered = false;
        }

        public void NextWeather()
        {
            // Steps to the next preset index and wraps from the last back to 0; blends rather than
            // snaps.
            SetWeather((CoastalWeather)(((int)Weather + 1) % Presets.Length));
            // WeatherName already reflects the new weather here, because SetWeather assigned it.
            if (Session) Session.Notify(WeatherName + " · плавная смена погоды");
        }

        public void SetHour(float hour)
        {
            // Wraps into [0, 24): 25 becomes 1 and -1 becomes 23.
            Hour = Mathf.Repeat(hour, 24f);
            ApplyLighting();
        }

        public void NextTime()
        {
            // Clock presets in cycle order; the last one wraps to the first.
            float[] hours = { 6.2f, 9f, 13f, 17.4f, 19.5f, 0f };
            int best = 0;
            // Compares hours as angles at 15 degrees per hour, so distance wraps around midnight.
            // At Hour 23.5 the nearest preset is 0 (7.5 degrees away), so the jump goes to 6.2.
            for (int i = 1; i < hours.Length; i++) if (Mathf.Abs(Mathf.DeltaAngle(Hour * 15, hours[i] * 15)) < Mathf.Abs(Mathf.DeltaAngle(Hour * 15, hours[best] * 15))) best = i;
            SetHour(hours[(best + 1) % hours.Length]);
            if (Session) Session.Notify("Время: " + ClockLabel + " · F6 — движение времени");
        }

        public void ToggleCleanView()
        {
            if (Session && Session.Player) Session.Player.ToggleUI();
        }

        /// <summary>
        /// Does nothing without presets. Otherwise it applies the current preset fully in one call.
        /// </summary>
        public void ApplyInstant()
        {
            if (Presets == null || Presets.Length == 0) return;
            // Falls back to the shared profile when nothing was cached yet, e.g. if called before
            // Awake.
            if (sky == null) CacheVolume(false);
            BlendPreset(1f);
            // BlendPreset moves wetness with half the factor, so even t = 1 only gets it halfway;
            // set directly here.
            Wetness = Presets[(int)Weather].Wetness;
            ApplyLighting();
            ApplyWater();
        }

        /// <summary>
        /// t is the fraction of the remaining distance covered: 1 snaps, small values ease.
        /// </summary>
        void BlendPreset(float t)
        {
            var p = Presets[(int)Weather];
            Wind = Mathf.Lerp(Wind, p.WindKph, t);
            RainAmount = Mathf.Lerp(RainAmount, p.Rain, t);
            Wetness = Mathf.Lerp(Wetness, p.Wetness, t * 0.5f);
            Visibility = Mathf.Lerp(Visibility, p.Visibility, t);
            CloudDensity = Mathf.Lerp(CloudDensity, p.CloudDensity, t);
            cloudShape = Mathf.Lerp(cloudShape, p.CloudShape, t);
            cloudErosion = Mathf.Lerp(cloudErosion, p.CloudErosion, t);
            cloudAltitude = Mathf.Lerp(cloudAltitude, p.CloudAltitude, t);
            cloudDepth = Mathf.Lerp(cloudDepth, p.CloudDepth, t);
            foam = Mathf.Lerp(foam, p.Foam, t);
            sunDimmer = Mathf.Lerp(sunDimmer, p.SunDimmer, t);
            swell = Mathf.Lerp(swell, p.Swell, t);
            fogTint = Color.Lerp(fogTint, p.FogTint, t);
        }

        void Update()
        {
            // Requires ocean, atmosphere and presets. Without them nothing updates, including the
            // clock.
            if (!Ocean || !Atmosphere || Presets == null || Presets.Length == 0) return;
            if (Session && Session.Running && Session.Day != observedDay) BeginDay(Session.Day);
            AdvanceClock(Time.deltaTime);

            // In a running session, automatic weather starts on day 2 and pauses during game over,
            // sleep and preparation. Otherwise the AutoWeather flag decides.
            bool automatic = Session && Session.Running ? Session.Day >= 2 && !Session.GameOver && !Session.Sleeping && Session.Preparation <= 0f : AutoWeather;
            // Offers the radio forecast once, 14 seconds before the scheduled change.
            if (automatic && !_weatherForecastOffered && Time.time >= nextWeather - 14f)
            {
                _weatherForecastOffered = true;
                // Ids follow preset index order; a preset index past this list gets no forecast.
                string[] ids = { "weather-clear", "weather-cloudy", "weather-fog", "weather-rain", "weather-storm" };
                if (_scheduledWeather >= 0 && _scheduledWeather < ids.Length) Session?.Radio?.ConsiderForecast(ids[_scheduledWeather], nextWeather - Time.time);
            }
            if (automatic && Time.time > nextWeather)
            {
                SetWeather(ScheduledWeather);
                ScheduleWeather();
            }

            // Frame-rate independent easing: with TransitionSeconds 14 at 60 fps each frame covers
            // about 0.0036 of the remaining gap.
            BlendPreset(1f - Mathf.Exp(-Time.deltaTime * 3f / TransitionSeconds));
            ApplyLighting();
            ApplyWater();
            ApplyPrecipitation();
            // Lightning is forecast 10 seconds ahead, and only when the session can start an
            // event.
            if (Weather == CoastalWeather.Storm && !_lightningForecastOffered && Time.time >= nextLightning - 10f && Session && Session.CanStartEvent)
            {
                _lightningForecastOffered = true;
                Session.Radio?.ConsiderForecast("lightning", nextLightning - Time.time);
            }
            if (Weather == CoastalWeather.Storm && Time.time > nextLightning)
            {
                // Strikes freely with no running session; inside one, only during active play.
                if (!Session || !Session.Running || (!Session.GameOver && Session.Preparation <= 0 && !Session.Sleeping)) TriggerLightning();
            }
            // With a bolt, the light follows the bolt's brightness scaled by flashPower; without
            // one, it is a flat flash until flashEnd.
            if (Lightning) Lightning.intensity = Bolt ? flashPower * Bolt.Brightness : (Time.time < flashEnd ? flashPower : 0f);
            ApplyWetness();
        }

        void AdvanceClock(float seconds)
        {
            // The clock stops when AdvanceTime is off, and during game over, sleep or an open menu
            // in a running session.
            if (!AdvanceTime || (Session && Session.Running && (Session.GameOver || Session.Sleeping || Session.MenuOpen))) return;
            // Advances 24/DayDurationSeconds hours per real second: at 300 seconds that is 0.08
            // hours, about 4.8 in-game minutes per second.
            Hour = Mathf.Repeat(Hour + seconds * 24f / Mathf.Max(60f, DayDurationSeconds), 24f);
        }

        void ApplyWetness()
        {
            // Skips all material writes while wetness is unchanged.
            if (drySmoothness == null || Wetness == _appliedWetness) return;
            // Fully wet surfaces keep 72% of their dry base colour.
            float darken = Mathf.Lerp(1f, 0.72f, Wetness);
            for (int i = 0; i < WetMaterials.Length; i++)
            {
                WetMaterials[i].SetFloat(SmoothnessId, Mathf.Lerp(drySmoothness[i], 0.72f, Wetness));
                WetMaterials[i].SetFloat(SmoothnessRemapMinId, Mathf.Lerp(dryRemapMin[i], 0.55f, Wetness));
                WetMaterials[i].SetFloat(SmoothnessRemapMaxId, Mathf.Lerp(dryRemapMax[i], 0.93f, Wetness));
                WetMaterials[i].SetColor(BaseColorId, dryColors[i] * darken);
            }
            _appliedWetness = Wetness;
        }

        public void TriggerLightning()
        {
            if (!Lightning) return;
            // If the session cannot host an event, the strike is retried 1.2 seconds later instead
            // of being dropped.
            if (Session && !Session.CanStartEvent) { nextLightning = Time.time + 1.2f; return; }
            LightningCount++;
            flashEnd = Time.time + 0.18f;
            flashPower = 22000f;
            if (Bolt)
            {
                // The bolt lands within 72 degrees either side of -Z, 260 to 460 units away.
                Vector3 dir = Quaternion.Euler(0f, Random.Range(-72f, 72f), 0f) * Vector3.back;
                Bolt.StrikeAt(dir * Random.Range(260f, 460f), -1f);
            }
            Lightning.transform.rotation = Quaternion.Euler(Random.Range(25, 70), Random.Range(-80, 80), 0f);
            if (Ambience) Ambience.Thunder(Random.Range(1.1f, 3.8f));
            // The integer Random.Range excludes its maximum, so the next strike comes 18 to 37
            // whole seconds later.
            nextLightning = Time.time + Random.Range(18, 38);
            _lightningForecastOffered = false;
        }

        void ApplyLighting()
        {
            if (sky == null || !Sun || !Moon) return;
            // A sine over the day peaking at 68 degrees: 06:00 and 18:00 give 0, noon gives 68 and
            // midnight gives -68.
            float elevation = Mathf.Sin((Hour - 6f) / 24f * Mathf.PI * 2f) * 68f;
            // This value is 0 with the sun well below the horizon and 1 once elevation reaches 22
            // degrees. The moon, stars and horizon tint all fade out as it rises.
            float daylight = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-8f, 22f, elevation));
            // Фактическое направление и цвет светила отражают настоящую видимую высоту
            Sun.transform.rotation = Quaternion.Euler(elevation, (Hour - 18f) * 12f, 0f);
            // Ramps from 0 at -3 degrees to 85000 at 14 degrees, scaled by sunDimmer but never
            // below 12% of it.
            Sun.intensity = Mathf.Lerp(0f, 85000f, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-3f, 14f, elevation))) * Mathf.Max(0.12f, sunDimmer);
            Sun.color = Color.Lerp(new Color(1f, 0.63f, 0.34f), new Color(1f, 0.97f, 0.9f), Mathf.InverseLerp(0f, 28f, elevation));
            Moon.transform.rotation = Quaternion.Euler(20f + Mathf.Max(0, - elevation) * 0.18f, Mathf.DeltaAngle(0f, Hour * 15f) * 0.35f - 12f, 0f);
            float overcast = Mathf.InverseLerp(0.32f, 0.72f, CloudDensity);
            // Heavier cloud brightens the moon: 1.6 at density 0.32 or less, 18 at 0.72 or more,
            // quadratic between.
            float moonIntensity = Mathf.Lerp(1.6f, 18f, overcast * overcast);
            Moon.intensity = Mathf.Lerp(moonIntensity, 0f, daylight);
            Moon.color = new Color(0.72f, 0.83f, 1f);
            // The brighter light gets soft shadows and becomes RenderSettings.sun; the other casts
            // none.
            bool mainIsMoon = Sun.intensity < Moon.intensity;
            Sun.shadows = mainIsMoon ? LightShadows.None : LightShadows.Soft;
            Moon.shadows = mainIsMoon ? LightShadows.Soft : LightShadows.None;
            RenderSettings.sun = mainIsMoon ? Moon : Sun;

            // Та же часовая и плавная экспозиция для всех погод; никаких мгновенных осветлений
            float logLux = Mathf.Log(Mathf.Max(3.5f, Sun.intensity + Moon.intensity / 5.14f), 2f);
            // Maps log2 of combined light between 3.5 and 85000 onto exposure 0.6 to 12.
            float target = Mathf.Lerp(0.6f, 12f, Mathf.InverseLerp(Mathf.Log(3.5f, 2f), Mathf.Log(85000f, 2f), logLux));
            // Treats the camera as inside when an upward ray of 15 units hits anything outside
            // layer 2, Unity's Ignore Raycast layer.
            bool inside = Camera.main && Physics.Raycast(Camera.main.transform.position, Vector3.up, 15f, ~(1 << 2), QueryTriggerInteraction.Ignore);
            // Indoors, exposure never drops below 2.8. While playing it eases at rate 3 per
            // second; in edit mode it snaps.
            exposure.fixedExposure.value = Application.isPlaying ? Mathf.Lerp(exposure.fixedExposure.value, inside ? Mathf.Max(2.8f, target) : target, 1f - Mathf.Exp(-Time.deltaTime * 3f)) : inside ? Mathf.Max(2.8f, target) : target;
            // 0 at visibility 1200 or more, 1 at 90 or less.
            float fogginess = 1f - Mathf.InverseLerp(90f, 1200f, Visibility);
            // Strong wind or fog both wash the grade toward a pale blue.
            float pale = Mathf.Max(Mathf.InverseLerp(18f, 62f, Wind), fogginess);
            if (grade) { grade.colorFilter.Override(Color.Lerp(Color.white, new Color(0.76f, 0.86f, 1f), pale)); grade.saturation.value = Mathf.Lerp(-6f, -12f, pale); }
            sky.aerosolDensity.value = Mathf.Lerp(0.035f, 0.11f, 1f - sunDimmer);
            // Звёзды видны только ночью
            sky.spaceEmissionMultiplier.value = Mathf.Lerp(0.075f, 0f, daylight);
            sky.spaceRotation.value = new Vector3(18f, Hour * 15f, 14f);
            sky.horizonTint.value = Color.Lerp(new Color(0.72f, 0.85f, 1f), Color.white, daylight);
            clouds.densityMultiplier.value = CloudDensity;
            clouds.shapeFactor.value = cloudShape;
            clouds.erosionFactor.value = cloudErosion;
            clouds.bottomAltitude.value = cloudAltitude;
            clouds.altitudeRange.value = cloudDepth;
            clouds.shadowOpacity.value = Mathf.Lerp(0.28f, 0.85f, CloudDensity);
            visual.windSpeed.value = Wind;
            visual.windOrientation.value = 235f;
            // Плавная дальняя дымка под цвет неба и интенсивность погоды
            fog.meanFreePath.value = Mathf.Max(30f, Visibility);
            // Fog thickens upward as visibility falls.
            fog.baseHeight.value = Mathf.Lerp(-3f, 12f, fogginess);
            fog.maximumHeight.value = Mathf.Lerp(95f, 180f, fogginess);
            fog.tint.value = fogTint;
            fog.albedo.value = Color.Lerp(new Color(0.65f, 0.74f, 0.8f), Color.white, daylight);
        }

        void ApplyWater()
        {
            if (!Ocean) return;
            Ocean.largeWindSpeed = Wind;
            // Ripples rise from 4 to 24 as wind goes from 7 to 65.
            Ocean.ripplesWindSpeed = Mathf.Lerp(4f, 24f, Mathf.InverseLerp(7f, 65f, Wind));
            Ocean.largeBand0Multiplier = swell;
            Ocean.largeBand1Multiplier = Mathf.Lerp(0.55f, 1f, Mathf.InverseLerp(10f, 60f, Wind));
            Ocean.simulationFoamAmount = foam;
            Ocean.foamPersistenceMultiplier = Mathf.Lerp(0.4f, 0.75f, Mathf.InverseLerp(10f, 65f, Wind));
            // Shore foam brightens and swells as wind goes from 8 to 65.
            if (ShoreFoam) { ShoreFoam.surfaceFoamDimmer = Mathf.Lerp(0.55f, 0.95f, Mathf.InverseLerp(8f, 65f, Wind)); ShoreFoam.amplitude = Mathf.Lerp(0.1f, 0.55f, Mathf.InverseLerp(8f, 65f, Wind)); }
        }

        void ApplyPrecipitation()
        {
            // Uses a taller 65-unit ray than the exposure check, so a high roof still stops rain.
            bool inside = Camera.main && Physics.Raycast(Camera.main.transform.position, Vector3.up, 65f, ~(1 << 2), QueryTriggerInteraction.Ignore);
            if (RainParticles)
            {
                // Clears rain once, on entering, so drops already falling do not show indoors.
                if (inside && !wasIndoors) RainParticles.Clear();
                // Keeps the emitter 11 units above the camera, or at a fixed spot when there is no
                // main camera.
                RainParticles.transform.position = Camera.main ? Camera.main.transform.position + Vector3.up * 11f : Vector3.up * 20f;
                var emission = RainParticles.emission;
                emission.rateOverTime = inside ? 0f : RainAmount * 2200f;
                var velocity = RainParticles.velocityOverLifetime;
                // Rain drifts with the wind, twice as much along x as z.
                velocity.x = -Wind * 0.1f;
                velocity.z = Wind * 0.05f;
            }
            if (SprayParticles)
            {
                var emission = SprayParticles.emission;
                // Spray rises from 8 to 130 per second as wind goes from 10 to 65.
                emission.rateOverTime = Mathf.Lerp(8f, 130f, Mathf.InverseLerp(10f, 65f, Wind));
            }
            if (Ambience) Ambience.SetMix(Wind, RainAmount, inside, Hour);
            wasIndoors = inside;
        }

        void OnDestroy()
        {
            // Puts back the recorded dry values so the materials keep no wet look after this
            // object is gone.
            if (Active == this) Active = null;
            if (drySmoothness != null)
                for (int i = 0; i < WetMaterials.Length; i++)
                    if (WetMaterials[i]) { WetMaterials[i].SetFloat(SmoothnessId, drySmoothness[i]); WetMaterials[i].SetFloat(SmoothnessRemapMinId, dryRemapMin[i]); WetMaterials[i].SetFloat(SmoothnessRemapMaxId, dryRemapMax[i]); WetMaterials[i].SetColor(BaseColorId, dryColors[i]); }
        }
    }
}
