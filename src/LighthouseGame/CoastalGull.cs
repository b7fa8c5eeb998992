/*
 * Drives one gull through a four-state loop. It rests on its perch with a slight sway, takes off
 * along a cubic Bézier curve into a circular orbit around the world origin, and circles until its
 * return time has passed and it crosses its perch's bearing; then it flies a second curve back and
 * settles. If the player comes close with line of sight, a resting or landing gull takes off at
 * once, and an obstacle on any curve makes it climb back to the orbit. Each frame also sets the
 * wing blend shapes from the state and the voice and wing audio from the shared ambience. Counters
 * record startles, landings and obstacle climbs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// One of the authored coastal gulls. It endures indefinitely: taking off does
    /// not delete it and landing returns it to its own perch.
    /// </summary>
    public sealed class CoastalGull : MonoBehaviour
    {
        public enum Activity { Resting, TakingOff, Circling, Landing }

        [SerializeField] BlockoutPlayer _player;
        [SerializeField] CinematicEnvironment _environment;
        [SerializeField] Transform _perch;
        [SerializeField] SkinnedMeshRenderer _body;
        [SerializeField] AudioSource _voice;
        [SerializeField] AudioSource _wings;
        [SerializeField] AudioClip[] _calls;
        /// <summary>
        /// Radius and height of the orbit are measured from the world origin, not from the perch.
        /// </summary>
        [SerializeField] float _orbitRadius = 26, _orbitHeight = 18;
        [SerializeField] bool _startAirborne;
        /// <summary>
        /// _phase offsets this gull's animation, its first call, its orbit bob and, when it starts
        /// airborne, its orbit angle, so that several gulls don't move in step.
        /// </summary>
        [SerializeField] float _phase;

        /// <summary>
        /// FleeDistance is a horizontal radius, with a separate 3 m vertical limit in ShouldFlee;
        /// ReturnDistance is a full 3D distance from player to perch.
        /// </summary>
        const float FleeDistance = 4.5f, ReturnDistance = 7;
        /// <summary>
        /// Every physics layer except layer 2, Unity's built-in Ignore Raycast layer.
        /// </summary>
        const int ObstacleMask = ~(1 << 2);

        Activity _activity;
        float _stateTime, _restUntil, _returnAfter;
        float _angle, _nextCall, _fold, _animationTime;
        float _pathDuration, _nextVisibilityCheck;
        float _wingPhase, _flapStrength = 1;
        /// <summary>
        /// Control points of the current cubic Bézier path, shared by take-off, landing and the
        /// obstacle climb; FollowApproach reads them together with _stateTime and _pathDuration.
        /// </summary>
        Vector3 _pathStart, _pathControlA, _pathControlB, _pathEnd;
        Quaternion _restRotation;
        AudioLowPassFilter _voiceFilter, _wingFilter;
        int _upShape, _downShape, _foldShape;
        /// <summary>
        /// Starts at -1 so the first call may use any clip.
        /// </summary>
        int _lastCall = -1;
        bool _playerVisible;
        readonly List<Vector3> _photoVertices = new List<Vector3>();
        /// <summary>
        /// -1 never equals a frame count, so no frame is held until HoldForPhoto is called.
        /// </summary>
        int _photoFrame = -1;

        public Activity CurrentActivity => _activity;
        public Transform Perch => _perch;
        public int StartleCount { get; private set; }
        public int LandingCount { get; private set; }
        public int ObstacleAvoidanceCount { get; private set; }

        Mesh _photoPose;
        public const int PhotoPoints = 20;
        /// <summary>
        /// Passes this gull's body renderer to PhotoEvidence.Skinned and reuses _photoPose and
        /// _photoVertices between calls.
        /// </summary>
        public bool VisibleIn(Camera camera)
            => PhotoEvidence.Skinned(camera, _body, ref _photoPose, _photoVertices);

        /// <summary>Freeze this behaviour for the current frame only.</summary>
        public void HoldForPhoto() => _photoFrame = Time.frameCount;

        void Start()
        {
            // If any required reference is missing, the component disables itself, so Update,
            // which uses them all, never runs.
            if (!_player || !_perch || !_body || !_voice || !_wings)
            {
                Debug.LogError("Coastal gull needs a player, perch, mesh and two audio sources.", this);
                enabled = false;
                return;
            }
            // A missing blend shape gives index -1; AnimateWings checks for that before each
            // weight write.
            _upShape = _body.sharedMesh.GetBlendShapeIndex("Up");
            _downShape = _body.sharedMesh.GetBlendShapeIndex("Down");
            _foldShape = _body.sharedMesh.GetBlendShapeIndex("Fold");
            _voiceFilter = _voice.GetComponent<AudioLowPassFilter>();
            _wingFilter = _wings.GetComponent<AudioLowPassFilter>();
            // The orbit angle starts at the perch's bearing from the world origin, the same
            // bearing Circle compares against when deciding to land.
            _angle = Mathf.Atan2(_perch.position.z, _perch.position.x);
            _animationTime = _phase;
            // A _phase of 0.25 starts the wing stroke a quarter cycle in and delays the first call
            // to 2.5 s.
            _wingPhase = _phase * Mathf.PI * 2;
            _nextCall = Time.time + 2 + _phase * 2;
            _restRotation = _perch.rotation;
            _fold = _startAirborne ? 0 : 1;
            if (_startAirborne)
            {
                // _phase is added in radians here, so a phase of 1 places the gull about 57°
                // further round the orbit.
                _angle += _phase;
                _activity = Activity.Circling;
                transform.position = OrbitPosition(_angle);
                // Faces along the tangent (-sin, 0, cos), the direction Circle moves as _angle
                // increases.
                transform.rotation = Quaternion.LookRotation(
                    new Vector3(-Mathf.Sin(_angle), 0, Mathf.Cos(_angle)));
                _returnAfter = Time.time + 14 + _phase * 3;
            }
            else Settle();
            // Applies the fold and stroke shapes once before the first frame; with dt 0, nothing
            // advances.
            AnimateWings(0);
        }

        void Update()
        {
            // HoldForPhoto freezes the gull only if it is called before this Update runs in the
            // same frame.
            if (_photoFrame == Time.frameCount) return;
            // Capping dt at 0.1 s keeps a frame hitch from jumping paths, sway or wing strokes;
            // timers compared against Time.time are not capped.
            float dt = Mathf.Min(Time.deltaTime, 0.1f);
            _stateTime += dt;
            _animationTime += dt;
            // Check every frame while seated or landing, not only on a state change.
            if ((_activity == Activity.Resting || _activity == Activity.Landing) && ShouldFlee())
                TakeOff(true);

            // After a flee, TakeOff has already switched to TakingOff, so this switch starts
            // following the new path in the same frame.
            switch (_activity)
            {
                case Activity.Resting:
                    // Sways around the perch rotation by ±1.5° of pitch and ±8° of yaw on two
                    // slow, unrelated sine periods.
                    transform.rotation = _restRotation * Quaternion.Euler(
                        Mathf.Sin(_animationTime * 1.2f) * 1.5f,
                        Mathf.Sin(_animationTime * 0.45f) * 8, 0);
                    // Leaves unstartled once the 26–48 s rest chosen in Settle runs out.
                    if (Time.time > _restUntil) TakeOff(false);
                    break;
                case Activity.TakingOff:
                case Activity.Landing:
                    FollowApproach(dt); break;
                case Activity.Circling:
                    Circle(dt); break;
            }
            AnimateWings(dt);
            UpdateAudio(dt);
        }

        /// <summary>
        /// Distances are tested first so the linecast runs only when the player is near. Its result
        /// is cached for 0.12 s, so the gull can react up to that late when cover appears or
        /// disappears.
        /// </summary>
        bool ShouldFlee()
        {
            Vector3 delta = _player.transform.position - transform.position;
            if (Mathf.Abs(delta.y) > 3 ||
                new Vector2(delta.x, delta.z).sqrMagnitude > FleeDistance * FleeDistance)
                return false;
            if (Time.time >= _nextVisibilityCheck)
            {
                _nextVisibilityCheck = Time.time + 0.12f;
                Vector3 bird = transform.position + Vector3.up * 0.35f;
                Vector3 eye = _player.transform.position + Vector3.up;
                // Sight runs from 0.35 m above the bird to 1 m above the player's origin; a hit on
                // any part of the player's own hierarchy still counts as visible.
                _playerVisible = !Physics.Linecast(
                    bird, eye, out RaycastHit hit, ObstacleMask,
                    QueryTriggerInteraction.Ignore)
                    || hit.transform.IsChildOf(_player.transform);
            }
            return _playerVisible;
        }

        /// <summary>
        /// Landing is refused while the player is within 7 m of the perch; the ray below reaches
        /// from 0.2 m above the perch to 0.2 m under it.
        /// </summary>
        bool CanReturn()
        {
            Vector3 delta = _player.transform.position - _perch.position;
            if (delta.sqrMagnitude < ReturnDistance * ReturnDistance) return false;
            // Only land while there is still a surface under the perch.
            return Physics.Raycast(_perch.position + Vector3.up * 0.2f,
                Vector3.down, out _, 0.4f, ObstacleMask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Height bobs by ±0.85 m twice per lap, offset by _phase; with radius 26, height 18 and
        /// phase 0, angle 0 gives (26, 18, 0).
        /// </summary>
        Vector3 OrbitPosition(float angle)
            => new Vector3(Mathf.Cos(angle) * _orbitRadius,
                _orbitHeight + Mathf.Sin(angle * 2 + _phase) * 0.85f,
                Mathf.Sin(angle) * _orbitRadius);

        /// <summary>
        /// Called on a startle, at the end of a rest, and when a landing is abandoned; only the
        /// startled case counts and calls.
        /// </summary>
        void TakeOff(bool startled)
        {
            if (startled) StartleCount++;
            Vector3 outward = new Vector3(transform.position.x, 0,
                transform.position.z).normalized;
            // If the horizontal offset from the origin is too small to normalize, the result is
            // zero, so +Z is used instead.
            if (outward.sqrMagnitude < 0.1f) outward = Vector3.forward;
            // Continue away from the rail and lift into the orbit.
            _angle = Mathf.Atan2(outward.z, outward.x);
            Vector3 orbitEntry = OrbitPosition(_angle);
            _pathStart = transform.position;
            // The first control point lifts 4 m with a 0.65 m outward nudge for a climbing start;
            // the second sits 5 m on the origin side of the entry point, so the gull arrives
            // heading outward.
            _pathControlA = _pathStart + Vector3.up * 4 + outward * 0.65f;
            _pathControlB = orbitEntry - outward * 5;
            _pathEnd = orbitEntry;
            // About 5.5 m/s with a 3.5 s minimum: from a perch 10 m out at height 5 to an entry
            // near radius 26 and height 18, about 20.6 m, the flight takes about 3.75 s.
            _pathDuration = Mathf.Max(3.5f, Vector3.Distance(_pathStart, orbitEntry) / 5.5f);
            _stateTime = 0;
            _activity = Activity.TakingOff;
            // Earliest time Circle may start a landing.
            _returnAfter = Time.time + Random.Range(19f, 32f);
            _wings.pitch = Random.Range(0.93f, 1.07f);
            _wings.Play();
            if (startled) Call();
        }

        /// <summary>
        /// Angular speed is linear speed over radius: 6.4 m/s in calm air up to 7.4 m/s at full
        /// wind. With radius 26 and no wind, one lap takes about 25.5 s.
        /// </summary>
        void Circle(float dt)
        {
            float wind = _environment ? Mathf.InverseLerp(10, 65, _environment.Wind) : 0;
            _angle += (6.4f + wind) / _orbitRadius * dt;
            // A constant 9° roll is applied while circling.
            MoveBird(OrbitPosition(_angle), dt, -9);
            float returnAngle = Mathf.Atan2(_perch.position.z, _perch.position.x);
            // DeltaAngle wraps the ever-growing _angle, so the 5° window around the perch bearing
            // comes round once per lap; all three conditions must hold in the same frame.
            if (Time.time > _returnAfter &&
                Mathf.Abs(Mathf.DeltaAngle(_angle * Mathf.Rad2Deg, returnAngle * Mathf.Rad2Deg)) < 5 &&
                CanReturn())
            {
                Vector3 outward = new Vector3(_perch.position.x, 0, _perch.position.z).normalized;
                _pathStart = transform.position;
                _pathEnd = _perch.position;
                // The path leaves along the orbit tangent and comes onto the perch from a point 4
                // m out and 4 m up, so the last stretch descends inward.
                _pathControlA = _pathStart + new Vector3(-Mathf.Sin(_angle), 0, Mathf.Cos(_angle)) * 3;
                _pathControlB = _pathEnd + outward * 4 + Vector3.up * 4;
                // About 4 m/s with a 5 s minimum.
                _pathDuration = Mathf.Max(5, Vector3.Distance(_pathStart, _pathEnd) / 4);
                _stateTime = 0;
                _activity = Activity.Landing;
            }
        }

        void FollowApproach(float dt)
        {
            // A landing turns into an unstartled take-off if the player comes within 7 m of the
            // perch or the perch surface is gone.
            if (_activity == Activity.Landing && !CanReturn()) { TakeOff(false); return; }
            // Evaluates the cubic Bézier in Bernstein form at elapsed time over duration, clamped
            // so that running over holds the end point.
            float t = Mathf.Clamp01(_stateTime / _pathDuration);
            float u = 1 - t;
            Vector3 next =
                u * u * u * _pathStart +
                3 * u * u * t * _pathControlA +
                3 * u * t * t * _pathControlB +
                t * t * t * _pathEnd;

            // The sphere cast covers only this frame's step, from 0.32 m above the bird with
            // radius 0.18, so only colliders on that step trigger a climb.
            Vector3 motion = next - transform.position;
            // If the next step would hit a collider, climb back to the orbit instead.
            if (motion.sqrMagnitude > 1e-6f && Physics.SphereCast(
                    transform.position + Vector3.up * 0.32f, 0.18f, motion.normalized,
                    out _, motion.magnitude, ObstacleMask, QueryTriggerInteraction.Ignore))
            {
                ObstacleAvoidanceCount++;
                _pathStart = transform.position;
                // The climb replaces the whole path: straight up 6 m, then into the orbit at the
                // current angle from 3 m above, over a fixed 5 s. A landing that hits something
                // becomes a take-off with a 20 s wait before the next landing.
                _pathControlA = _pathStart + Vector3.up * 6;
                _pathEnd = OrbitPosition(_angle);
                _pathControlB = _pathEnd + Vector3.up * 3;
                _pathDuration = 5;
                _stateTime = 0;
                _activity = Activity.TakingOff;
                _returnAfter = Time.time + 20;
                return;
            }

            MoveBird(next, dt, 0);
            // At t = 1 the bird is on _pathEnd: a landing snaps to the perch and rest rotation,
            // while a take-off hands over to Circle.
            if (t >= 1)
            {
                if (_activity == Activity.Landing)
                {
                    LandingCount++;
                    Settle();
                }
                else
                {
                    _activity = Activity.Circling;
                    _stateTime = 0;
                }
            }
        }

        /// <summary>
        /// Turns toward the step with a frame-rate-independent slerp, about 8% per frame at 60 fps,
        /// then places the bird exactly on next. Tiny steps skip the turn because LookRotation
        /// needs a non-zero direction.
        /// </summary>
        void MoveBird(Vector3 next, float dt, float bank)
        {
            Vector3 velocity = next - transform.position;
            if (velocity.sqrMagnitude > 1e-5f)
            {
                Quaternion rotation = Quaternion.LookRotation(velocity) * Quaternion.Euler(0, 0, bank);
                transform.rotation = Quaternion.Slerp(
                    transform.rotation, rotation, 1 - Mathf.Exp(-dt * 5));
            }
            transform.position = next;
        }

        void Settle()
        {
            _activity = Activity.Resting;
            _stateTime = 0;
            // Snaps instead of easing, since the landing curve already ends at the perch.
            transform.SetPositionAndRotation(_perch.position, _restRotation);
            _restUntil = Time.time + Random.Range(26f, 48f);
        }

        void AnimateWings(float dt)
        {
            // Fold is 1 only at rest; during a landing it ramps from 0 at 83% of the path to 1 at
            // the end, for example 0.5 at 91.5%.
            float targetFold = _activity == Activity.Resting ? 1f : 0f;
            if (_activity == Activity.Landing)
                targetFold = Mathf.InverseLerp(0.83f, 1, _stateTime / _pathDuration);
            // At 2.8 per second, a full fold or unfold takes about 0.36 s.
            _fold = Mathf.MoveTowards(_fold, targetFold, dt * 2.8f);
            // While circling, sin(0.65·time) > -0.3 holds for about 60% of each 9.7 s cycle, so
            // the gull glides for stretches and flaps in between.
            bool glide = _activity == Activity.Circling &&
                         Mathf.Sin(_animationTime * 0.65f) > -0.3f;
            float cadence = _activity == Activity.TakingOff ? 4.2f :
                _activity == Activity.Landing ? 3.2f : 2.6f;
            // Cadence is in wingbeats per second; the phase wraps to stay within one cycle.
            _wingPhase = Mathf.Repeat(_wingPhase + dt * cadence * Mathf.PI * 2, Mathf.PI * 2);
            _flapStrength = Mathf.MoveTowards(_flapStrength, glide ? 0.1f : 1f, dt * 3);
            // Folding scales the stroke down, so a resting gull doesn't flap; positive strokes
            // drive Up and negative ones Down, each weighted 0–100.
            float strokes = Mathf.Sin(_wingPhase) * _flapStrength * (1 - _fold);
            if (_upShape >= 0) _body.SetBlendShapeWeight(_upShape, Mathf.Max(0, strokes) * 100);
            if (_downShape >= 0) _body.SetBlendShapeWeight(_downShape, Mathf.Max(0, -strokes) * 100);
            if (_foldShape >= 0) _body.SetBlendShapeWeight(_foldShape, _fold * 100);
        }

        void UpdateAudio(float dt)
        {
            // Without an environment or ambience, the gull uses the outdoor mix at gain 0.75.
            bool indoors = _environment && _environment.Ambience && _environment.Ambience.Indoors;
            float ambient = _environment && _environment.Ambience ? _environment.Ambience.AmbientGain : 0.75f;
            _voice.volume = ambient * (indoors ? 0.2f : 0.42f);
            _wings.volume = ambient * (indoors ? 0.16f : 0.38f);
            // The cutoff slides to 2400 Hz indoors or 17000 Hz outdoors at a
            // frame-rate-independent rate.
            float target = indoors ? 2400 : 17000;
            float blend = 1 - Mathf.Exp(-dt * 3);
            if (_voiceFilter) _voiceFilter.cutoffFrequency = Mathf.Lerp(_voiceFilter.cutoffFrequency, target, blend);
            if (_wingFilter) _wingFilter.cutoffFrequency = Mathf.Lerp(_wingFilter.cutoffFrequency, target, blend);

            if (Time.time >= _nextCall)
            {
                // Hours before 6 or after 21 count as night and space calls 35–65 s apart instead
                // of 13–26 s; the timer moves on even when the player is too far away to hear.
                bool night = _environment && (_environment.Hour < 6 || _environment.Hour > 21);
                _nextCall = Time.time + Random.Range(night ? 35f : 13f, night ? 65f : 26f);
                // Calls only within 75 m of the player.
                if ((_player.transform.position - transform.position).sqrMagnitude < 75 * 75)
                    Call();
            }
        }

        void Call()
        {
            // A call that is still playing is not cut off; the new request is dropped.
            if (_calls == null || _calls.Length == 0 || _voice.isPlaying) return;
            int clip = Random.Range(0, _calls.Length);
            // A repeat of the last clip steps to the next index with wrap-around: with 3 clips and
            // a last clip of 2, a roll of 2 becomes 0.
            if (clip == _lastCall && _calls.Length > 1) clip = (clip + 1) % _calls.Length;
            _lastCall = clip;
            _voice.pitch = Random.Range(0.94f, 1.06f);
            _voice.clip = _calls[clip];
            _voice.Play();
        }

        void OnDisable()
        {
            // Stops both sources so a disabled gull doesn't keep calling or flapping.
            if (_voice) _voice.Stop();
            if (_wings) _wings.Stop();
        }

        void OnDestroy()
        {
            // Releases the pose mesh kept for VisibleIn.
            if (_photoPose) Destroy(_photoPose);
        }
    }
}
