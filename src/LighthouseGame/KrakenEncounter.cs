/*
 * Runs one scripted sea encounter: a ship sails past and, in a storm, a kraken or big octopus
 * rises and then either crushes and sinks it or lets it go, all driven by an encounter clock in
 * seconds. Evaluate takes an outside clock, admits the encounter once SeaPlacement finds a spot,
 * advances Clock by capped steps, and derives from Clock the Director's visibility flags, Grip,
 * the boat and creature poses, foam and a Phase label. LateUpdate then calls RenderPose, which
 * rebuilds the arm mesh and stores arm sample points that CreatureInFrame reads. ResetEncounter
 * clears per-run state; Preview and StopPreview drive a looping storm timeline while the session
 * is not running.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Unity.Mathematics;
using Random = UnityEngine.Random;
using System.Collections.Generic;

namespace LighthouseGame
{
/// <summary>
/// Order 180 makes Unity run this component's Update and LateUpdate after scripts with lower order
/// values.
/// </summary>
[DefaultExecutionOrder(180)]
public class KrakenEncounter : MonoBehaviour
{
    public BlockoutDirector Director;
    public Material Skin, Suckers;
    public WaterDecal Disturbance;
    public Transform Debris, OctopusBody, ColossalBody;
    public Material ColossalSkin, ColossalSuckers;
    public EncounterPresentation Presentation;
    /// <summary>
    /// Colossal chooses the kraken over the octopus and is rerolled by BeginNight; ManualTimeline
    /// makes Evaluate loop the clock instead of admitting and pacing a real encounter.
    /// </summary>
    public bool Colossal = true, ManualTimeline;
    /// <summary>
    /// _stormEncounter holds Session.Storm as it was at admission, so later weather changes do not
    /// switch a running storyline. _radioPhases is a bitmask of forecasts already sent (1 feast or
    /// escape, 2 wreck).
    /// </summary>
    bool _stormEncounter;
    int _radioPhases;

    /// <summary>
    /// Counts every successful admission and is never cleared here.
    /// </summary>
    public int AdmissionCount { get; private set; }
    public Bounds LastAdmissionBounds { get; private set; }
    public string CreatureName => Colossal ? "Кракен" : "Большой осьминог";
    public ShipDestruction Destruction { get; private set; }
    /// <summary>
    /// Encounter time in seconds: 6 on admission, 0 after a reset, and looped within 0 to 92 in
    /// manual mode.
    /// </summary>
    public float Clock { get; private set; }
    public float Grip { get; private set; }
    public string Phase { get; private set; }
    public bool WreckVisible { get; private set; }
    Mesh mesh;
    MeshRenderer arms;
    Vector3[] vertices, normals;
    Vector2[] uv;
    float ready;
    /// <summary>
    /// Encounter anchor; zero means unset, which makes the manual branch place a default and makes
    /// the sideways axis fall back to the anchor direction.
    /// </summary>
    Vector3 center;
    Quaternion heading;
    OceanBuoyancy buoyancy;
    bool admitted, creatureAdmitted;
    CoastalFleet fleet;
    /// <summary>
    /// TubeVerts is 10 arms × 65 rows × 13 ring vertices = 8450. CupCount is 10 arms × 18 rows × 2
    /// cups = 360, each cup a 9 × 5 grid = 45 vertices, stored after the tube vertices.
    /// </summary>
    const int Seg = 64, Rad = 12, TubeVerts = 8450, CupCount = 360, CupVerts = 45;
    /// <summary>
    /// Arm centreline points from the latest RenderPose, kept between frames so CreatureInFrame can
    /// test them.
    /// </summary>
    Vector3[] armSamples = new Vector3[10 * (Seg + 1)];
    public bool IsActive => admitted;
    /// <summary>
    /// Manual and preview modes read the live storm flag; a real encounter uses the value captured
    /// at admission.
    /// </summary>
    bool StormEncounter => ManualTimeline || previewPlaying ? Director.Session.Storm : _stormEncounter;

    /// <summary>
    /// True only in the escape storyline, during the ten seconds after the point where an eating
    /// encounter would start its feast.
    /// </summary>
    public bool Escaping => !Director.WillEat && Clock >= 36 && Clock < 46 && Director.KrakenVisible;
    /// <summary>
    /// Eased 0..1 ramp, for example Smooth(30, 36, 33) = 0.5, clamped outside the range.
    /// </summary>
    static float Smooth(float a, float b, float t) => Mathf.SmoothStep(0, 1, Mathf.InverseLerp(a, b, t));

    void Awake()
    {
        buoyancy = Director.Boat.GetComponent<OceanBuoyancy>();
        fleet = Director.Boat.GetComponent<CoastalFleet>();
        var armObject = new GameObject("Eight continuous arms · skin and suckers");
        // Layer 2 is Unity's built-in Ignore Raycast layer.
        armObject.layer = 2;
        armObject.transform.SetParent(Director.Kraken, false);
        mesh = new Mesh { name = "Kraken flexible arms", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        mesh.MarkDynamic();
        // One buffer holds all ten tubes followed by all cups; the triangle indices built below
        // depend on this fixed layout.
        vertices = new Vector3[10 * (Seg + 1) * (Rad + 1) + CupCount * CupVerts];
        normals = new Vector3[vertices.Length];
        uv = new Vector2[vertices.Length];
        var tris = new List<int>(); var suckerTris = new List<int>();
        // U runs around the ring, V along the arm, repeating the skin texture seven times per arm;
        // cup vertices keep zero UVs.
        for (int a = 0; a < 10; a++) for (int i = 0; i <= Seg; i++) for (int j = 0; j <= Rad; j++)
            uv[(a * (Seg + 1) + i) * (Rad + 1) + j] = new Vector2((float)j / Rad, (float)i / Seg * 7);
        // Each tube row joins the next row Rad + 1 vertices later; the extra ring vertex closes
        // the seam with its own UV.
        for (int a = 0; a < 10; a++) for (int i = 0; i < Seg; i++) for (int j = 0; j < Rad; j++)
            Quad(tris, (a * (Seg + 1) + i) * (Rad + 1) + j, Rad + 1);
        // Each cup is a 9 × 5 grid, so rows are five vertices apart.
        for (int c = 0; c < CupCount; c++) for (int i = 0; i < 8; i++) for (int j = 0; j < 4; j++)
            Quad(suckerTris, TubeVerts + c * CupVerts + i * 5 + j, 5);
        // Submesh 0 takes the skin material and submesh 1 the suckers; positions and normals are
        // filled by RenderPose.
        mesh.vertices = vertices; mesh.uv = uv; mesh.subMeshCount = 2;
        mesh.SetTriangles(tris, 0); mesh.SetTriangles(suckerTris, 1);
        armObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        arms = armObject.AddComponent<MeshRenderer>();
        arms.sharedMaterials = new[] { Skin, Suckers };
    }

    /// <summary>
    /// Adds two triangles covering the grid cell whose corner is a, with the next row stride
    /// vertices further on.
    /// </summary>
    static void Quad(List<int> v, int a, int stride)
    { v.Add(a); v.Add(a + 1); v.Add(a + stride); v.Add(a + 1); v.Add(a + stride + 1); v.Add(a + stride); }

    public void Evaluate(float clock, bool isReady)
    {
        // Branches on mode: manual and preview loop the given clock, otherwise the clock is turned
        // into capped deltas and the encounter must first be admitted; both paths then pose
        // everything from Clock.
        ready = isReady ? 1 : 0;
        var d = Director;
        // Horizontal unit vector from the world origin toward the sea anchor.
        var direction = new Vector3(d.SeaAnchor.position.x, 0, d.SeaAnchor.position.z).normalized;
        var side = Vector3.Cross(Vector3.up, direction);
        if (ManualTimeline || previewPlaying)
        {
            // With no admission check, the preview places the anchor 142 or 78 units out along the
            // anchor direction.
            Clock = Mathf.Repeat(clock, 92);
            if (center.sqrMagnitude < 1) center = direction * (Colossal ? 142 : 78);
            admitted = true; creatureAdmitted = true;
        }
        else
        {
            // A clock that goes backwards, or a not-ready call, ends the encounter.
            if (clock < lastInput || !isReady) { ResetEncounter(); lastInput = clock; }
            // The first call after a reset gets a delta of zero, and a hitch advances the
            // encounter by at most half a second.
            float delta = lastInput < 0 ? 0 : Mathf.Clamp(clock - lastInput, 0, .5f); lastInput = clock;
            // Admission starts Clock at 6, the moment the boat becomes visible, and announces the
            // storyline 11 seconds ahead.
            if (isReady && !admitted && !d.Session.Sleeping && d.Session.CanStartEvent
                && SeaPlacement.TryFindEncounter(d.Session.Player.View, direction, Colossal, out var found, out var foundBounds))
            { center = found; admitted = true; _stormEncounter = d.Session.Storm; Clock = 6; AdmissionCount++; LastAdmissionBounds = foundBounds; SelectCreature(Colossal);
              d.Session.Radio?.ConsiderForecast(_stormEncounter ? Colossal ? "kraken" : "octopus" : "ship", 11); }
            if (admitted)
            {
                float next = Clock + delta;
                // The encounter pauses just before the creature would appear at 17 until its spawn
                // point is outside the player's view sphere.
                if (StormEncounter && !creatureAdmitted && next >= 17)
                {
                    // Uses heading from the previous evaluation, because heading is recomputed
                    // further down.
                    var creaturePoint = d.WillEat ? d.Boat.position + heading * new Vector3(Colossal ? 17 : -7, Colossal ? 10 : 6, Colossal ? -27 : -4) : center + heading * new Vector3(Colossal ? 17 : -7, Colossal ? 10 : 6, -4);
                    // While seen, Clock is held at 16.95 and the anchor slides sideways around the
                    // origin at 2.5 units per second.
                    if (!d.Session.Sleeping && SeaPlacement.OutsideViewSphere(d.Session.Player.View, creaturePoint, Colossal ? 62 : 35))
                        creatureAdmitted = true;
                    else { next = 16.95f; if (!d.Session.Sleeping) center += Vector3.Cross(Vector3.up, center.normalized) * 2.5f * delta; }
                }
                Clock = next;
                // After 89 seconds the encounter resets only once its region, grown by 12, is out
                // of view.
                if (Clock > 89)
                {
                    var visibleWindow = StormEncounter && d.WillEat ? new Bounds(center, Vector3.one * 150) : new Bounds(d.Boat.position + Vector3.up * (Colossal ? 18 : 8), Vector3.one * (Colossal ? 90 : 42));
                    if (SeaPlacement.OutsideView(d.Session.Player.View, visibleWindow, 12)) ResetEncounter();
                }
            }
        }
        // From here on, ready also requires an admitted encounter, so every visibility flag below
        // turns false without one.
        isReady &= admitted;
        float t = Clock;

        // The boat travels along side, a tangent around the origin, and faces opposite to it.
        side = Vector3.Cross(Vector3.up, center.sqrMagnitude > 1 ? center.normalized : direction);
        heading = Quaternion.LookRotation(-side);
        if (isReady && StormEncounter && !ManualTimeline && !previewPlaying)
        {
            // Each forecast fires once per encounter, giving the seconds left until the feast or
            // escape at 36 and the wreck at 39.
            if (t >= 24 && t < 36 && (_radioPhases & 1) == 0)
            { _radioPhases |= 1; d.Session.Radio?.ConsiderForecast(d.WillEat ? "feast" : "escape", 36 - t); }
            if (d.WillEat && t >= 31 && t < 39 && (_radioPhases & 2) == 0)
            { _radioPhases |= 2; d.Session.Radio?.ConsiderForecast("wreck", 39 - t); }
        }
        // Timeline windows: boat from 6 (hidden at 89 after a sinking), creature 17 to 65, feast
        // 36 to 59, wreckage 39 to 89.
        d.BoatVisible = isReady && t >= 6 && (!StormEncounter || !d.WillEat || t < 89);
        d.KrakenVisible = isReady && StormEncounter && t >= 17 && t < 65;
        Grip = StormEncounter && d.WillEat ? Smooth(30, 36, t) : 0;
        d.Feast = d.BoatVisible && d.KrakenVisible && d.WillEat && t >= 36 && t < 59;
        WreckVisible = isReady && StormEncounter && d.WillEat && t >= 39 && t < 89;
        // When eating, the boat glides from -65 to 0 between t=6 and t=32 and stops over the
        // anchor; otherwise it keeps sailing, for example reaching 160 at t=88.
        float advance = StormEncounter && d.WillEat ? Mathf.Lerp(-65, 0, Mathf.Clamp01((t - 6) / 26)) : -65 + (t - 6) * 2.7439024f;
        float sink = StormEncounter && d.WillEat ? Smooth(43, 62, t) : 0;
        // Sinking lowers the boat by up to 36 (kraken) or 27 units and pitches and rolls it, while
        // Grip adds up to 8 degrees of roll.
        d.Boat.SetPositionAndRotation(center + side * advance + Vector3.up * (.15f - (Colossal ? 36 : 27) * sink),
            heading * Quaternion.Euler(8 * sink, 0, Grip * 8 + sink * 32));
        // Buoyancy fades out between 40 and 48 only in the sinking storyline, so scripted sinking
        // is not fought by floating.
        if (buoyancy) buoyancy.Influence = 1 - Smooth(40, 48, t) * (StormEncounter && d.WillEat ? 1 : 0);

        float rise = Smooth(17, 25, t);
        // Rise lifts the creature between 17 and 25; the later ramp sends it back down, at 51 to
        // 65 when eating and at 38 to 55 when not.
        float feast = d.WillEat ? Smooth(51, 65, t) : Smooth(38, 55, t);
        var target = d.Boat.position + heading * new Vector3(Colossal ? 17 : -7, -1, Colossal ? -27 : -4);
        // Without a meal the creature stays near the anchor and drifts up to 18 units outward
        // along the anchor direction.
        if (!d.WillEat) target = center + heading * new Vector3(Colossal ? 17 : -7, 0, -4) + direction * feast * 18;
        // Height example for the kraken: -30 before rising, 2 once risen, and -43 after it has
        // fully submerged.
        target.y = Colossal ? -30 + rise * 32 - feast * 45 : -8 + rise * 8 - feast * 16;
        d.Kraken.SetPositionAndRotation(target, heading * Quaternion.Euler(Colossal ? 32 : 0, Colossal ? 135 : -65, Colossal ? -8 : 0));
        d.Boat.gameObject.SetActive(d.BoatVisible); d.Kraken.gameObject.SetActive(d.KrakenVisible);
        if (Debris) Debris.gameObject.SetActive(WreckVisible && !Colossal);
        if (Disturbance)
        {
            Disturbance.gameObject.SetActive(isReady && StormEncounter && t >= 18 && t < 78);
            Disturbance.regionSize = Vector2.one * (Colossal ? 95 : 42);
            Disturbance.transform.position = center;
            // Foam rises with Grip, from 0.12 up to 0.77, and fades out between 65 and 78.
            Disturbance.surfaceFoamDimmer = (.12f + .65f * Grip) * (1 - Smooth(65, 78, t));
            Disturbance.deepFoamDimmer = .35f;
        }
        if (Presentation && isReady && StormEncounter)
            Presentation.Evaluate(t, center, heading, d.WillEat, Colossal);
        // Labels are tested in order: wreckage after 59, the feast stages split at 36.8, 42 and
        // 48, escape, creature rising before 30, then the passing boat.
        Phase = !isReady ? "Морские пути" : t >= 59 && WreckVisible ? "Плавающие мачты и обломки" : d.Feast ? t < 36.8f ? CreatureName + " обхватывает корабль" : t < 42
            ? "Ломаются мачты" : t < 48 ? "Разламывается корпус" : CreatureName + " утягивает корабль на дно" :
            Escaping ? "Корабль уходит от опасности" : d.KrakenVisible ? t < 30 ? CreatureName + " поднимается из воды" : "Щупальца тянутся к кораблю" :
            d.BoatVisible ? "Корабль проходит у маяка" : "Морские пути";
        // The octopus feast uses its own two labels, split at 43.
        if (!Colossal && d.Feast) Phase = t < 43 ? "Большой осьминог сжимает катер" : "Большой осьминог утягивает катер";
    }

    /// <summary>
    /// Swaps body, vessel and arm materials together, so it must run before the creature is posed.
    /// </summary>
    public void SelectCreature(bool colossal)
    {
        Colossal = colossal;
        if (OctopusBody) OctopusBody.gameObject.SetActive(!colossal);
        if (ColossalBody) ColossalBody.gameObject.SetActive(colossal);
        // The kraken takes a vessel from index 1 upward and the octopus always takes vessel 0; the
        // destruction handler is read from whichever vessel is then selected and rebuilt intact.
        if (fleet) { fleet.Select(colossal ? Mathf.Clamp(fleet.Selected, 1, fleet.Vessels.Length - 1) : 0);
            Destruction = fleet.Vessels[fleet.Selected].GetComponent<ShipDestruction>();
            if (Destruction) Destruction.Restore(); }
        // The kraken materials are used only when ColossalSkin is assigned.
        if (arms) arms.sharedMaterials = colossal && ColossalSkin ? new[] { ColossalSkin, ColossalSuckers } : new[] { Skin, Suckers };
    }

    /// <summary>
    /// Leaves lastInput, AdmissionCount and the chosen creature alone; callers that need a fresh
    /// clock set lastInput themselves.
    /// </summary>
    public void ResetEncounter()
    {
        _radioPhases = 0;
        admitted = creatureAdmitted = false; Clock = 0; center = Vector3.zero; Grip = 0;
        Director.BoatVisible = Director.KrakenVisible = Director.Feast = WreckVisible = false;
        Director.Boat.gameObject.SetActive(false); Director.Kraken.gameObject.SetActive(false);
        if (Debris) Debris.gameObject.SetActive(false);
        if (Disturbance) Disturbance.gameObject.SetActive(false);
        if (Destruction) Destruction.Restore();
        if (Presentation) Presentation.ResetTimeline(-100);
    }

    public void BeginNight()
    {
        StopPreview();
        // lastInput = -1 makes the first delta zero; the kraken is chosen with probability 0.75.
        ManualTimeline = false; lastInput = -1; ResetEncounter(); Colossal = Random.value > .25f;
    }

    /// <summary>
    /// Uniform Catmull-Rom spline through all points, with end points repeated. For seven points, u
    /// = 0.5 gives t = 3, i = 3, f = 0 and returns p[3]; u = 1 gives i = 5, f = 1 and returns p[6].
    /// </summary>
    static Vector3 Curve(Vector3[] p, float u)
    {
        float t = Mathf.Clamp01(u) * (p.Length - 1); int i = Mathf.Min((int)t, p.Length - 2); float f = t - i;
        var p0 = p[Mathf.Max(0, i - 1)]; var p1 = p[i]; var p2 = p[i + 1]; var p3 = p[Mathf.Min(p.Length - 1, i + 2)];
        return .5f * (2 * p1 + (-p0 + p2) * f + (2 * p0 - 5 * p1 + 4 * p2 - p3) * f * f + (-p0 + 3 * p1 - 3 * p2 + p3) * f * f * f);
    }
    /// <summary>
    /// Reused control points for one arm's grip curve.
    /// </summary>
    readonly Vector3[] path = new Vector3[7];
    /// <summary>
    /// Preview time, starting one second after the creature appears.
    /// </summary>
    float previewClock = 18f;
    /// <summary>
    /// Previous outside clock; -1 means none yet.
    /// </summary>
    float lastInput = -1;
    bool previewPlaying;
    public bool FrozenPreview;
    /// <summary>
    /// Advances the preview on its own clock while the session is stopped; FrozenPreview halts both
    /// this and pose rendering.
    /// </summary>
    void Update()
    {
        if (FrozenPreview) return;
        if (!Director.Session.Running && previewPlaying)
        {
            previewClock += Time.deltaTime;
            Evaluate(previewClock, true);
        }
    }

    void LateUpdate() { if (!FrozenPreview) RenderPose(); }
    /// <summary>
    /// Poses wreckage and debris, then rebuilds the arm mesh in the creature's local space from
    /// Clock, Grip and the boat pose.
    /// </summary>
    public void RenderPose()
    {
        float t = Clock;
        // Only the kraken breaks the ship through ShipDestruction; the octopus uses the Debris
        // children instead.
        if (Destruction && Colossal) Destruction.Evaluate(t, center + Vector3.up * .15f, heading,
            StormEncounter && Director.WillEat);
        if (Debris && WreckVisible && !Colossal)
        {
            Debris.position = center + Vector3.Cross(Vector3.up, center.normalized) * 4;
            for (int i = 0; i < Debris.childCount; i++)
            {
                // Each part turns 2.399 radians further round and sits 0.65 units further out,
                // spreading the parts without stacking.
                var part = Debris.GetChild(i); float a = i * 2.399f;
                part.localPosition = new Vector3(Mathf.Cos(a) * (2 + i * .65f), .45f, Mathf.Sin(a) * (2 + i * .65f));
                var search = new WaterSearchParameters { targetPositionWS = part.position, startPositionWS = part.position,
                    error = .06f, maxIterations = 8, includeDeformation = true };
                // Parts float 0.35 above the projected water height; if the projection fails they
                // keep a local height of 0.45.
                if (CinematicEnvironment.Active.Ocean.ProjectPointOnWaterSurface(search, out var water))
                    part.position = new Vector3(part.position.x, water.projectedPositionWS.y + .35f, part.position.z);
                // Offsets are computed from t on freshly reset local positions, so they do not
                // build up across frames: a drift starting at 51 and a 12-unit sink between 78 and
                // 88.
                part.position += new Vector3(Mathf.Sin(i) * .15f, 0, Mathf.Cos(i) * .15f) * Mathf.Max(0, t - 51);
                part.position -= Vector3.up * Smooth(78, 88, t) * 12;
                part.localRotation = Quaternion.Euler(Mathf.Sin(t + i) * 8, i * 57 + Mathf.Sin(t * .4f + i) * 7, Mathf.Cos(t + i) * 6);
                part.localScale = Vector3.one;
            }
        }
        // Arms are hidden, not rebuilt, whenever the creature is not visible.
        if (!mesh || !Director.KrakenVisible) { if (arms) arms.enabled = false; return; }
        arms.enabled = true;
        // Half-width used for the wrap points around the boat.
        float scale = Colossal ? 6.3f : 2.4f;
        var worldToLocal = Director.Kraken.worldToLocalMatrix;
        int cup = 0;
        for (int a = 0; a < 10; a++)
        {
            var extraArm = a >= 8;
            float local = Colossal ? 2.4f : 1;
            float side = a % 2 == 0 ? -1 : 1;
            // Arms 0 to 7 pair up by a / 2 into four rows along the hull, e.g. kraken arcs -13.5,
            // -4.5, 4.5, 13.5; arms 8 and 9 are the extra pair.
            float arc = (a / 2 - 1.5f) * (Colossal ? 9 : 4.2f);
            if (extraArm) arc = side * 9;
            float edgeLift = a == 2 || a == 5 ? 2.5f : 0;
            float lift = edgeLift * local;
            // Roots alternate sides of the body and step along heading with the same row index.
            Vector3 root = Director.Kraken.position + heading * new Vector3(side * (Colossal ? 4 : 2), 0, (a / 2 - 1.5f) * (Colossal ? 2.3f : 1.1f));
            var boat = Director.Boat;
            // The grip path runs from the root, up one side of the boat, across the deck and down
            // the other side, all in boat space.
            path[0] = root;
            path[1] = boat.TransformPoint(new Vector3(side * (scale + 3), -1, arc - 1));
            path[2] = boat.TransformPoint(new Vector3(side * (scale + 1.1f), 1.3f * local, arc));
            path[3] = boat.TransformPoint(new Vector3(side * scale * .7f, 3.9f * local + lift, arc + .15f));
            path[4] = boat.TransformPoint(new Vector3(side * .15f, 4.1f * local + lift, arc + .3f));
            path[5] = boat.TransformPoint(new Vector3(-side * scale * .75f, 2.9f * local + lift * .6f, arc + .35f));
            path[6] = boat.TransformPoint(new Vector3(-side * scale * .7f, 1.9f * local, arc + .75f));
            // Octopus arms 2 and 6 instead loop over the boat's negative-x side at fixed offsets,
            // arm 6 flatter and wider.
            if ((a == 2 || a == 6) && !Colossal)
            {
                float wave = a == 2 ? -3.5f : 4.5f;
                path[2] = boat.TransformPoint(new Vector3(-scale - 1, 2.2f, wave - 2));
                path[3] = boat.TransformPoint(new Vector3(-scale - .8f, 6.3f, wave - 2.1f));
                path[4] = boat.TransformPoint(new Vector3(-scale + .3f, 7.2f, wave + .2f));
                path[5] = boat.TransformPoint(new Vector3(-scale + 1.2f, 5.7f, wave + 2));
                path[6] = boat.TransformPoint(new Vector3(-scale + 1.4f, 3.1f, wave + 1));
                if (a == 6)
                {
                    path[3] = boat.TransformPoint(new Vector3(-scale - .6f, 4.8f, wave - 3));
                    path[4] = boat.TransformPoint(new Vector3(-scale + .4f, 5.1f, wave));
                    path[5] = boat.TransformPoint(new Vector3(-scale + 1.2f, 3.3f, wave + 3));
                    path[6] = boat.TransformPoint(new Vector3(-scale + 1.4f, 2.1f, wave + 4));
                }
            }
            if (Colossal && (a == 2 || a == 6 || extraArm))
            {
                // The kraken's extra arms drop their tips from 29 to 9 while the ship breaks,
                // between 36.8 and 44.
                float tipHeight = extraArm ? Mathf.Lerp(29, 9, Smooth(36.8f, 44, t)) : 13.5f;
                path[2] = boat.TransformPoint(new Vector3(-scale - 3, 4, arc - 5));
                path[3] = boat.TransformPoint(new Vector3(-scale - 2, tipHeight * .8f, arc - 4));
                path[4] = boat.TransformPoint(new Vector3(extraArm ? 1 : -scale + 1, tipHeight, arc));
                path[5] = boat.TransformPoint(new Vector3(extraArm ? 2 : -scale + 3, tipHeight * .8f, arc + 5));
                path[6] = boat.TransformPoint(new Vector3(extraArm ? -1 : -scale + 2, extraArm ? tipHeight * .68f : 6, arc + 3));
            }
            for (int i = 0; i <= Seg; i++)
            {
                float u = i / (float)Seg;
                // 0.6283 × 10 covers a full turn, so the resting pose fans the arms around the
                // body with slow sway from t.
                float angle = a * .6283f;
                Vector3 radial = new Vector3(Mathf.Cos(angle) * (u * 9) +
                    Mathf.Sin(u * 5 + t * .36f + a) * u * 2, Mathf.Sin(u * Mathf.PI) * 8 +
                    (Mathf.Sin(t * .55f + a) * .7f - 2) * u, Mathf.Sin(angle) * (u * 9) +
                    Mathf.Cos(u * 4 + t * .42f + a) * u * 2) * local * (extraArm ? 1.45f : 1);
                // Each arm blends from the resting pose onto the grip curve, arm a starting 0.16 ×
                // a seconds later; Grip stays 0 in the escape storyline, so arms never wrap there.
                Vector3 sample = Vector3.Lerp(root + heading * radial, Curve(path, u), Smooth(29 + a * .16f, 35 + a * .16f, t) * Grip);
                // The octopus has no extra arms: they collapse to the root with a tiny radius but
                // keep their vertices so the layout stays fixed.
                if (!Colossal && extraArm) sample = root;
                armSamples[a * (Seg + 1) + i] = sample;
            }
            for (int i = 0; i <= Seg; i++)
            {
                float u = i / (float)Seg;
                var p = armSamples[a * (Seg + 1) + i];
                // The tangent comes from neighbouring samples, clamped at the ends; the frame is
                // built against the heading forward axis, with a fallback when the tangent is
                // parallel to it.
                var ahead = (armSamples[a * (Seg + 1) + Mathf.Min(Seg, i + 1)] - armSamples[a * (Seg + 1) + Mathf.Max(0, i - 1)]).normalized;
                var nx = Vector3.Cross(ahead, heading * Vector3.forward).normalized;
                if (nx.sqrMagnitude < .1f) nx = Vector3.right;
                var nz = Vector3.Cross(ahead, nx).normalized;
                // The radius tapers from base to tip; the kraken's extra arms add a bump peaking
                // at 0.8 at 87% of their length.
                float radius = Mathf.Lerp(Colossal ? extraArm ? 1.65f : 2.1f : .9f, Colossal ? .18f : .11f, Mathf.Pow(u, .8f));
                if (Colossal && extraArm) radius += Mathf.Exp(-Mathf.Pow((u - .87f) / .08f, 2)) * .8f;
                if (!Colossal && extraArm) radius = .0001f;
                for (int j = 0; j <= Rad; j++)
                {
                    float ring = j * Mathf.PI * 2 / Rad;
                    var normal = nx * Mathf.Cos(ring) + nz * Mathf.Sin(ring);
                    // Ring vertex j = Rad repeats j = 0 in position, for the UV seam.
                    int v = (a * (Seg + 1) + i) * (Rad + 1) + j;
                    vertices[v] = worldToLocal.MultiplyPoint3x4(p + normal * radius);
                    normals[v] = worldToLocal.MultiplyVector(normal).normalized;
                }
                // Cups sit on rows 6, 9, … 57, which gives 18 rows per arm and two cups per row,
                // offset 0.22 either way.
                if (i < 6 || i > 57 || (i - 6) % 3 != 0) continue;
                for (int cupSide = 0; cupSide < 2; cupSide++)
                {
                    float offset = cupSide == 0 ? .22f : -.22f;
                    var outward = (nx + offset * nz).normalized;
                    var cupCenter = p + outward * radius;
                    float cupSize = radius * .29f;
                    // Each cup is a small torus: ring angle around the cup centre, wall angle
                    // around a cross-section of radius 0.33 × cupSize.
                    for (int ring = 0; ring <= 8; ring++)
                    for (int wall = 0; wall <= 4; wall++)
                    {
                        float ringAngle = ring * Mathf.PI * 2 / 8;
                        float wallAngle = wall * Mathf.PI * 2 / 4;
                        var ringNormal = ahead * Mathf.Cos(ringAngle) + nz * Mathf.Sin(ringAngle);
                        var normal = ringNormal * Mathf.Cos(wallAngle) + outward * Mathf.Sin(wallAngle);
                        int v = TubeVerts + cup * CupVerts + ring * 5 + wall;
                        vertices[v] = worldToLocal.MultiplyPoint3x4(cupCenter + ringNormal * cupSize * (1 + .33f * Mathf.Cos(wallAngle)) + outward * (cupSize * .33f * Mathf.Sin(wallAngle)));
                        normals[v] = worldToLocal.MultiplyVector(normal).normalized;
                    }
                    // cup runs across all arms, ending at 10 × 36 = 360, which matches CupCount.
                    cup++;
                }
            }
        }
        mesh.vertices = vertices; mesh.normals = normals;
        // Bounds must follow the moved vertices, or Unity culls the arms using stale bounds.
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Needs five accepted points whose viewport box exceeds 0.02 × 0.02, counting arm samples and
    /// body mesh vertices together.
    /// </summary>
    public bool CreatureInFrame(Camera camera)
    {
        if (!Director.KrakenVisible || !camera) return false;
        int hits = 0; var min = Vector2.one; var max = Vector2.zero;
        var last = Vector3.positiveInfinity;
        // Every seventh arm sample is tested; the octopus skips the two collapsed extra arms.
        for (int i = 0; i < (Colossal ? 10 : 8) * (Seg + 1); i += 7)
        {
            // Points within 0.4 units of the last accepted one are skipped as near duplicates.
            var point = armSamples[i]; if ((point - last).sqrMagnitude < 4f * 4f * 0.01f) continue;
            if (!PhotoEvidence.Point(camera, point)) continue;
            last = point; var p = camera.WorldToViewportPoint(point);
            min = Vector2.Min(min, p); max = Vector2.Max(max, p);
            if (++hits >= 5 && (max.x - min.x) * (max.y - min.y) > .02f * .02f) return true;
        }
        foreach (var renderer in Director.Kraken.GetComponentsInChildren<MeshRenderer>())
        {
            // Skips the arm object created in Awake, whose name starts with this prefix, since its
            // points were already tested.
            if (renderer.name.StartsWith("Eight")) continue;
            if (renderer.bounds.size.sqrMagnitude < .1f) continue;
            var filter = renderer.GetComponent<MeshFilter>();
            if (!filter || !filter.sharedMesh.isReadable) continue;
            var vertices = filter.sharedMesh.vertices;
            // Tests about 28 evenly spaced vertices per readable mesh.
            for (int i = 0; i < vertices.Length; i += Mathf.Max(1, vertices.Length / 28))
            {
                var world = renderer.transform.TransformPoint(vertices[i]);
                if (!PhotoEvidence.Point(camera, world)) continue;
                var p = camera.WorldToViewportPoint(world);
                min = Vector2.Min(min, p); max = Vector2.Max(max, p);
                if (++hits >= 5 && (max.x - min.x) * (max.y - min.y) > .02f * .02f) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Once the kraken has broken the ship, only the hull piece is tested.
    /// </summary>
    public bool ShipInFrame(Camera camera)
    {
        if (!Director.BoatVisible) return false;
        return Colossal && Destruction && Destruction.Broken
            ? Destruction.HullInFrame(camera) : PhotoEvidence.Vessel(camera, Director.Boat);
    }

    public bool WreckInFrame(Camera camera)
    {
        if (!WreckVisible) return false;
        if (Colossal) return Destruction && Destruction.VisibleFragments(camera);
        if (!Debris) return false;
        int visible = 0;
        // The octopus wreck needs at least two visible parts with scale above 0.25.
        foreach (Transform part in Debris) if (part.localScale.x > .25f && PhotoEvidence.Point(camera, part.position)) visible++;
        return visible >= 2;
    }

    /// <summary>
    /// Ignored while a session runs; forces a storm evening and a looping timeline that starts at
    /// 18 with the chosen outcome.
    /// </summary>
    public void Preview(bool eat, bool colossal = true)
    {
        if (Director.Session.Running) return;
        ResetEncounter(); SelectCreature(colossal);
        ManualTimeline = true;
        Director.Session.Observations.Clear(); Director.Session.Observations.Automatic = false;
        Director.WillEat = eat; Director.Session.Storm = true;
        // Freezes the director and hands timing to this component's Update through previewPlaying.
        Director.FreezePreview = true; FrozenPreview = false; previewPlaying = true; previewClock = 18;
        var environment = CinematicEnvironment.Active;
        environment.SetWeather(CoastalWeather.Storm, true); environment.SetHour(18.4f);
        environment.AdvanceTime = false;
        if (Presentation) Presentation.ResetTimeline(18);
        // Evaluating once places the anchor so the player can be teleported relative to it.
        Evaluate(18, true);
        Director.Session.Player.Teleport(Director.Session.Observation.position, center + Vector3.up * (Colossal ? 9 : 4));
        Director.Session.Notify(CreatureName + " · просмотр события · F9 атака · F10 уход · F11 осьминог");
    }
    public void StopPreview()
    {
        previewPlaying = FrozenPreview = false;
        ManualTimeline = false;
        ResetEncounter();
    }
    /// <summary>
    /// The arm mesh was created at runtime, so it is destroyed with this component.
    /// </summary>
    void OnDestroy() { if (mesh) Destroy(mesh); }
}
}
