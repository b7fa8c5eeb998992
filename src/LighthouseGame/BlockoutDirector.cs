/*
 * Drives the night's sea events on a repeating 78-second cycle: a boat pass, a storm kraken that
 * can sink it, and a glowing shoal. When a KrakenEncounter is assigned, boat and creature timing
 * is handed to it instead. Update advances a preview clock while no session runs and evaluates
 * events at the current time. Unless a cinematic environment is active, it also eases sun, sky and
 * fog, and it switches lamp, beam and flame together. BeginDay resets per-day state, and
 * PhotoTarget picks the most valuable subject a camera frames.
 */
using System.Linq;
using UnityEngine;

namespace LighthouseGame
{
    [DefaultExecutionOrder(70)]
    public class BlockoutDirector : MonoBehaviour
    {
        public BlockoutSession Session;
        public Transform Boat, Kraken, Shoal, SeaAnchor;
        public Light Sun, LampLight, BeamLight;
        public Renderer BeamMesh, FlameMesh;
        public Material Water, Sky;
        public bool BoatVisible, KrakenVisible, Feast, ShoalVisible;
        public KrakenEncounter Encounter;
        public MarineTraffic Traffic;
        public bool WillEat = true;
        public string EventLabel = "Горизонт";
        bool shoalAdmitted;
        Vector3 shoalAnchor;
        float previewClock;
        /// <summary>
        /// Index of the last cycle that sent a shoal forecast; -1 means none yet this day.
        /// </summary>
        int _shoalForecastCycle = -1;
        Transform[] tentacles;
        Quaternion[] rest;
        Vector3 outward, across;

        /// <summary>
        /// Temporary art-review freeze for the sea and all sea traffic; player/lamp/sky
        /// keep their own presentation rules. Must be fully reversible (leave it off!).
        /// </summary>
        public bool FreezePreview;

        /// <summary>Distinct night events visible now (for observation coverage); excludes harvest props.</summary>
        public int ActiveEventCount =>
            (Encounter ? (Encounter.IsActive ? 1 : 0) : (BoatVisible || KrakenVisible ? 1 : 0)) +
            (ShoalVisible ? 1 : 0);

        /// <summary>
        /// While no session runs, events play on the local preview clock instead of night time.
        /// </summary>
        public float EventTime => Session.Running ? Session.NightTime : previewClock;

        void Awake()
        {
            // outward is the horizontal direction from the world origin to SeaAnchor, and across
            // lies perpendicular to it. The boat, kraken and shoal are all placed along these two
            // axes, and the rest rotations are stored index-matched to the tentacles.
            outward = new Vector3(SeaAnchor.position.x, 0, SeaAnchor.position.z).normalized;
            across = Vector3.Cross(Vector3.up, outward);
            tentacles = Kraken.GetComponentsInChildren<Transform>(true)
                .Where(t => t.name.StartsWith("ANIM_Tentacle_")).ToArray();
            rest = tentacles.Select(t => t.localRotation).ToArray();
        }

        public void BeginDay(bool eat)
        {
            previewClock = 0f;
            _shoalForecastCycle = -1;
            WillEat = eat;
            FreezePreview = false;
            shoalAdmitted = false;
            ShoalVisible = false;
            Shoal.gameObject.SetActive(false);
            if (Encounter)
            {
                Encounter.BeginNight();
            }
            if (Session.Observations)
            {
                Session.Observations.ResetDay();
            }
            var fleet = Boat.GetComponent<CoastalFleet>();
            if (fleet)
            {
                // The integer Random.Range excludes its upper bound, so this picks from index 1 up
                // to Length-1.
                fleet.Select(Random.Range(1, fleet.Vessels.Length));
            }
        }

        public void Evaluate(float clock)
        {
            float cycle = clock % 78f;
            int cycleIndex = Mathf.FloorToInt(clock / 78f);
            // The forecast is sent at most once per cycle, on the first calm frame between 25 and
            // 36. It passes the seconds left until the shoal window opens at 36, so at cycle 30
            // that is 6.
            if (Session.CanStartEvent && !Session.Storm && cycle >= 25f && cycle < 36f &&
                cycleIndex != _shoalForecastCycle)
            {
                _shoalForecastCycle = cycleIndex;
                Session.Radio?.ConsiderForecast("shoal", 36f - cycle);
            }

            // During a running session, events wait until Preparation reaches zero. In preview
            // they open as soon as special events are unlocked.
            bool eventsOpen = Session.SpecialEventsUnlocked &&
                              (!Session.Running || Session.Preparation <= 0f);
            if (Encounter)
            {
                Encounter.Evaluate(clock, eventsOpen);
            }
            else
            {
                // A boat or kraken already showing keeps the weather open even if CanStartEvent
                // turns false, so it finishes its pass.
                bool weatherOpen = eventsOpen && (BoatVisible || KrakenVisible || Session.CanStartEvent);
                // The boat shows from 6 to 34, or to 54 in a storm, and the kraken only in storms
                // from 17 to 56. The feast needs both plus WillEat, from 36 to 49.
                BoatVisible = weatherOpen && cycle >= 6 && cycle < (Session.Storm ? 54 : 34);
                KrakenVisible = weatherOpen && Session.Storm && cycle >= 17 && cycle < 56;
                Feast = BoatVisible && KrakenVisible && WillEat && cycle >= 36 && cycle < 49;
                Boat.gameObject.SetActive(BoatVisible);
                Kraken.gameObject.SetActive(KrakenVisible);
                Shoal.gameObject.SetActive(ShoalVisible);

                Vector3 exit = outward * 67f;
                // The boat crosses from -30 to 24 along across over cycle 6 to 46; at cycle 26 it
                // is at -3.
                var pass = Mathf.Lerp(-30f, 24f, Mathf.Clamp01((cycle - 6f) / 40f));
                Boat.position = exit + across * pass +
                    Vector3.up * (0.35f + (CinematicEnvironment.Active
                        ? 0f : Mathf.Sin(clock * 1.4f) * (Session.Storm ? 0.55f : 0.15f)));
                if (Feast)
                {
                    // During the feast the boat is pulled toward a point 1.5 below the surface
                    // over 13 seconds, while its roll grows 3 degrees per second.
                    Boat.position = Vector3.Lerp(Boat.position,
                        exit + across * 3f + Vector3.up * -1.5f, Mathf.Clamp01((cycle - 36f) / 13f));
                }
                Boat.rotation = Quaternion.LookRotation(-across) *
                    Quaternion.Euler(CinematicEnvironment.Active ? 0f
                        : Mathf.Sin(clock * 1.3f) * 2f, 0,
                        Feast ? (cycle - 36f) * 3f
                        : CinematicEnvironment.Active ? 0f
                        : Mathf.Sin(clock) * (Session.Storm ? 9 : 2));

                // rise climbs from 0 to 1 over cycle 17 to 21 and falls back to 0 by 56. The fall
                // takes the last 6 seconds when the kraken eats, or the last 18 otherwise. At
                // cycle 53 with WillEat, rise is 0.5, which puts the kraken at height -5.1.
                var rise = Mathf.Clamp01((cycle - 17f) / 4f) * Mathf.Clamp01((56f - cycle) / (WillEat ? 6 : 18));
                Kraken.position = exit + Vector3.up * Mathf.Lerp(-10f, -0.2f, rise);
                Kraken.rotation = Quaternion.LookRotation(-outward) *
                    Quaternion.Euler(0, Mathf.Sin(clock * 0.25f) * 9, 0);
                for (int i = 0; i < tentacles.Length; i++)
                {
                    // Each tentacle's index offsets its phase, so they move out of step, and
                    // feeding makes them swing faster and wider.
                    tentacles[i].localRotation = rest[i] * Quaternion.Euler(
                        Mathf.Sin(clock * (Feast ? 2.8f : 1.1f) + i) * (Feast ? 24 : 9),
                        Mathf.Sin(clock + i * 2) * 8f, Mathf.Cos(clock * 0.8f + i) * 9f);
                }
            }

            if (cycle < 36f || cycle >= 57f)
            {
                shoalAdmitted = false;
            }
            // Placement is retried every frame in the 36 to 57 window until it succeeds, and
            // clearing it outside the window lets the next cycle search again. Once admitted, the
            // shoal stays visible for the whole window even if a storm starts or the player
            // sleeps, but eventsOpen turning false hides it.
            if (eventsOpen && Session.CanStartEvent && !Session.Sleeping && !Session.Storm &&
                cycle >= 36f && cycle < 57f && !shoalAdmitted)
            {
                shoalAdmitted = SeaPlacement.TryFind(Session.Player.View, outward, 65f, 105f,
                    new Vector3(42f, 15f, 42f), 4f, out shoalAnchor);
            }
            ShoalVisible = eventsOpen && cycle >= 36f && cycle < 57f && shoalAdmitted;
            Shoal.gameObject.SetActive(ShoalVisible);
            // The shoal sways 10 units either side of its anchor along across.
            Shoal.position = shoalAnchor + across * Mathf.Sin(clock * 0.18f) * 10f;
            for (int i = 0; i < Shoal.childCount; i++)
            {
                Transform fish = Shoal.GetChild(i);
                // Fish sit in a row 1.8 apart, centered on child 3. Each hops up to 2 units on the
                // positive half of a sine and turns about the vertical at 18 degrees per second.
                fish.localPosition = new Vector3((i - 3) * 1.8f, 0.15f + Mathf.Max(0, Mathf.Sin(clock * 2f + i)) * 2.0f, Mathf.Sin(i * 2.1f) * 3f);
                fish.localRotation = Quaternion.Euler(0, clock * 18f + i * 20f, Mathf.Sin(clock * 2f + i) * 35f);
            }
            // Label priority is preparation, feast, kraken, shoal, boat, then a quiet horizon.
            EventLabel = !eventsOpen ? "Подготовка" : Feast ? "Кракен атакует корабль" :
                         KrakenVisible ? "Кракен у маяка" : ShoalVisible ? "Светящаяся стая" :
                         BoatVisible ? "Корабль на горизонте" : "Тихий горизонт";
            // With an encounter, its phase text replaces the label unless the shoal is showing.
            if (Encounter && !ShoalVisible)
            {
                EventLabel = Encounter.Phase;
            }
        }

        void Update()
        {
            if (!Session.Running && !FreezePreview)
            {
                previewClock += Time.deltaTime;
            }
            if (!Session.GameOver && !FreezePreview)
            {
                Evaluate(EventTime);
            }
            if (!CinematicEnvironment.Active)
            {
                if (Water)
                {
                    Water.SetFloat("_WaveStrength", Session.Storm ? 1.15f : 0.28f);
                }
                if (Sun)
                {
                    // Lerping by deltaTime each frame eases these values toward their targets
                    // instead of snapping them.
                    Sun.intensity = Mathf.Lerp(Sun.intensity,
                        Session.Running ? (Session.Storm ? 0.17f : 0.30f) : (Session.Storm ? 0.32f : 0.85f), Time.deltaTime);
                    Sun.color = Color.Lerp(Sun.color, Session.Running
                        ? new Color(.56f, .7f, 1) : new Color(1, .82f, .63f), Time.deltaTime);
                }
                if (Sky)
                {
                    Sky.SetFloat("_Exposure", Mathf.Lerp(Sky.GetFloat("_Exposure"),
                        Session.Running ? 0.38f : (Session.Storm ? 0.65f : 1.1f), Time.deltaTime));
                }
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor,
                    Session.Running ? new Color(.055f, .1f, .16f) : (Session.Storm ? new Color(.2f, .27f, .31f) : new Color(.36f, .49f, .55f)), Time.deltaTime);
                RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity,
                    Session.Storm ? 0.005f : .0018f, Time.deltaTime);
            }

            if (LampLight)
            {
                // The final beam is the last physical evidence. Fuel and armed flicker only
                // win before that; they must not be allowed to switch it off the next frame.
                LampLight.enabled = Session.GameOver
                    ? Session.EndingLight > 0f
                    : !Session.Running || (Session.Fuel > 0f &&
                        (Session.Lamp > 0f || (int)(Time.time * 6f) % 2 == 0));
            }
            if (BeamLight)
            {
                // The beam, beam mesh and flame copy LampLight's state, so they rely on LampLight
                // being set.
                BeamLight.enabled = LampLight.enabled;
            }
            if (BeamMesh)
            {
                BeamMesh.enabled = LampLight.enabled;
            }
            if (FlameMesh)
            {
                FlameMesh.enabled = LampLight.enabled;
            }
        }

        bool InFrame(Camera camera, Vector3 point)
        {
            var viewport = camera.WorldToViewportPoint(point);
            // A point counts as framed only if it is more than 0.1 in front of the camera and
            // inside the middle 95% of the viewport.
            if (viewport.z <= 0.1f || viewport.x < 0.025f || viewport.x > 0.975f ||
                viewport.y < 0.025f || viewport.y > 0.975f)
            {
                return false;
            }

            var delta = point - camera.transform.position;
            // The ray stops 2 units short of the point, so colliders within 2 units of it are not
            // treated as blocking, and triggers are ignored.
            return !Physics.Raycast(camera.transform.position, delta.normalized,
                delta.magnitude - 2f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        }

        public void PhotoTarget(Camera camera, out string key, out string label, out int basic)
        {
            bool boat = BoatVisible && (Encounter
                ? Encounter.ShipInFrame(camera)
                : InFrame(camera, Boat.position + Vector3.up * 2f));
            bool kraken = KrakenVisible && (Encounter
                ? Encounter.CreatureInFrame(camera)
                : InFrame(camera, Kraken.position + Vector3.up * 2f));
            // octopus is true only with an encounter whose creature is not colossal, and it
            // switches keys, labels and points to the smaller variants.
            bool octopus = Encounter && !Encounter.Colossal;
            // Checks run in order and the first match wins: feast, escape, wreck, creature, shoal,
            // then vessels.
            if (Feast && boat && kraken)
            {
                key  = octopus ? "octopus-feast" : "feast";
                label = octopus ? "Большой осьминог атакует катер" : "Кракен разрушает корабль";
                basic = octopus ? 220 : 300;
            }
            else if (Encounter && Encounter.Escaping && boat && kraken)
            {
                key  = octopus ? "octopus-escape" : "escape";
                label = octopus ? "Катер уходит от большого осьминога" : "Корабль уходит от кракена";
                basic = octopus ? 140 : 180;
            }
            else if (Encounter && Encounter.WreckInFrame(camera))
            {
                key = "wreck";
                label = "Обломки после нападения";
                basic = 120;
            }
            else if (kraken)
            {
                key = octopus ? "octopus" : "kraken";
                label = octopus ? "Большой осьминог" : "Кракен";
                basic = octopus ? 100 : 140;
            }
            else if (ShoalVisible && InFrame(camera, Shoal.position + Vector3.up))
            {
                key = "shoal";
                label = "Светящаяся стая";
                basic = 100;
            }
            else
            {
                // A framed coastal boat competes with marine traffic, and the one with more photo
                // points wins. With no fleet component, a framed boat falls back to a fixed 60
                // points.
                CoastalFleet vessel = boat ? Boat.GetComponent<CoastalFleet>() : null;
                if (Traffic && Traffic.TryPhotoTarget(camera, out var traffic) &&
                    (vessel == null || traffic.PhotoPoints > vessel.PhotoPoints))
                {
                    vessel = traffic;
                }
                if (vessel != null)
                {
                    key = vessel.PhotoKey;
                    label = vessel.VesselName;
                    basic = vessel.PhotoPoints;
                }
                else if (boat)
                {
                    key = "boat";
                    label = "Лоцманский катер";
                    basic = 60;
                }
                else
                {
                    key = "empty";
                    label = "Пустой кадр";
                    basic = 0;
                }
            }
        }
    }
}
