/*
 * First-person keeper controller that turns input into look, movement, equipment and UI state on
 * top of a CharacterController and a shared session. Update drives each frame in a fixed order:
 * advance the camera blink, strip last frame's shake, read equipment keys, then either steer the
 * lamp-repair view or do look, movement, focus, shooting, zoom and held-camera placement. Movement
 * is split into short substeps, and each substep must keep a ring of footprint samples inside
 * convex hulls built from the island terrain and the pier boards. Five photo slots mirror the
 * session's shots while keeping their own order. Awake must run before Start, because Start builds
 * the boundary and equipment and needs the controller and the assigned Session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Guarantees the CharacterController that Awake stores as the motor.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class BlockoutPlayer : MonoBehaviour
    {
        public Camera View;
        public Transform HeldCamera;
        public Transform Spawn;
        public Transform LookAtSpawn;
        public BlockoutSession Session;
        /// <summary>
        /// Cleared and re-raycast every Update, so it only holds what the view points at this
        /// frame.
        /// </summary>
        public BlockoutInteractable Focused;
        public Vector3 ProbeVelocity;
        /// <summary>
        /// Sums the full 3D distance moved each frame, so jumps and falls count too.
        /// </summary>
        public float Travelled;
        public int Respawns;
        CharacterController motor;
        /// <summary>
        /// Only the vertical part is built up here (gravity, jump); horizontal speed comes fresh
        /// from input each frame.
        /// </summary>
        Vector3 velocity;
        /// <summary>
        /// Resting local position of the held camera, captured in Awake before anything moves it.
        /// </summary>
        Vector3 heldBase;
        float pitch;
        /// <summary>
        /// Recoil amount set to 1 by ShutterKick; it decays at 4 per second, so it reaches zero
        /// after 0.25 s.
        /// </summary>
        float kick;
        /// <summary>
        /// -1 means no footstep has played yet, so the first draw may pick any clip.
        /// </summary>
        int _lastFootstep = -1;
        AudioSource _zoomAudio, _footstepAudio;
        AudioClip[] _footstepClips;
        CoastalAmbience _playerAmbience;
        /// <summary>
        /// Horizontal ground distance walked since the last footstep sound.
        /// </summary>
        float _stepDistance;
        /// <summary>
        /// Fixed five slots; a shot keeps its slot until it leaves the session, so swaps made by
        /// the player persist.
        /// </summary>
        readonly BlockoutShot[] _photoSlots = new BlockoutShot[5];
        bool _inspectionWasLocked;
        /// <summary>
        /// _zoomCameraHidden hides the held model while the camera is at the eye;
        /// _blinkTargetHidden and _blinkSwapped track the hide/show change a running blink carries;
        /// _cameraReturnWaiting freezes zoom and held placement after aim is released.
        /// </summary>
        bool _cameraAimed, _zoomCameraHidden, _blinkTargetHidden, _blinkSwapped, _cameraReturnWaiting;
        /// <summary>
        /// Finds the ambience once to borrow its effects gain, then loads eight numbered footstep
        /// clips; a clip that fails to load stays null and is skipped when picked.
        /// </summary>
        void InitializePlayerAudio()
        {
            _playerAmbience = FindAnyObjectByType<CoastalAmbience>();
            _zoomAudio = CreatePlayerAudio("Camera zoom");
            _zoomAudio.clip = Resources.Load<AudioClip>("KeeperPlayerAudio/zoom");
            _footstepAudio = CreatePlayerAudio("Keeper footsteps");
            _footstepClips = new AudioClip[8];
            for (int i = 0; i < _footstepClips.Length; i++)
                _footstepClips[i] = Resources.Load<AudioClip>($"KeeperPlayerAudio/metal_footstep_{i + 1}");
        }

        /// <summary>
        /// Child source with spatialBlend 0, so it plays as 2D sound at a volume that does not
        /// depend on where the player stands.
        /// </summary>
        AudioSource CreatePlayerAudio(string sourceName)
        {
            var source = new GameObject(sourceName).AddComponent<AudioSource>();
            source.transform.SetParent(transform, false);
            source.playOnAwake = false;
            source.spatialBlend = 0f;
            return source;
        }

        /// <summary>
        /// Falls back to 0.75 when no ambience object was found.
        /// </summary>
        float PlayerEffectsGain => _playerAmbience ? _playerAmbience.EffectsGain : 0.75f;

        void PlayZoomAudio()
        {
            if (!_zoomAudio || !_zoomAudio.clip) return;
            _zoomAudio.volume = 0.5f * PlayerEffectsGain;
            _zoomAudio.Play();
        }

        /// <summary>
        /// Volumes are recomputed every frame, so changes to the ambience gain apply at once even
        /// to a sound already playing.
        /// </summary>
        void UpdateFootstepAudio(Vector3 previousPosition, bool moving)
        {
            _zoomAudio.volume = 0.5f * PlayerEffectsGain;
            _footstepAudio.volume = 0.275f * PlayerEffectsGain;
            // Stopping or leaving the ground resets the distance, so the first step after that
            // waits a full interval.
            if (!moving || !motor.isGrounded) { _stepDistance = 0f; return; }
            var delta = transform.position - previousPosition; delta.y = 0f;
            _stepDistance += delta.magnitude;
            const float stepInterval = 1.45f;
            if (_stepDistance < stepInterval) return;
            // Keeps the overshoot for the next step, e.g. 1.6 m walked leaves 0.15 m.
            _stepDistance %= stepInterval;
            // Draws from one fewer clip and shifts indices at or above the last one up by one, so
            // the same clip never plays twice in a row: with last = 3 and 8 clips, draws 0..6 map
            // to 0,1,2,4,5,6,7.
            int next = UnityEngine.Random.Range(0, _lastFootstep < 0 ? _footstepClips.Length : _footstepClips.Length - 1);
            if (_lastFootstep >= 0 && next >= _lastFootstep) next++;
            _lastFootstep = next;
            if (_footstepClips[next]) _footstepAudio.PlayOneShot(_footstepClips[next]);
        }
        public bool CameraEquipped { get; private set; } = true;
        /// <summary>
        /// Raised after any change that affects what is shown, for listeners to redraw.
        /// </summary>
        public event Action PresentationChanged;
        public bool UIHidden { get; private set; }
        public bool IsInspecting { get; private set; }
        public Light Flashlight { get; private set; }
        public bool FlashlightOn => Flashlight && Flashlight.enabled;
        /// <summary>
        /// -1 means no photo is selected; PhotoAt(-1) yields null.
        /// </summary>
        public int SelectedSlot { get; private set; } = -1;
        public BlockoutShot SelectedPhoto => PhotoAt(SelectedSlot);
        public bool IsAiming => _cameraAimed && CameraEquipped;
        /// <summary>
        /// Black overlay strength from 0 to 1 during a blink.
        /// </summary>
        public float CameraBlinkOpacity { get; private set; }
        /// <summary>
        /// -1 means no blink is running; otherwise seconds since the blink started, in unscaled
        /// time.
        /// </summary>
        float _cameraBlinkTimer = -1f;
        [Tooltip("Включает затемнение при поднесении камеры к лицу и возврате.")]
        [SerializeField] bool _enableCameraFade = true;
        [SerializeField, HideInInspector] float _cameraFadeDuration = 0.20f;
        /// <summary>
        /// The -1 default is replaced in InitializeCameraFade by half of _cameraFadeDuration, e.g.
        /// 0.20 gives 0.10.
        /// </summary>
        [SerializeField, Min(0.01f), Tooltip("Секунды от видимого изображения до полностью чёрного экрана.")] float _cameraFadeOut = -1f;
        [SerializeField, Min(0f), Tooltip("Сколько секунд экран остаётся полностью тёмным между затемнением и проявлением.")] float _cameraBlackHold = 0.05f;
        [SerializeField, Min(0.01f), Tooltip("Секунды от чёрного экрана до полного проявления изображения.")] float _cameraFadeIn = -1f;
        float CameraFadeOut => Mathf.Max(0.01f, _cameraFadeOut);
        float CameraFadeIn => Mathf.Max(0.01f, _cameraFadeIn);
        /// <summary>
        /// Maps field of view 72 (rest) to 0 and 40 (full zoom) to 1 with smoothing, e.g. 56 gives
        /// InverseLerp 0.5 and SmoothStep 0.5; it is 0 without a View.
        /// </summary>
        float CameraAimProgress => View ? Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(72f, 40f, View.fieldOfView)) : 0f;
        float CameraMovementProgress
        {
            get
            {
                float progress = CameraAimProgress;
                // Snaps the slow tails of the FOV lerp to the ends, e.g. 0.997 counts as 1, so
                // checks against exactly 1 or 0 can succeed.
                return progress >= 0.995f ? 1f : (progress <= 0.005f ? 0f : progress);
            }
        }

        /// <summary>
        /// Runs from Awake and OnValidate and only fills negative values, so values set in the
        /// Inspector are kept.
        /// </summary>
        void InitializeCameraFade()
        {
            if (_cameraFadeOut < 0f) _cameraFadeOut = Mathf.Max(0.01f, _cameraFadeDuration * 0.5f);
            if (_cameraFadeIn < 0f) _cameraFadeIn = Mathf.Max(0.01f, _cameraFadeDuration * 0.5f);
        }

        void OnValidate() => InitializeCameraFade();

        /// <summary>
        /// A blink raises opacity over the fade-out, swaps the held model's visibility at full
        /// black, holds black, then fades back in. With fade-out 0.1, hold 0.05 and fade-in 0.1: t
        /// = 0.05 gives 0.5, t = 0.2 after the swap gives 1 - 0.05/0.1 = 0.5, and the blink ends at
        /// 0.25.
        /// </summary>
        void UpdateCameraBlink()
        {
            if (!_enableCameraFade)
            {
                _cameraBlinkTimer = -1f;
                CameraBlinkOpacity = 0f;
                _cameraReturnWaiting = false;
                return;
            }
            if (_cameraBlinkTimer < 0f) return;
            _cameraBlinkTimer += Time.unscaledDeltaTime;
            // The timer is pinned at the black point until the swap may happen: showing swaps at
            // once, but hiding waits for the zoom to finish, so the screen stays black meanwhile.
            if (!_blinkSwapped && _cameraBlinkTimer >= CameraFadeOut)
            {
                _cameraBlinkTimer = CameraFadeOut;
                if (!_blinkTargetHidden || CameraMovementProgress >= 1f)
                {
                    _zoomCameraHidden = _blinkTargetHidden;
                    _blinkSwapped = true;
                }
            }
            float blackEnd = CameraFadeOut + Mathf.Max(0f, _cameraBlackHold);
            CameraBlinkOpacity = Mathf.Clamp01(_blinkSwapped ? 1f - Mathf.Max(0f, _cameraBlinkTimer - blackEnd) / CameraFadeIn : _cameraBlinkTimer / CameraFadeOut);
            if (_cameraBlinkTimer >= blackEnd + CameraFadeIn)
            {
                _cameraBlinkTimer = -1f;
                CameraBlinkOpacity = 0f;
            }
        }

        void OnEnable()
        {
            // Session events are bound only while enabled; disabling also closes inspection so the
            // cursor is restored.
            if (Session) Session.PhotosChanged += SyncPhotos;
        }

        void OnDisable()
        {
            if (Session) Session.PhotosChanged -= SyncPhotos;
            CloseInspection();
        }

        /// <summary>
        /// Runs in Start, after Awake recorded heldBase, and needs View and Session to be assigned.
        /// </summary>
        void InitializeEquipment()
        {
            if (HeldCamera)
            {
                gameObject.AddComponent<KeeperCameraForeground>().Initialize(View, HeldCamera);
                // The eye offset is the viewfinder renderer's centre relative to the held camera,
                // in View's local axes; if none is found it stays zero, and if several match, the
                // last one wins.
                foreach (var renderer in HeldCamera.GetComponentsInChildren<Renderer>(true))
                    if (renderer.name == "CameraViewfinder")
                        _cameraEyeOffset = View.transform.InverseTransformVector(renderer.bounds.center - HeldCamera.position);
                // Screen position of the eyepiece at rest; Update moves it toward screen centre as
                // aiming progresses.
                _restingEyeViewport = View.WorldToViewportPoint(View.transform.TransformPoint(heldBase + _cameraEyeOffset));
            }

            var flashlightObject = new GameObject("Keeper flashlight");
            // Parented to the view so the beam follows both yaw and pitch.
            flashlightObject.transform.SetParent(View.transform, false);
            flashlightObject.transform.localPosition = new Vector3(0.12f, -0.12f, 0.12f);
            Flashlight = flashlightObject.AddComponent<Light>();
            Flashlight.type = LightType.Spot;
            Flashlight.color = new Color(1f, 0.91f, 0.76f);
            Flashlight.range = 28f;
            Flashlight.spotAngle = 52f;
            Flashlight.innerSpotAngle = 26f;
            Flashlight.shadows = LightShadows.Soft;
            // Adds the HDRP light data before the lumen unit and intensity are set; the light
            // starts off.
            flashlightObject.AddComponent<HDAdditionalLightData>();
            Flashlight.lightUnit = UnityEngine.Rendering.LightUnit.Lumen;
            Flashlight.intensity = 1600f;
            Flashlight.enabled = false;

            Session.HelpVisible = false;
            // Fills slots from shots that already exist and sets the held model's visibility for
            // the starting state.
            SyncPhotos();
            RefreshCameraModel();
        }

        void ReadEquipmentInput()
        {
            if (!InputEnabled) return;
            // After game over only Esc is handled: it first tries to close an open result photo in
            // the HUD, and requests the menu only if none was closed.
            if (Session.GameOver)
            {
                if (BlockoutInput.Press("Esc"))
                {
                    var hud = FindAnyObjectByType<BlockoutHUD>();
                    if (!hud || !hud.CloseResultPhoto()) Session.RequestMenu();
                }
                return;
            }

            // Tab is read before the state checks below, so the UI can be toggled while sleeping
            // or in an encounter.
            if (BlockoutInput.Press("Tab")) ToggleUI();

            if (Session.GameOver || Session.Sleeping || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen)) return;

            for (int i = 0; i < 5; i++)
                if (BlockoutInput.Press(PhotoKeys[i])) SelectPhoto(i);
            if (BlockoutInput.Press("Q")) ToggleFlashlight();
            if (BlockoutInput.Press("E")) ToggleCamera();
            if (SelectedPhoto != null && !CameraEquipped)
            {
                // && binds tighter than ||, so this means Left without Sprint, or scroll up with a
                // locked cursor; scrolling up steps back one slot.
                if (!BlockoutInput.Sprint && BlockoutInput.Press("Left") || (Cursor.lockState == CursorLockMode.Locked && BlockoutInput.Scroll > 0f)) CyclePhoto(-1);
                if (!BlockoutInput.Sprint && BlockoutInput.Press("Right") || (Cursor.lockState == CursorLockMode.Locked && BlockoutInput.Scroll < 0f)) CyclePhoto(1);
            }
        }

        public BlockoutShot PhotoAt(int index) => index >= 0 && index < 5 ? _photoSlots[index] : null;

        /// <summary>
        /// First empties slots whose shot is no longer in the session, then puts each new shot into
        /// the lowest empty slot; shots beyond five occupied slots get no slot. If the selected
        /// slot emptied, selection and inspection are dropped.
        /// </summary>
        void SyncPhotos()
        {
            for (int i = 0; i < 5; i++)
                if (_photoSlots[i] != null && !Session.Shots.Contains(_photoSlots[i]))
                    _photoSlots[i] = null;
            foreach (var shot in Session.Shots)
            {
                if (Array.IndexOf(_photoSlots, shot) >= 0) continue;
                int empty = Array.IndexOf(_photoSlots, null);
                if (empty >= 0) _photoSlots[empty] = shot;
            }
            if (SelectedPhoto == null)
            {
                SelectedSlot = -1;
                CloseInspection();
            }
            RaisePresentationChanged();
        }

        /// <summary>
        /// Picking a photo puts the camera away, since photos are only shown with the camera
        /// unequipped.
        /// </summary>
        public void SelectPhoto(int index)
        {
            if (Session.GameOver || Session.Sleeping || Session.Busy || EncounterControlLocked || Session.Radio && Session.Radio.ControlsOpen) return;
            if (PhotoAt(index) == null) return;
            SelectedSlot = index;
            CameraEquipped = false;
            RefreshCameraModel();
            RaisePresentationChanged();
        }

        /// <summary>
        /// Searches up to five slots in the given direction and selects the first filled one; the
        /// +10 keeps the modulo non-negative, e.g. slot 0 going back gives (0 - 1 + 10) % 5 = 4.
        /// The current slot is the last one tried, so a single photo reselects itself.
        /// </summary>
        public void CyclePhoto(int direction)
        {
            for (int step = 1; step <= 5; step++)
            {
                int candidate = (SelectedSlot + direction * step + 10) % 5;
                if (PhotoAt(candidate) == null) continue;
                SelectPhoto(candidate);
                return;
            }
        }

        /// <summary>
        /// The target slot may be empty, which moves the photo; the selection follows the selected
        /// photo by identity rather than staying on its old index.
        /// </summary>
        public void SwapPhotos(int from, int to)
        {
            if (Session.Busy || Session.Sleeping || Session.GameOver || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen) || from == to || PhotoAt(from) == null || to < 0 || to >= 5) return;
            var selected = SelectedPhoto;
            (_photoSlots[from], _photoSlots[to]) = (_photoSlots[to], _photoSlots[from]);
            if (selected != null) SelectedSlot = Array.IndexOf(_photoSlots, selected);
            RaisePresentationChanged();
        }

        public void ToggleCamera()
        {
            if (Session.GameOver || Session.Sleeping || Session.Busy || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen))
                return;
            // Inspection is closed first because it is only valid while the camera is put away.
            CloseInspection();
            CameraEquipped = !CameraEquipped;
            RefreshCameraModel();
            RaisePresentationChanged();
        }

        /// <summary>
        /// Called every frame from Update and after state changes. Hiding is requested at 70% of
        /// the zoom so the blink darkens before the zoom ends; the swap itself still waits for full
        /// progress. Without the fade, the model hides exactly at full progress.
        /// </summary>
        public void RefreshCameraModel()
        {
            bool wantHidden = IsAiming && CameraAimProgress >= 0.7f;
            if (!_enableCameraFade)
            {
                _zoomCameraHidden = IsAiming && CameraMovementProgress >= 1f;
                _cameraBlinkTimer = -1f;
                CameraBlinkOpacity = 0f;
                _cameraReturnWaiting = false;
            }
            else if (_cameraBlinkTimer < 0f && (wantHidden != _zoomCameraHidden || _cameraReturnWaiting))
            {
                _cameraBlinkTimer = 0f;
                _blinkTargetHidden = wantHidden;
                _blinkSwapped = false;
            }
            else if (_cameraBlinkTimer >= 0f && !_blinkSwapped)
            {
                _blinkTargetHidden = wantHidden;
            }
            // The model is also hidden whenever the session is taking a photo, sleeping or
            // repairing the lamp, or an encounter has locked control.
            if (HeldCamera) HeldCamera.gameObject.SetActive(CameraEquipped && !_zoomCameraHidden && !Session.TakingPhoto && !Session.Sleeping && !Session.IsRepairingLamp && !EncounterControlLocked);
        }

        public void ToggleFlashlight()
        {
            if (!Flashlight || Session.GameOver || Session.Sleeping || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen)) return;
            Flashlight.enabled = !Flashlight.enabled;
            RaisePresentationChanged();
        }

        /// <summary>
        /// While the radio controls are open this always hides the UI rather than toggling it.
        /// </summary>
        public void ToggleUI() => SetUIHidden((Session.Radio && Session.Radio.ControlsOpen) || !UIHidden);

        void SetUIHidden(bool hidden)
        {
            UIHidden = hidden;
            if (UIHidden)
            {
                CloseInspection();
                // Hiding the UI also closes inspection and the radio controls.
                Session.Radio?.CloseControls();
            }
            if (CinematicEnvironment.Active) CinematicEnvironment.Active.CleanView = UIHidden;
            RaisePresentationChanged();
        }

        public void Interact()
        {
            if (IsInspecting || Session.GameOver || Session.Sleeping || Session.Busy || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen) || !Focused)
                return;
            Focused.Use(Session);
            RaisePresentationChanged();
        }

        public void ShootFromUI()
        {
            // Entry point for the UI's shoot control; unlike Update it does not check whether the
            // player is sleeping.
            if (CameraEquipped && !IsInspecting && (!Session.Radio || !Session.Radio.ControlsOpen))
                Session.Capture();
        }

        public void OpenInspection()
        {
            if (UIHidden || CameraEquipped || SelectedPhoto == null || IsInspecting || Session.Busy || Session.GameOver || EncounterControlLocked || (Session.Radio && Session.Radio.ControlsOpen))
                return;
            // Remembers the cursor lock so closing inspection can restore it.
            _inspectionWasLocked = Cursor.lockState == CursorLockMode.Locked;
            IsInspecting = true;
            LockCursor(false);
            RaisePresentationChanged();
        }

        public void CloseInspection()
        {
            if (!IsInspecting)
                return;
            IsInspecting = false;
            // After game over the cursor is left as it is.
            if (!Session.GameOver) LockCursor(_inspectionWasLocked);
            RaisePresentationChanged();
        }

        void RaisePresentationChanged() => PresentationChanged?.Invoke();

        readonly static string[] PhotoKeys = { "1", "2", "3", "4", "5" };
        /// <summary>
        /// Empty until Start builds them; an empty outline contains no point.
        /// </summary>
        Vector2[] _islandOutline = Array.Empty<Vector2>();
        Vector2[] _pierOutline = Array.Empty<Vector2>();
        /// <summary>
        /// Largest horizontal substep in metres for boundary checks.
        /// </summary>
        const float BoundaryStep = 0.15f;
        const float EdgeClearance = 0.05f;
        const int FootprintSamples = 16;

        /// <summary>
        /// Projects onto XZ every vertex of the terrace mesh colliders and all eight corners of
        /// each pier board box in the player's scene, then wraps each set in a convex hull. Without
        /// a terrace hull, only the pier hull admits points, so horizontal movement is refused
        /// everywhere else.
        /// </summary>
        void InitializeIslandBoundary()
        {
            var terrain = new List<Vector2>();
            var pier = new List<Vector2>();
            foreach (var root in gameObject.scene.GetRootGameObjects())
                foreach (var collider in root.GetComponentsInChildren<Collider>())
                {
                    if (collider is MeshCollider meshCollider && (collider.name == "COLL_Terrace" || collider.name == "SOLID_Terrace"))
                    {
                        foreach (var vertex in meshCollider.sharedMesh.vertices)
                        {
                            var world = meshCollider.transform.TransformPoint(vertex);
                            terrain.Add(new Vector2(world.x, world.z));
                        }
                        continue;
                    }
                    if (collider is BoxCollider box && collider.name.StartsWith("Pier · weathered board ", StringComparison.Ordinal))
                        for (int x = -1; x <= 1; x += 2)
                            for (int y = -1; y <= 1; y += 2)
                                for (int z = -1; z <= 1; z += 2)
                                {
                                    var corner = box.center + Vector3.Scale(box.size * 0.5f, new Vector3(x, y, z));
                                    var world = box.transform.TransformPoint(corner);
                                    pier.Add(new Vector2(world.x, world.z));
                                }
                }
            _islandOutline = WalkableHull(terrain);
            _pierOutline = WalkableHull(pier);
            if (_islandOutline.Length < 3)
                Debug.LogError("Island movement boundary requires COLL_Terrace or SOLID_Terrace in the player scene.", this);
        }

        /// <summary>
        /// Splits the move into equal substeps of at most 0.15 m horizontally, e.g. 0.4 m becomes
        /// ceil(2.67) = 3 steps of about 0.133 m.
        /// </summary>
        void MoveOnIsland(Vector3 displacement)
        {
            int steps = Mathf.Max(1, Mathf.CeilToInt(new Vector2(displacement.x, displacement.z).magnitude / BoundaryStep));
            var step = displacement / steps;
            for (int i = 0; i < steps; i++)
            {
                var origin = transform.position;
                var attempt = step;
                // If the full substep leaves the walkable area, it slides along one axis,
                // preferring the larger one when both are allowed, or else keeps only the vertical
                // part.
                if (!CanStandOnIsland(origin + attempt))
                {
                    var xOnly = new Vector3(step.x, step.y, 0f);
                    var zOnly = new Vector3(0f, step.y, step.z);
                    bool canUseX = CanStandOnIsland(origin + xOnly);
                    bool canUseZ = CanStandOnIsland(origin + zOnly);
                    attempt = canUseX && (!canUseZ || Mathf.Abs(step.x) >= Mathf.Abs(step.z)) ? xOnly : canUseZ ? zOnly : new Vector3(0f, step.y, 0f);
                }
                motor.Move(attempt);
                // Only reverts when the player started inside, so a player already outside the
                // outline can still walk back in.
                if (CanStandOnIsland(origin) && !CanStandOnIsland(transform.position))
                {
                    // Never retain a later combination of legal axis moves that steps past the edge.
                    motor.enabled = false;
                    // The controller is turned off around the direct position write so it does not
                    // keep its own position.
                    transform.position = origin;
                    motor.enabled = true;
                }
            }
        }

        /// <summary>
        /// The centre and 16 points on a circle of controller radius plus skin width plus 0.05 m
        /// must each lie in the island or pier hull; each sample is tested on its own, so the
        /// footprint may straddle the two.
        /// </summary>
        bool CanStandOnIsland(Vector3 position)
        {
            var centre = new Vector2(position.x, position.z);
            if (!ContainsWalkablePoint(centre)) return false;
            float footprint = motor.radius + motor.skinWidth + EdgeClearance;
            for (int i = 0; i < FootprintSamples; i++)
            {
                float angle = i * Mathf.PI * 2f / FootprintSamples;
                var offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * footprint;
                if (!ContainsWalkablePoint(centre + offset)) return false;
            }
            return true;
        }

        bool ContainsWalkablePoint(Vector2 point) => ContainsConvexPoint(_islandOutline, point) || ContainsConvexPoint(_pierOutline, point);

        /// <summary>
        /// Assumes a counter-clockwise hull: the point must be left of, or within 1e-5 of, every
        /// edge; outlines with fewer than three vertices contain nothing.
        /// </summary>
        static bool ContainsConvexPoint(Vector2[] outline, Vector2 point)
        {
            if (outline.Length < 3) return false;
            for (int i = 0; i < outline.Length; i++)
            {
                if (WalkableCross(outline[i], outline[(i + 1) % outline.Length], point) < -0.00001f) return false;
            }
            return true;
        }

        /// <summary>
        /// Monotone-chain hull: sorts the list in place by x then y, builds the lower chain then
        /// the upper chain, dropping collinear points (cross &lt;= 0); the last point repeats the
        /// first and is removed, leaving a counter-clockwise outline.
        /// </summary>
        static Vector2[] WalkableHull(List<Vector2> points)
        {
            if (points.Count < 3) return Array.Empty<Vector2>();
            points.Sort(static (a, b) => a.x == b.x ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
            var hull = new List<Vector2>();
            foreach (var point in points)
            {
                while (hull.Count >= 2 && WalkableCross(hull[^2], hull[^1], point) <= 0f) hull.RemoveAt(hull.Count - 1);
                hull.Add(point);
            }
            int lower = hull.Count;
            for (int i = points.Count - 2; i >= 0; i--)
            {
                while (hull.Count > lower && WalkableCross(hull[^2], hull[^1], points[i]) <= 0f) hull.RemoveAt(hull.Count - 1);
                hull.Add(points[i]);
            }
            hull.RemoveAt(hull.Count - 1);
            return hull.ToArray();
        }

        /// <summary>
        /// 2D cross product of a→b and a→point, positive when the point lies to the left, e.g.
        /// a(0,0), b(1,0), point(0,1) gives 1.
        /// </summary>
        static float WalkableCross(Vector2 a, Vector2 b, Vector2 point) =>
            (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);

        Vector3 _leviathanEuler;
        Vector3 _leviathanOffset;
        /// <summary>
        /// The applied values are kept separately so removal undoes exactly what was added, even if
        /// new values were set since.
        /// </summary>
        Vector3 _appliedLeviathanOffset;
        Quaternion _appliedLeviathanRotation = Quaternion.identity;
        bool _hasLeviathanShake;
        /// <summary>
        /// New values take effect on the next Update after look is applied; all-zero values remove
        /// the current shake at once.
        /// </summary>
        public void SetLeviathanShake(Vector3 euler, Vector3 offset)
        {
            _leviathanEuler = euler;
            _leviathanOffset = offset;
            if (euler == Vector3.zero && offset == Vector3.zero) RemoveLeviathanShake();
        }

        /// <summary>
        /// Composes the shake onto the view's local pose after look has been set; Update removes it
        /// at the start of the next frame, so it never builds up into the pitch.
        /// </summary>
        void ApplyLeviathanShake()
        {
            if (!View || (_leviathanEuler == Vector3.zero && _leviathanOffset == Vector3.zero)) return;
            _appliedLeviathanRotation = Quaternion.Euler(_leviathanEuler);
            _appliedLeviathanOffset = _leviathanOffset;
            View.transform.localRotation *= _appliedLeviathanRotation;
            View.transform.localPosition += _appliedLeviathanOffset;
            _hasLeviathanShake = true;
        }

        void RemoveLeviathanShake()
        {
            if (!_hasLeviathanShake || !View) return;
            View.transform.localRotation *= Quaternion.Inverse(_appliedLeviathanRotation);
            View.transform.localPosition -= _appliedLeviathanOffset;
            _hasLeviathanShake = false;
        }

        bool _repairViewActive, _cursorBeforeRepair, _uiBeforeRepair;
        Vector3 _viewBeforeRepair, _cameraEyeOffset, _restingEyeViewport;
        Quaternion _rotationBeforeRepair;
        float _fovBeforeRepair;
        /// <summary>
        /// Saves the view's local pose, FOV, cursor and UI state for EndLampRepairView, drops
        /// aiming, clears the blink and momentum, and locks the cursor so look input can drive the
        /// lever. A second call while active does nothing.
        /// </summary>
        public void BeginLampRepairView()
        {
            if (_repairViewActive) return;
            CloseInspection();
            // The shake applied this frame is taken off first, so it is not saved into the view.
            RemoveLeviathanShake();
            _repairViewActive = true;
            _uiBeforeRepair = UIHidden;
            _viewBeforeRepair = View.transform.localPosition;
            _rotationBeforeRepair = View.transform.localRotation;
            _fovBeforeRepair = View.fieldOfView;
            _cursorBeforeRepair = Cursor.lockState == CursorLockMode.Locked;
            _cameraAimed = false;
            ResetRepairCameraFade();
            _zoomAudio.Stop();
            velocity = Vector3.zero;
            LockCursor(true);
            RefreshCameraModel();
            RaisePresentationChanged();
        }
        void UpdateLampRepairView()
        {
            var repair = Session.RepairMechanism;
            // A missing or unready mechanism cancels the repair through the session instead of
            // steering the view.
            if (!repair || !repair.Ready)
            {
                Session.CancelLampRepair();
                return;
            }

            // Frame-rate independent smoothing: at 60 fps, 1 - exp(-0.2) ≈ 0.18 of the remaining
            // gap is closed each frame.
            float move = 1f - Mathf.Exp(-Time.deltaTime * 12f);
            View.transform.position = Vector3.Lerp(View.transform.position, repair.ViewPosition, move);
            View.transform.rotation = Quaternion.Slerp(View.transform.rotation, Quaternion.LookRotation(repair.ViewTarget - repair.ViewPosition, Vector3.up), move);
            View.fieldOfView = Mathf.Lerp(View.fieldOfView, 60f, move);
            // Only horizontal look moves the lever, scaled by 0.10.
            if (InputEnabled && Cursor.lockState == CursorLockMode.Locked)
                Session.MoveLampLever(BlockoutInput.Look.x * 0.10f, Time.deltaTime);
        }
        /// <summary>
        /// Restores the saved local pose and FOV; the cursor stays unlocked after game over, and
        /// SetUIHidden runs last, which also raises PresentationChanged.
        /// </summary>
        public void EndLampRepairView()
        {
            if (!_repairViewActive) return;
            _repairViewActive = false;
            View.transform.localPosition = _viewBeforeRepair;
            View.transform.localRotation = _rotationBeforeRepair;
            View.fieldOfView = _fovBeforeRepair;
            LockCursor(!Session.GameOver && _cursorBeforeRepair);
            ResetRepairCameraFade();
            RefreshCameraModel();
            SetUIHidden(_uiBeforeRepair);
        }
        /// <summary>
        /// Clears any blink so the held model can show again at once.
        /// </summary>
        void ResetRepairCameraFade()
        {
            _cameraReturnWaiting = false;
            _cameraBlinkTimer = -1f;
            _zoomCameraHidden = false;
            _blinkTargetHidden = false;
            _blinkSwapped = false;
            CameraBlinkOpacity = 0f;
        }

        public bool InvertLookY { get; internal set; }
        public float LookSensitivity { get; internal set; } = 1f;
        public bool InputEnabled = true;
        public bool EncounterControlLocked { get; internal set; }
        /// <summary>
        /// Sets up the fade defaults, audio and controller; the app keeps running in the
        /// background.
        /// </summary>
        void Awake()
        {
            InitializeCameraFade();
            InitializePlayerAudio();
            motor = GetComponent<CharacterController>();
            heldBase = HeldCamera ? HeldCamera.localPosition : Vector3.zero;
            Application.runInBackground = true;
        }

        /// <summary>
        /// The boundary needs the scene's colliders; equipment needs Session and the heldBase
        /// recorded in Awake.
        /// </summary>
        void Start()
        {
            InitializeIslandBoundary();
            InitializeEquipment();
            LockCursor(true);
        }

        /// <summary>
        /// The cursor is hidden whenever it is locked.
        /// </summary>
        public void LockCursor(bool value) { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; Cursor.visible = !value; }

        /// <summary>
        /// Removes the shake first so it is not carried into the new pose. The view is taken to sit
        /// 1.65 m above the position: yaw turns the body, and pitch is minus the elevation angle,
        /// e.g. a target 1 m up and 1 m away gives -45° (looking up), clamped to ±80°.
        /// </summary>
        public void Teleport(Vector3 position, Vector3 lookAt)
        {
            RemoveLeviathanShake();
            if (!motor) motor = GetComponent<CharacterController>();
            motor.enabled = false;
            transform.position = position;
            motor.enabled = true;
            velocity = Vector3.zero;
            var direction = lookAt - (position + Vector3.up * 1.65f);
            transform.rotation = Quaternion.Euler(0f, Quaternion.LookRotation(direction).eulerAngles.y, 0f);
            pitch = Mathf.Clamp(-Mathf.Atan2(direction.y, new Vector2(direction.x, direction.z).magnitude) * Mathf.Rad2Deg, -80f, 80f);
            View.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        void Update()
        {
            // Both run before any early return, so a shake applied last frame never stays on while
            // a menu is open.
            UpdateCameraBlink();
            RemoveLeviathanShake();
            if (Session.MenuOpen)
                return;
            // An Esc press outside game over ends the frame here, so it reaches nothing below.
            if (!Session.GameOver && BlockoutInput.Press("Esc"))
                return;
            ReadEquipmentInput();
            // Checked again because the equipment input may have requested the menu.
            if (Session.MenuOpen)
                return;
            if (Session.IsRepairingLamp)
            {
                UpdateLampRepairView();
                return;
            }

            bool controlling = InputEnabled && Cursor.lockState == CursorLockMode.Locked && !Session.GameOver && !Session.Sleeping && !IsInspecting && !EncounterControlLocked && !(Session.Radio && Session.Radio.ControlsOpen);
            bool aiming = controlling && CameraEquipped && BlockoutInput.Aim;
            if (_cameraAimed != aiming)
            {
                // Releasing aim while the camera is still partly raised marks a return, which
                // freezes zoom and held placement until the blink covers the screen.
                _cameraReturnWaiting = _enableCameraFade && !aiming && CameraMovementProgress > 0f;
                _cameraAimed = aiming;
                if (aiming)
                {
                    PlayZoomAudio();
                }
                else _zoomAudio.Stop();
                RaisePresentationChanged();
            }
            // The return is cleared once a showing blink reaches full black, so zooming out
            // happens behind the black screen.
            if (_cameraReturnWaiting && _cameraBlinkTimer >= 0f && !_blinkTargetHidden && CameraBlinkOpacity >= 1f) _cameraReturnWaiting = false;
            if (controlling)
            {
                var look = BlockoutInput.Look * LookSensitivity;
                if (InvertLookY) look.y = -look.y;
                // Yaw turns the body and pitch tilts only the view, clamped to ±82°.
                transform.Rotate(0f, look.x, 0f);
                pitch = Mathf.Clamp(pitch - look.y, -82f, 82f);
                View.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
            ApplyLeviathanShake();

            var input = controlling ? BlockoutInput.Move : Vector2.zero;
            // Walk is 2.7 m/s and sprint 4.1 m/s along the body's facing.
            var targetVelocity = (transform.right * input.x + transform.forward * input.y) * (BlockoutInput.Sprint ? 4.1f : 2.7f);
            if (Session.Sleeping || EncounterControlLocked || Session.GameOver) targetVelocity = Vector3.zero;
            // While grounded, downward speed is reset to -2 so the controller stays pressed to the
            // ground instead of building up fall speed.
            if (motor.isGrounded && velocity.y < 0) velocity.y = -2f;
            // A 4.5 m/s jump against 18 m/s² gravity rises about 4.5² / 36 = 0.56 m.
            if (controlling && BlockoutInput.Press("Space") && motor.isGrounded && !Session.Sleeping) velocity.y = 4.5f;
            velocity.y -= 18f * Time.deltaTime;

            var before = transform.position;
            // When locked or sleeping, velocity is zeroed so gravity does not build up for later.
            if (!EncounterControlLocked && !Session.Sleeping)
                MoveOnIsland((targetVelocity + velocity) * Time.deltaTime);
            else
                velocity = Vector3.zero;
            Travelled += Vector3.Distance(before, transform.position);
            UpdateFootstepAudio(before, controlling && targetVelocity.sqrMagnitude > 0.01f);

            // Falling below y = -2 respawns at Spawn; LookAtSpawn must then be assigned too.
            if (transform.position.y < -2f && Spawn)
            {
                Respawns++;
                Teleport(Spawn.position, LookAtSpawn.position);
                Session.Notify("Вернулись на площадку у входа.");
            }

            var oldFocus = Focused;
            Focused = null;
            // Looks 3.4 m ahead and includes triggers; GetComponentInParent lets child colliders
            // focus their interactable.
            if (Physics.Raycast(View.transform.position, View.transform.forward, out var hit, 3.4f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide))
                Focused = hit.collider.GetComponentInParent<BlockoutInteractable>();
            if (oldFocus != Focused) RaisePresentationChanged();
            if (controlling && BlockoutInput.Press("F")) Interact();
            // Shooting captures with the camera out, and otherwise opens the selected photo when
            // the UI is visible.
            if (controlling && BlockoutInput.Shoot && !Session.Sleeping)
            {
                if (CameraEquipped) Session.Capture();
                else if (!UIHidden && SelectedPhoto != null) OpenInspection();
            }
            // Eases toward 40° when aimed or 72° at rest, at a rate of 10 per second; it is frozen
            // during an encounter lock or a pending return.
            if (!EncounterControlLocked && !_cameraReturnWaiting) View.fieldOfView = Mathf.Lerp(View.fieldOfView, _cameraAimed ? 40f : 72f, Time.deltaTime * 10f);
            // Runs after the FOV update so the hide thresholds see this frame's zoom progress.
            RefreshCameraModel();
            kick = Mathf.MoveTowards(kick, 0f, Time.deltaTime * 4f);
            if (HeldCamera && !_cameraReturnWaiting)
            {
                float walk = targetVelocity.magnitude > 0.1f && motor.isGrounded ? Mathf.Sin(Time.time * 10f) * 0.012f : 0f;
                float movementProgress = CameraMovementProgress;
                // Moves the eyepiece from its resting screen point toward screen centre, just in
                // front of the lens, as zoom progresses; subtracting the eye offset places the
                // camera so its eyepiece lands there. Walk bob fades out while aiming, and kick
                // pulls the camera back and tilts it.
                var eyeViewport = Vector3.Lerp(_restingEyeViewport, new Vector3(0.5f, 0.5f, 0.08f), movementProgress);
                var eyePosition = View.transform.InverseTransformPoint(View.ViewportToWorldPoint(eyeViewport)) - _cameraEyeOffset
                                  + new Vector3(0f, walk * (1f - movementProgress), -kick * 0.065f);
                HeldCamera.localPosition = eyePosition;
                HeldCamera.localRotation = Quaternion.Euler(-kick * 9f, 0f, Mathf.Sin(Time.time * 1.7f) * 0.6f);
            }
        }

        /// <summary>
        /// Starts the recoil that Update decays and applies to the held camera.
        /// </summary>
        public void ShutterKick() => kick = 1f;
    }
}
