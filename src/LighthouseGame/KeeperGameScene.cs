/*
 * Runs the gameplay scene around a BlockoutSession: it loads and applies saved menu settings,
 * starts the run and builds a pause menu, deferring this to Start on the first enable and redoing
 * it on later re-enables. Update routes Escape through a chain of smaller actions before toggling
 * pause. Pause saves cursor, audio and time scale, and ReleasePause puts them back. Session events
 * record captured photos and best results in a PhotoArchive. They also lead back to the main menu,
 * whose async load sets a loading flag that stops further input, pausing and loads.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LighthouseGame
{
    /// <summary>
    /// Order 150 makes this component's event functions run after those of components with a lower
    /// execution order.
    /// </summary>
    [DefaultExecutionOrder(150)]
    public sealed class KeeperGameScene : MonoBehaviour
    {
        public const string ScenePath = "Assets/Scenes/LighthouseBlockout.unity";
        private KeeperMenu _pauseMenu;
        private BlockoutHUD _pauseHud;
        /// <summary>
        /// Values saved by Pause and restored by ReleasePause, so pausing does not lose a cursor
        /// lock, audio pause or time scale set elsewhere.
        /// </summary>
        private bool _cursorBeforePause;
        private bool _audioBeforePause;
        private float _timeBeforePause;
        [SerializeField] private BlockoutSession _session;
        private PhotoArchive _archive;

        public PhotoArchive Archive => _archive;
        public MenuSettings AppliedSettings { get; private set; }
        public bool IsPaused { get; private set; }
        private MenuBackdrop _backdrop;
        /// <summary>
        /// Set while the main menu scene loads; blocks Escape handling, pausing and a second load.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Lets OnEnable tell the first enable, handled by Start, from later re-enables.
        /// </summary>
        private bool _started;

        private void InitializePause()
        {
            if (_pauseMenu) return;
            _pauseHud = FindAnyObjectByType<BlockoutHUD>();
            // The object starts inactive so KeeperMenu is set up by InitializePause before Unity
            // runs its Awake and OnEnable on activation.
            GameObject menu = new("Keeper pause menu");
            menu.SetActive(false);
            _pauseMenu = menu.AddComponent<KeeperMenu>();
            _pauseMenu.InitializePause(this, _session.Player.View, _backdrop);
            menu.SetActive(true);
        }

        private void Update()
        {
            if (_loading || _session.GameOver || !_session.Player.InputEnabled) return;
            if (!BlockoutInput.Press("Esc")) return;
            // Escape goes to the first action that applies in this chain: an open menu choice, a
            // HUD drag, a lamp repair, radio controls, an inspection, and only then the pause
            // toggle.
            if (_pauseMenu && _pauseMenu.TryCloseChoiceOnEscape()) return;
            if (_pauseHud && _pauseHud.TryCancelDragOnEscape()) return;
            // Lamp repair is cancelled only while unpaused, so Escape in the pause menu resumes
            // instead.
            if (_session.IsRepairingLamp && !IsPaused)
            {
                _session.CancelLampRepair();
                return;
            }
            if (_session.Radio && _session.Radio.ControlsOpen)
            {
                _session.Radio.CloseControls();
                return;
            }
            if (_session.Player.IsInspecting) { _session.Player.CloseInspection(); return; }
            if (IsPaused) Resume();
            else Pause();
        }

        public void Pause()
        {
            // The pause menu exists only after InitializePause, so pausing is refused before then.
            if (IsPaused || _loading || _session.GameOver || !_pauseMenu) return;
            _session.Player.CloseInspection();
            _session.Radio?.CloseControls();
            // The values must be saved before the lines below overwrite them.
            _cursorBeforePause = Cursor.lockState == CursorLockMode.Locked;
            _audioBeforePause = AudioListener.pause;
            _timeBeforePause = Time.timeScale;
            IsPaused = true;
            _session.MenuOpen = true;
            // A time scale of 0 freezes time-scaled gameplay until ReleasePause restores the saved
            // value.
            Time.timeScale = 0;
            AudioListener.pause = true;
            _session.Player.LockCursor(false);
            if (_pauseHud && _pauseHud.Root is { } blockedHud)
            {
                _pauseHud.CancelDrag();
                blockedHud.SetEnabled(false);
            }
            _pauseMenu.ShowPause();
        }

        public void Resume()
        {
            if (!IsPaused || _loading) return;
            _pauseMenu.HidePause();
            ReleasePause(true);
        }

        private void ReleasePause(bool restoreCursor)
        {
            if (!IsPaused) return;
            IsPaused = false;
            Time.timeScale = _timeBeforePause;
            AudioListener.pause = _audioBeforePause;
            // While a scene load is under way the session keeps reporting an open menu.
            _session.MenuOpen = _loading;
            if (_pauseHud && _pauseHud.Root is { } hud) hud.SetEnabled(true);
            // Callers pass false to leave the cursor unlocked, as on game over or when loading the
            // menu.
            if (restoreCursor) _session.Player.LockCursor(_cursorBeforePause);
        }

        private void OnEnable()
        {
            if (!_session || !_session.Player)
            {
                Debug.LogError("Gameplay scene requires its session and player references.", this);
                enabled = false;
                return;
            }
            // Created on every enable from the session's current best, under
            // persistentDataPath/BestPhotos.
            _archive = new PhotoArchive(Path.Combine(Application.persistentDataPath, "BestPhotos"), _session.Best);
            _session.PhotoCaptured += PhotoCaptured;
            _session.StateChanged += SessionChanged;
            _session.MenuRequested += ReturnToMenu;
            // On the first enable these wait for Start; later enables reapply settings and rebuild
            // the pause menu that OnDisable destroyed.
            if (_started)
            {
                ApplySettings();
                InitializePause();
            }
        }

        private void Start()
        {
            _started = true;
            ApplySettings();
            // Settings are applied before the run begins, and the pause menu is built after it.
            _session.BeginRun();
            InitializePause();
        }

        private void ApplySettings()
        {
            string path = Path.Combine(Application.persistentDataPath, "menu-settings.json");
            AppliedSettings = MenuSettings.Load(path, out _);
            ApplySettings(AppliedSettings);
        }

        internal void ApplySettings(MenuSettings settings)
        {
            // A clone is stored so later changes to the caller's object do not alter
            // AppliedSettings.
            AppliedSettings = settings.Clone();
            MenuSettings.PreviewInterfaceScale(settings.InterfaceScale);
            // Percent settings map to 0–1 volumes, e.g. Master 80 gives 0.8.
            AudioListener.volume = settings.Master / 100f;
            var ambience = CinematicEnvironment.Active ? CinematicEnvironment.Active.Ambience : null;
            if (ambience)
            {
                ambience.UserVolume = settings.Ambience / 100f;
                ambience.MenuMultiplier = 1f;
                ambience.EffectsVolume = settings.Effects / 100f;
            }
            QualitySettings.vSyncCount = settings.VSync ? 1 : 0;
            // A FrameLimit of 0 becomes -1, Unity's value for the platform default rate; any other
            // value is used as is, e.g. 144 stays 144.
            Application.targetFrameRate = settings.FrameLimit == 0 ? -1 : settings.FrameLimit;
            _session.Player.LookSensitivity = settings.Sensitivity;
            _session.Player.InvertLookY = settings.InvertY;
            // Skipped in the editor; Display 0 gives a borderless full-screen window, 1 exclusive
            // full screen, and any other value a window.
            if (!Application.isEditor)
                Screen.SetResolution(settings.Width, settings.Height,
                    settings.Display == 0 ? FullScreenMode.FullScreenWindow
                    : settings.Display == 1 ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed);
            // The backdrop is created once; later calls only update its page, brightness and
            // glitch flag.
            if (!_backdrop)
            {
                _backdrop = gameObject.AddComponent<MenuBackdrop>();
                _backdrop.Initialize(_session.Player.View);
            }
            _backdrop.Page = -1;
            _backdrop.Brightness = settings.Brightness / 100f;
            _backdrop.Glitches = false;
        }

        public void ReturnToMenu()
        {
            // Leaving for the menu is allowed only after game over or while paused, and never
            // during a load.
            if (_loading || (!_session.GameOver && !IsPaused)) return;
            try
            {
                // A scene missing from the build throws here and is handled by the catch below.
                if (!Application.CanStreamedLevelBeLoaded(KeeperMenu.ScenePath))
                    throw new InvalidOperationException("Main menu scene is not included in the build.");
                _loading = true;
                _session.MenuOpen = true;
                _session.Player.LockCursor(false);
                _archive.RecordBest(_session.Best);
                SceneManager.LoadSceneAsync(KeeperMenu.ScenePath);
                // The pause is released only after the load has started, and the cursor is left
                // unlocked.
                ReleasePause(false);
            }
            catch (Exception exception)
            {
                // Rolls back the loading state so the player can try again; the menu flag follows
                // whether the pause menu is still open.
                _loading = false;
                _session.MenuOpen = IsPaused;
                Debug.LogError($"Cannot load main menu scene: {exception.Message}", this);
                _session.Notify("Не удалось открыть главное меню. Попробуйте ещё раз.");
            }
        }

        private void PhotoCaptured(BlockoutShot shot, bool isRun)
        {
            // A notice appears only when recording fails and the archive has an error message.
            if (!_archive.Record(shot, _session.Score, isRun) && !string.IsNullOrEmpty(_archive.Error))
                _session.Notify(_archive.Error);
        }

        private void SessionChanged()
        {
            // This check runs on every state change, so each change while the game is over records
            // the best result again.
            if (_session.GameOver)
            {
                // The pause menu is closed without restoring the cursor lock.
                if (IsPaused) { _pauseMenu.HidePause(); ReleasePause(false); }
                _archive.RecordBest(_session.Best);
            }
        }

        private void OnDisable()
        {
            // The cursor lock is restored unless a menu load is under way.
            ReleasePause(!_loading);
            // The pause menu and backdrop destroyed here are rebuilt by OnEnable once Start has
            // run.
            if (_pauseMenu) Destroy(_pauseMenu.gameObject);
            if (_session)
            {
                _session.PhotoCaptured -= PhotoCaptured;
                _session.StateChanged -= SessionChanged;
                _session.MenuRequested -= ReturnToMenu;
            }
            if (_backdrop) Destroy(_backdrop);
        }
    }
}
