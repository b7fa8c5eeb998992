/*
 * Runs a seated crying figure that, once the player's view camera has held her chest in sight long
 * enough, commits to a timed rise, stare and blackout that ends the run. LateUpdate drives
 * everything: it resets on a new session day, pauses audio with the time scale, admits the figure
 * only once she sits outside a widened view frustum, and feeds IsLookedAt into the gaze
 * accumulator. Once committed, AdvanceEncounter steps Rising, Staring and Blackout by phase time,
 * while Pose blends nine rise blend shapes plus gaze shapes and SetSignal drives a full-screen
 * interference material through two custom passes. ResetEncounter, CancelEncounter and
 * ReleaseControls return the control lock, audio and passes to idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    // Looking at the crying woman for long enough starts the rise/stare/blackout sequence;
    // until then the body stays seated.
    [DefaultExecutionOrder(260)]
    public sealed class WeepingGirlEncounter : MonoBehaviour
    {
        /// <summary>
        /// Weeping is the idle seated state. Rising through Blackout count as committed, and
        /// IsCommitted relies on this declaration order. Finished stays until ResetEncounter runs.
        /// </summary>
        public enum EncounterPhase { Weeping, Rising, Staring, Blackout, Finished }

        [SerializeField] private BlockoutSession _session;
        [SerializeField] private Transform _figure;
        [SerializeField] private SkinnedMeshRenderer _body;
        [SerializeField] private Material _interferenceTemplate;
        [SerializeField] private AudioSource _cry, _signal;
        [SerializeField] private CoastalAmbience _ambience;
        [SerializeField] private Vector3 _seatedFocus = new(0, 0.95f, 0.2f);
        [SerializeField] private Vector3 _standingFocus = new(0, 1.52f, 0.04f);

        /// <summary>
        /// Gaze accumulator stepped each frame in LateUpdate. BeginEncounter runs on the frame its
        /// Step returns true, and every reset path clears it.
        /// </summary>
        private readonly GazeExposure _gaze = new();
        /// <summary>
        /// Shared by every IsOccluded call, so the raycasts allocate nothing per frame.
        /// </summary>
        private readonly RaycastHit[] _occlusionHits = new RaycastHit[16];
        /// <summary>
        /// Blend-shape indices of Rise_00 through Rise_08 in order. Awake disables the component if
        /// any is missing, so Pose can assume all nine are valid.
        /// </summary>
        private readonly int[] _riseIndices = new int[9];
        /// <summary>
        /// Day on which the radio report was last requested, so ConsiderReport runs at most once
        /// per day. The value -1 means no request yet this run.
        /// </summary>
        private int _radioWarningDay = -1;
        private readonly WeepingGirlAppearance _appearance = new();
        private Vector3 _restPosition;
        private Quaternion _restRotation;
        /// <summary>
        /// _cryVolumeAtCommit snapshots the cry volume in BeginEncounter, so the 0.45 s fade scales
        /// down from whatever level was playing.
        /// </summary>
        private float _phaseTime, _animationTime, _cryVolumeAtCommit;
        private int _lookUpIndex, _lookDownIndex, _lookLeftIndex, _lookRightIndex, _sobIndex;
        /// <summary>
        /// _ownsControls marks that this component set EncounterControlLocked, so ReleaseControls
        /// undoes only its own lock. _admitted means the figure may show this day. _wasPaused
        /// tracks the pause edge. _terminalSignalHeld marks the extra hold at the end of Staring.
        /// </summary>
        private bool _ownsControls, _admitted, _wasPaused, _terminalSignalHeld;
        /// <summary>
        /// Seconds for each committed phase, and the look-at range in metres.
        /// </summary>
        private const float RiseDuration = 3.2f, StareDuration = 2.4f, BlackoutDuration = 0.24f, MaximumDistance = 45;
        private Material _interference;
        private CustomPassVolume _volume;
        private FullScreenCustomPass _copyPass, _pass;
        private AudioLowPassFilter _cryFilter;
        private MaterialPropertyBlock _weatherProperties;
        private Mesh _photoPose;
        private readonly List<Vector3> _photoVertices = new();
        public const int PhotoPoints = 500;

        public EncounterPhase Phase { get; private set; }
        public float Exposure => _gaze.Seconds;
        public float PhaseTime => _phaseTime;
        /// <summary>
        /// Relies on the enum order Rising &lt; Staring &lt; Blackout.
        /// </summary>
        public bool IsCommitted => Phase is >= EncounterPhase.Rising and <= EncounterPhase.Blackout;
        public bool IsVisible => _figure && _figure.gameObject.activeInHierarchy;
        /// <summary>
        /// &amp;&amp; binds tighter than ||. Outside a run, an admitted, unfinished figure holds
        /// the slot. Inside a run it also needs _appearance to be for today's day and to report
        /// Appears.
        /// </summary>
        public bool OccupiesEventSlot => _admitted && Phase != EncounterPhase.Finished &&
            (!_session.Running || _appearance.Day == _session.Day && _appearance.Appears);
        /// <summary>
        /// Built from the rest transform captured in Awake, so the point stays put while the figure
        /// rises. The local offset is scaled by the figure's world scale.
        /// </summary>
        public Vector3 SeatedFocus => _restPosition + _restRotation * Vector3.Scale(_seatedFocus, _figure.lossyScale);
        public int AttackCount { get; private set; }

        private void Awake()
        {
            // Any missing required reference disables the component and stops setup before the
            // session subscription.
            if (!_session || !_figure || !_body || !_body.sharedMesh || !_interferenceTemplate)
            {
                Debug.LogError("Weeping girl is missing its scene references.", this); enabled = false; return;
            }
            _restPosition = _figure.position; _restRotation = _figure.rotation;
            _cryFilter = _cry ? _cry.GetComponent<AudioLowPassFilter>() : null;
            _weatherProperties = new MaterialPropertyBlock();
            for (var i = 0; i < _riseIndices.Length; i++)
            {
                // Names are built from the two-digit index, Rise_00 to Rise_08.
                _riseIndices[i] = _body.sharedMesh.GetBlendShapeIndex("Rise_" + i.ToString("00"));
                if (_riseIndices[i] < 0)
                {
                    Debug.LogError("Weeping girl requires all nine authored rise poses.", this); enabled = false; return;
                }
            }
            // Gaze and sob shapes are optional. A missing one stays -1, and every use checks for
            // that.
            _lookUpIndex = _body.sharedMesh.GetBlendShapeIndex("LookUp");
            _lookDownIndex = _body.sharedMesh.GetBlendShapeIndex("LookDown");
            _lookLeftIndex = _body.sharedMesh.GetBlendShapeIndex("LookLeft");
            _lookRightIndex = _body.sharedMesh.GetBlendShapeIndex("LookRight");
            _sobIndex = _body.sharedMesh.GetBlendShapeIndex("Sob");
            // An instance copy, so the per-frame SetFloat calls never touch the shared template.
            _interference = new Material(_interferenceTemplate) { name = "Weeping girl · analogue signal loss" };
            _volume = gameObject.AddComponent<CustomPassVolume>();
            // A global volume after post-processing, limited to the player's view camera, so the
            // effect appears only in that view.
            _volume.isGlobal = true; _volume.injectionPoint = CustomPassInjectionPoint.AfterPostProcess; _volume.targetCamera = _session.Player.View; _volume.priority = 100;
            // Both passes share the material. This one runs the Copy shader pass into the custom
            // color buffer. The Interference pass is added after it and draws to the default
            // target. SetSignal toggles the two together.
            _copyPass = new FullScreenCustomPass { name = "Weeping girl · preserve image", fullscreenPassMaterial = _interference, materialPassName = "Copy", targetColorBuffer = CustomPass.TargetBuffer.Custom, targetDepthBuffer = CustomPass.TargetBuffer.None };
            _pass = new FullScreenCustomPass { name = "Weeping girl · analogue interference", fullscreenPassMaterial = _interference, materialPassName = "Interference", targetDepthBuffer = CustomPass.TargetBuffer.None };
            _volume.customPasses.Add(_copyPass); _volume.customPasses.Add(_pass);
            // Resets immediately so the first frame starts in Weeping. Later runs reset through
            // RunBegan, which OnDestroy unsubscribes.
            _session.RunBegan += ResetRun; ResetRun();
        }

        private void ResetRun()
        {
            _radioWarningDay = -1;
            _appearance.Reset();
            ResetEncounter();
        }

        /// <summary>
        /// Returns to the seated Weeping state, releasing any control lock, stopping audio and
        /// disabling the passes.
        /// </summary>
        public void ResetEncounter()
        {
            ReleaseControls();
            _gaze.Reset();
            Phase = EncounterPhase.Weeping; _phaseTime = 0; _animationTime = 0; _terminalSignalHeld = false;
            // Rolls the appearance once per session day. Before FirstDay, the roll is fixed at 1
            // instead of Random.value.
            if (_session.Running && _appearance.Day != _session.Day)
                _appearance.BeginDay(_session.Day, _session.Day >= WeepingGirlAppearance.FirstDay ? Random.value : 1);
            // During a run, the figure starts hidden and unadmitted until LateUpdate finds her out
            // of frame. Outside a run, she shows at once.
            _admitted = !_session.Running; _figure.SetPositionAndRotation(_restPosition, _restRotation); _figure.gameObject.SetActive(_admitted); Pose(0);
            StopAudio(); SetSignal(0, 0);
        }

        /// <summary>
        /// Gates only the commit. The gaze is still stepped when this is false, but Step is told
        /// the exposure does not count.
        /// </summary>
        private bool Eligible => _session.Running && _appearance.Appears && !_session.GameOver && !_session.Sleeping &&
            _session.Preparation <= 0;
        /// <summary>
        /// Applies the same hiding rules LateUpdate uses, then defers to PhotoEvidence.Skinned with
        /// the cached pose mesh and vertex list.
        /// </summary>
        public bool VisibleIn(Camera camera)
        {
            if (!isActiveAndEnabled || !IsVisible || _session.GameOver || _session.Sleeping) return false;
            if (_session.Running && (_session.Preparation > 0 || _appearance.Day != _session.Day || !_appearance.Appears)) return false;
            return PhotoEvidence.Skinned(camera, _body, ref _photoPose, _photoVertices);
        }

        private void LateUpdate()
        {
            // A new day resets the figure unless a committed sequence is running, which must
            // finish or be cancelled first.
            if (_session.Running && _appearance.Day != _session.Day && !IsCommitted) ResetEncounter();
            if (_body)
            {
                // Uses the active cinematic environment's visibility, or 1000 when none is active.
                _weatherProperties.SetFloat("_Visibility", CinematicEnvironment.Active ? CinematicEnvironment.Active.Visibility : 1000);
                _body.SetPropertyBlock(_weatherProperties);
            }
            // At zero time scale, audio is paused once on the pause edge and all logic is skipped.
            // The first unpaused frame resumes the audio.
            if (Time.timeScale <= 0)
            {
                if (!_wasPaused) { PauseAudio(true); _wasPaused = true; }
                return;
            }
            if (_wasPaused) { PauseAudio(false); _wasPaused = false; }
            // Game over cancels an unfinished encounter once, leaving it Finished so later frames
            // return here immediately.
            if (_session.GameOver) { if (Phase != EncounterPhase.Finished) CancelEncounter(); return; }
            if (IsCommitted)
            {
                // A committed sequence runs to its end unless the run stops, which cancels it.
                if (!_session.Running) { CancelEncounter(); return; }
                AdvanceEncounter(Time.deltaTime); return;
            }
            if (Phase == EncounterPhase.Finished) return;

            _animationTime += Time.deltaTime;
            // On days she does not appear, during preparation, or while sleeping, she is hidden
            // and silent, and the accumulated gaze is cleared so it cannot carry over.
            if (_session.Running && (!_appearance.Appears || _session.Preparation > 0 || _session.Sleeping))
            {
                _gaze.Reset(); _figure.gameObject.SetActive(false);
                if (_cry) _cry.Stop();
                return;
            }
            if (!_admitted)
            {
                if (!_session.CanStartEvent) return;
                // The radio request happens before the framing check, so it still fires on frames
                // where arming is refused.
                if (_radioWarningDay != _session.Day) { _radioWarningDay = _session.Day; _session.Radio?.ConsiderReport("weeping-girl"); }
                // The encounter may only arm where the rendering camera cannot currently frame her.
                var camera = _session.Player.View;
                var viewSpace = camera.transform.InverseTransformPoint(SeatedFocus);
                // Half the view height at her depth, using at least a 72 degree field of view.
                // Depth behind the camera is clamped to 0, leaving only the 1.3 m margins.
                var halfHeight = Mathf.Max(0, viewSpace.z) * Mathf.Tan(Mathf.Max(72, camera.fieldOfView) * .5f * Mathf.Deg2Rad);
                // Arming is refused while she could be in frame. Example: at 10 m depth with a 60
                // degree FOV, the 72 degree floor gives halfHeight ≈ 10 × tan 36° ≈ 7.27. A 16:9
                // camera then refuses while |x| < 14.2 and |y| < 8.57.
                if (viewSpace.z > -1 && Mathf.Abs(viewSpace.x) < halfHeight * camera.aspect + 1.3f && Mathf.Abs(viewSpace.y) < halfHeight + 1.3f) return;
                _admitted = true;
            }
            _figure.gameObject.SetActive(true); Pose(0);
            // Pose(0) cleared all shapes just above, so the sob is reapplied each frame. It
            // oscillates between 0 and 65 with a period of about 3.8 s (2π / 1.65).
            if (_sobIndex >= 0) _body.SetBlendShapeWeight(_sobIndex, (Mathf.Sin(_animationTime * 1.65f) * .5f + .5f) * 65);
            UpdateCrying();

            var lookingAtFull = IsLookedAt(_session.Player.View);
            // Exposure counts only while the player has input, is not inspecting, and has a locked
            // cursor, so menus and inspection cannot commit the encounter.
            var exposed = _session.Player.InputEnabled && !_session.Player.IsInspecting &&
                Cursor.lockState == CursorLockMode.Locked;
            if (_gaze.Step(Time.deltaTime, lookingAtFull, Eligible && exposed)) BeginEncounter();
        }

        /// <summary>
        /// True when the camera aims within 7 degrees of SeatedFocus from 0.3 to 45 m away, she
        /// spans enough screen height, and at least two of three chest samples are on screen and
        /// unoccluded.
        /// </summary>
        public bool IsLookedAt(Camera camera)
        {
            if (!camera || !IsVisible) return false;
            var target = SeatedFocus;
            var delta = target - camera.transform.position;
            var distance = delta.magnitude;
            if (distance < .3f || distance > MaximumDistance || Vector3.Angle(camera.transform.forward, delta) > 7) return false;
            var lowerY = camera.WorldToViewportPoint(target - Vector3.up * .7f).y;
            // Rejects a figure that is too small on screen. The span from 0.7 m below to 0.15 m
            // above the focus must cover at least 1.2% of the viewport height.
            if (Mathf.Abs(camera.WorldToViewportPoint(target + Vector3.up * .15f).y - lowerY) < .012f) return false;
            var chest = target;
            var unobscured = 0;
            for (var i = 0; i < 3; i++)
            {
                // Sample 0 is 0.12 m above the focus. Samples 1 and 2 are 0.12 m below it and 0.13
                // m to either side along the figure's right axis.
                var sample = chest + Vector3.up * (i == 0 ? .12f : -.12f) + _figure.right * (i == 0 ? 0 : i == 1 ? -.13f : .13f);
                var viewport = camera.WorldToViewportPoint(sample);
                // Samples behind the near plane or within 2% of a viewport edge are skipped, so
                // they never count as seen.
                if (viewport.z <= camera.nearClipPlane || viewport.x < .02f || viewport.x > .98f || viewport.y < .02f || viewport.y > .98f) continue;
                // The ray stops 6 cm short of the sample point.
                var sampleDelta = sample - camera.transform.position; if (!IsOccluded(camera.transform.position, sampleDelta, .06f)) unobscured++;
            }
            if (unobscured < 2) return false;
            return true;
        }

        private bool IsOccluded(Vector3 origin, Vector3 delta, float margin)
        {
            // The cast runs along delta, shortened by margin and ignoring triggers. A negative
            // length is clamped to 0.
            var hitCount = Physics.RaycastNonAlloc(origin, delta.normalized, _occlusionHits, Mathf.Max(0, delta.magnitude - margin), Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore);
            for (var i = 0; i < hitCount; i++)
            {
                var hit = _occlusionHits[i];
                // Any collider outside the player's own hierarchy blocks the line.
                if (hit.collider && !hit.collider.transform.IsChildOf(_session.Player.transform)) return true;
            }
            // A completely full buffer counts as blocked, since further hits may have been
            // dropped.
            return hitCount == _occlusionHits.Length;
        }

        /// <summary>
        /// Commits the encounter: locks player controls, counts the attack, snapshots the cry
        /// volume and starts the signal at the 0.025 floor that AdvanceEncounter ramps from.
        /// </summary>
        private void BeginEncounter()
        {
            Phase = EncounterPhase.Rising; _phaseTime = 0; AttackCount++; _ownsControls = true;
            _session.Player.EncounterControlLocked = true;
            _session.Player.RefreshCameraModel();
            _cryVolumeAtCommit = _cry ? _cry.volume : 0;
            if (_signal) { _signal.volume = .025f * Master; _signal.Play(); }
            SetSignal(.025f, 0);
        }

        private void AdvanceEncounter(float deltaTime)
        {
            _phaseTime += deltaTime;
            if (Phase == EncounterPhase.Blackout)
            {
                // The lethal signal owns the whole screen; there is no overlay or ordinary fade tint.
                SetSignal(0, 1);
                if (_phaseTime >= BlackoutDuration)
                {
                    Phase = EncounterPhase.Finished;
                    ReleaseControls();
                    StopAudio();
                    SetSignal(0, 0);
                    _session.EndRun("Она заметила твой взгляд.");
                }
                return;
            }

            // Rise progress goes from 0 to 1 over 3.2 s. Staring holds the full pose.
            var rise = Phase == EncounterPhase.Rising ? Mathf.Clamp01(_phaseTime / RiseDuration) : 1;
            Pose(rise);
            if (_cry && _cry.isPlaying)
            {
                // The cry fades linearly from the committed volume to silence over the first 0.45
                // s, then stops.
                _cry.volume = _cryVolumeAtCommit * (1 - Mathf.Clamp01(_phaseTime / .45f));
                if (_phaseTime >= .45f) _cry.Stop();
            }
            // Elapsed time across Rising and Staring combined, running from 0 to 5.6 s.
            var currentElapsed = Phase == EncounterPhase.Rising ? Mathf.Min(_phaseTime, RiseDuration) : RiseDuration + _phaseTime;
            var climax = Mathf.Clamp01(currentElapsed / (RiseDuration + StareDuration));
            // Example: at the end of Rising, climax = 3.2 / 5.6 ≈ 0.571 and 0.571^2.8 ≈ 0.208, so
            // strength ≈ 0.228. Most of the growth therefore happens while Staring.
            var strength = Mathf.Lerp(.025f, 1, Mathf.Pow(climax, 2.8f));
            if (_signal) _signal.volume = Mathf.Lerp(.025f, .68f, Mathf.Pow(climax, 1.15f)) * Master;
            SetSignal(strength, 0);

            if (Phase == EncounterPhase.Rising && _phaseTime >= RiseDuration)
            {
                Phase = EncounterPhase.Staring; _phaseTime = 0;
            }
            else if (Phase == EncounterPhase.Staring && _phaseTime >= StareDuration)
            {
                if (!_terminalSignalHeld)
                {
                    // Hold the final signal briefly before the blackout.
                    _terminalSignalHeld = true; _phaseTime = StareDuration; return;
                }
                // The hold resets _phaseTime to 2.4 on the first overshoot, then waits until 2.58,
                // so about 0.18 s passes at full strength before Blackout.
                if (_phaseTime < StareDuration + 0.18f) return;
                // The figure hides for the blackout. The control lock stays until Finished.
                Phase = EncounterPhase.Blackout; _phaseTime = 0; _figure.gameObject.SetActive(false);
                StopAudio(); SetSignal(0, 1);
            }
        }

        /// <summary>
        /// Clears every blend shape and then sets the rise and gaze weights, so any other shape,
        /// such as the sob, must be reapplied after this call.
        /// </summary>
        private void Pose(float rise)
        {
            for (var i = 0; i < _body.sharedMesh.blendShapeCount; i++) _body.SetBlendShapeWeight(i, 0);
            // A Catmull–Rom crossfade through the authored key poses.
            var segment = Mathf.Clamp01(rise) * (_riseIndices.Length - 1);
            // Example: rise 0.5 gives segment 4, start 4 and fraction 0, so pose 4 gets full
            // weight. Rise 1 gives segment 8, start clamped to 7 and fraction 1, and the weights
            // land entirely on pose 8.
            var start = Mathf.Min(Mathf.FloorToInt(segment), _riseIndices.Length - 2);
            var fraction = segment - start;
            var fraction2 = fraction * fraction;
            var fraction3 = fraction2 * fraction;
            // Indices outside 0 to 8 are clamped in AddPoseWeight, so at the ends the outer
            // weights fold into the first or last pose.
            AddPoseWeight(start - 1, -.5f * fraction + fraction2 - .5f * fraction3);
            AddPoseWeight(start, 1 - 2.5f * fraction2 + 1.5f * fraction3);
            AddPoseWeight(start + 1, .5f * fraction + 2 * fraction2 - 1.5f * fraction3);
            AddPoseWeight(start + 2, -.5f * fraction2 + .5f * fraction3);

            var focus = _figure.TransformPoint(_standingFocus);
            var direction = _session.Player.View.transform.position - focus;
            var pitch = Mathf.Atan2(direction.y, new Vector2(direction.x, direction.z).magnitude) * Mathf.Rad2Deg;
            // Gaze shapes ease in over the first 0.8 s of Staring and are zero in every other
            // phase.
            var gazeTransition = Phase == EncounterPhase.Staring ? Mathf.SmoothStep(0, 1, _phaseTime / .8f) : 0;
            var local = _figure.InverseTransformDirection(direction);
            var yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            // Pitch is normalised by 27 degrees upward or 17 downward, and yaw by 55, each clamped
            // to ±1.
            var vertical = Mathf.Clamp(pitch / (pitch >= 0 ? 27 : 17), -1, 1);
            var horizontal = Mathf.Clamp(yaw / 55, -1, 1);
            // If the combined magnitude exceeds 1, both values are scaled so the up/down and
            // left/right weights sum to at most 100. Example: vertical 0.8 and horizontal 0.6
            // become 0.571 and 0.429.
            var directionLength = Mathf.Max(1, Mathf.Abs(vertical) + Mathf.Abs(horizontal));
            vertical /= directionLength;
            horizontal /= directionLength;
            if (_lookUpIndex >= 0) _body.SetBlendShapeWeight(_lookUpIndex, Mathf.Max(0, vertical) * gazeTransition * 100);
            if (_lookDownIndex >= 0) _body.SetBlendShapeWeight(_lookDownIndex, Mathf.Max(0, -vertical) * gazeTransition * 100);
            if (_lookLeftIndex >= 0) _body.SetBlendShapeWeight(_lookLeftIndex, Mathf.Max(0, -horizontal) * gazeTransition * 100);
            if (_lookRightIndex >= 0) _body.SetBlendShapeWeight(_lookRightIndex, Mathf.Max(0, horizontal) * gazeTransition * 100);
        }

        /// <summary>
        /// Adds rather than sets, because clamped neighbours can map to the same pose. Weights can
        /// be negative.
        /// </summary>
        private void AddPoseWeight(int pose, float weight)
        {
            var blendIndex = _riseIndices[Mathf.Clamp(pose, 0, _riseIndices.Length - 1)];
            if (blendIndex >= 0) _body.SetBlendShapeWeight(blendIndex, _body.GetBlendShapeWeight(blendIndex) + weight * 100);
        }

        /// <summary>
        /// Effects gain from the ambience, or 0.75 when there is none.
        /// </summary>
        private float Master => _ambience ? _ambience.EffectsGain : .75f;
        private void UpdateCrying()
        {
            if (!_cry || !_cry.clip) return;
            var distance = Vector3.Distance(_session.Player.View.transform.position, SeatedFocus);
            // Beyond 50 m the cry stops. Closer in, it plays at 0.8 × Master.
            if (distance > 50) { _cry.Stop(); return; }
            _cry.volume = .8f * Master;
            if (!_cry.isPlaying) _cry.Play();
            if (_cryFilter)
            {
                var to = SeatedFocus - _session.Player.View.transform.position;
                var occluded = IsOccluded(_session.Player.View.transform.position, to, .2f);
                // The cutoff eases toward 850 Hz when the line is blocked or 8500 Hz when clear.
                // The factor 1 − e^(−5·dt) keeps the easing rate independent of frame rate.
                _cryFilter.cutoffFrequency = Mathf.Lerp(_cryFilter.cutoffFrequency, occluded ? 850 : 8500, 1 - Mathf.Exp(-Time.deltaTime * 5));
            }
        }

        private void SetSignal(float strength, float black)
        {
            if (!_interference) return;
            _interference.SetFloat("_Strength", strength);
            _interference.SetFloat("_Blackout", black);
            _interference.SetFloat("_SignalTime", Time.time);
            // Both passes run only while either value is positive, so idle frames pay for no
            // full-screen pass.
            _copyPass.enabled = _pass.enabled = strength > 0 || black > 0;
        }

        private void ReleaseControls()
        {
            // Undoes only a lock this component took, so any reset path can call it.
            if (!_ownsControls || !_session || !_session.Player) return;
            _session.Player.EncounterControlLocked = false;
            _session.Player.RefreshCameraModel();
            _ownsControls = false;
        }
        /// <summary>
        /// Aborts to Finished without ending the run. The next day change, a new run, or
        /// ResetEncounter returns the figure to Weeping.
        /// </summary>
        private void CancelEncounter()
        {
            ReleaseControls();
            StopAudio(); SetSignal(0, 0); _gaze.Reset();
            Phase = EncounterPhase.Finished;
            if (_figure) _figure.gameObject.SetActive(false);
        }
        private void StopAudio()
        {
            if (_cry) _cry.Stop();
            if (_signal) _signal.Stop();
        }
        private void PauseAudio(bool pause)
        {
            if (_cry) { if (pause) _cry.Pause(); else _cry.UnPause(); }
            if (_signal) { if (pause) _signal.Pause(); else _signal.UnPause(); }
        }
        private void OnDisable()
        {
            // Disabling mid-sequence cancels it, so the control lock, audio and passes are not
            // left on.
            if (_session) CancelEncounter();
        }
        private void OnDestroy()
        {
            // Unsubscribes and frees the runtime material, the volume and the cached photo mesh.
            if (_session) _session.RunBegan -= ResetRun;
            if (_interference) Destroy(_interference);
            if (_volume) Destroy(_volume);
            if (_photoPose) Destroy(_photoPose);
        }
    }
}
