/*
 * Runs a UI Toolkit menu in one of two modes: the main-menu scene (home, settings, photo gallery,
 * quit dialog) or, once InitializePause has set _pauseGame before OnEnable runs, an in-game pause
 * overlay. OnEnable loads saved settings and the photo archive, creates a runtime panel, clones
 * the menu layout, wires the buttons and builds the settings controls; OnDisable tears all of it
 * down again. Settings are edited in _draft, pushed into the controls by RenderSettings and
 * previewed live, and only SaveSettings copies the draft into _saved and writes it to disk.
 * Leaving the settings page throws the draft away. A display-mode change waits behind a 15-second
 * confirmation dialog that reverts unless confirmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TextCore.Text;
using UnityEngine.UIElements;

namespace LighthouseGame
{
    /// <summary>
    /// Order 150 runs this component's Unity callbacks after scripts at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(150)]
    public sealed class KeeperMenu : MonoBehaviour
    {
        public const string ScenePath = "Assets/Scenes/MainMenu.unity";
        /// <summary>
        /// Play checks that this scene can be loaded before it starts the async load.
        /// </summary>
        const string GameplayScenePath = "Assets/Scenes/LighthouseBlockout.unity";
        /// <summary>
        /// Number formatting uses ru-RU, so "N0" groups thousands with a space-style separator
        /// (12345 becomes "12 345") and "0.0" uses a decimal comma (1.5 becomes "1,5").
        /// </summary>
        static readonly CultureInfo Russian = CultureInfo.GetCultureInfo("ru-RU");
        /// <summary>
        /// Index of the photo in the viewer. OpenPhoto wraps it into range.
        /// </summary>
        int _currentPhoto;
        /// <summary>
        /// Gallery card that gets focus back when the viewer closes. ClearGallery resets it because
        /// the card is discarded.
        /// </summary>
        Button _photoReturn;
        /// <summary>
        /// Texture loaded just for the viewer, separate from the gallery thumbnails. It is
        /// destroyed whenever it is replaced or the viewer closes.
        /// </summary>
        Texture2D _viewerTexture;

        /// <summary>
        /// Required: OnEnable disables the component without it. InitializePause overwrites it in
        /// pause mode.
        /// </summary>
        [SerializeField] Camera _camera;
        /// <summary>
        /// Optional looping music. Its volume follows the ambience setting.
        /// </summary>
        [SerializeField] AudioSource _music;
        UIDocument _document;
        PanelSettings _panel;
        VisualElement _root;
        MenuBackdrop _backdrop;
        AudioSource _testAudio;
        /// <summary>
        /// Settings last loaded or saved. Only SaveSettings replaces it, always with a clone.
        /// </summary>
        MenuSettings _saved;
        /// <summary>
        /// Working copy edited by the controls. It is recloned from _saved whenever the settings
        /// page opens or closes and on cancel.
        /// </summary>
        MenuSettings _draft;
        PhotoArchive _archive;
        string _settingsPath;
        /// <summary>
        /// Set by Start, so that later re-enables call OpenHome directly from OnEnable.
        /// </summary>
        bool _started;
        /// <summary>
        /// True while the gameplay scene loads. It makes IsOpen false and blocks OpenHome.
        /// </summary>
        bool _loading;
        /// <summary>
        /// Repeating 100 ms task that drives the display-confirmation countdown. It is paused in
        /// OnDisable.
        /// </summary>
        IVisualElementScheduledItem _clock;
        /// <summary>
        /// Confirm and cancel actions of the dialog currently shown. HideDialog clears both.
        /// </summary>
        Action _confirm;
        Action _cancel;
        /// <summary>
        /// Element that had focus before the dialog opened. HideDialog refocuses it.
        /// </summary>
        VisualElement _dialogReturn;
        FontAsset _displayFont;
        /// <summary>
        /// Non-null switches the component into pause-overlay mode.
        /// </summary>
        KeeperGameScene _pauseGame;
        bool _pauseVisible;
        /// <summary>
        /// At most one dropdown is open at a time, and all of them share the single "choice-popup"
        /// element.
        /// </summary>
        Choice _openChoice;
        /// <summary>
        /// Index of the highlighted popup option, which also matches the popup's child index.
        /// </summary>
        int _choiceHighlight;
        /// <summary>
        /// These fields hold the pending display change: the revert deadline in unscaled seconds
        /// and the resolution and mode to restore on cancel or timeout.
        /// </summary>
        bool _displayPending;
        float _displayDeadline;
        int _previousWidth;
        int _previousHeight;
        FullScreenMode _previousMode;
        /// <summary>
        /// One of "home", "settings", "gallery" or "pause". ShowPage sets it.
        /// </summary>
        string _page = "home";
        string _section = "audio";
        /// <summary>
        /// Controls keyed by their element name. BuildSettings fills these and OnDisable clears
        /// them, so that the next BuildSettings can Add the same keys without a duplicate-key
        /// exception.
        /// </summary>
        readonly Dictionary<string, OpticalSlider> _sliders = new Dictionary<string, OpticalSlider>();
        readonly Dictionary<string, Label> _values = new Dictionary<string, Label>();
        readonly Dictionary<string, Toggle> _toggles = new Dictionary<string, Toggle>();
        readonly Dictionary<string, Choice> _choices = new Dictionary<string, Choice>();
        /// <summary>
        /// Thumbnail textures created for the gallery. This class owns them and destroys them in
        /// ClearGallery.
        /// </summary>
        readonly List<Texture2D> _archiveImages = new List<Texture2D>();

        /// <summary>
        /// Custom dropdown state. Selected indexes Options, and Changed receives a chosen index and
        /// writes the matching value into _draft.
        /// </summary>
        sealed class Choice
        {
            internal Button Button;
            internal Label Value;
            internal string[] Options;
            internal int Selected;
            internal Action<int> Changed;
        }

        /// <summary>
        /// Rebuilds the gallery from scratch. Photo 0 becomes the hero card at the front of the
        /// featured row, photos 1–2 go into its side column, and the rest go straight into the
        /// grid. With 5 photos, cards 3 and 4 follow the featured row in the grid.
        /// </summary>
        void RenderGallery()
        {
            // Destroys the previous render's textures, so repeated visits don't pile up
            // thumbnails.
            ClearGallery();
            Text("best-score", _archive.Data.Best.ToString("N0", Russian) + " очков");
            Text("archive-status", _archive.Error ?? "");
            Show("empty-archive", _archive.Data.Photos.Count == 0);
            var grid = _root.Q("photo-grid");
            VisualElement featuredRow = new VisualElement { name = "featured-row" };
            featuredRow.AddToClassList("featured-row");
            VisualElement side = new VisualElement();
            side.AddToClassList("featured-side");
            featuredRow.Add(side);
            // The featured row is attached only when there is at least one photo, while the
            // empty-archive notice shows when there are none.
            if (_archive.Data.Photos.Count > 0) grid.Add(featuredRow);
            if (_archive.Data.Photos.Count <= 3) featuredRow.style.marginBottom = 0;
            // Outside compact layout the row fills the screen minus 235 px, with a 350 px floor. A
            // root height of 800 gives 565, and a height of 500 gives 350. Resize recalculates the
            // same value.
            if (!_root.Q("menu").ClassListContains("compact"))
                featuredRow.style.height = Mathf.Max(350f, _root.resolvedStyle.height - 235f);
            for (int i = 0; i < _archive.Data.Photos.Count; i++)
            {
                // Copy of the loop variable so that each click closure opens its own photo.
                int index = i;
                ArchivedPhoto photo = _archive.Data.Photos[i];
                Button card = new Button { name = "archive-photo-" + i };
                card.AddToClassList("photo-card");
                if (i == 0) card.AddToClassList("hero");
                // Marks the last card of the featured block. With 2 photos Min(2, 1) = 1 marks
                // card 1, and with a single photo card 0 is both hero and last-featured.
                if (i == Mathf.Min(2, _archive.Data.Photos.Count - 1)) card.AddToClassList("last-featured");
                card.clicked += () => { _photoReturn = card; OpenPhoto(index); };
                // A null texture shows a placeholder label instead. Loaded textures are recorded
                // for later destruction.
                Texture2D texture = _archive.LoadImage(photo);
                if (texture)
                {
                    _archiveImages.Add(texture);
                    Image image = new Image { image = texture, scaleMode = ScaleMode.ScaleAndCrop };
                    image.AddToClassList("photo-image");
                    card.Add(image);
                }
                else
                {
                    Label missing = new Label("Изображение недоступно");
                    missing.AddToClassList("photo-missing");
                    card.Add(missing);
                }
                var caption = new VisualElement();
                caption.AddToClassList("photo-caption");
                Label title = new Label(photo.Label);
                title.AddToClassList("photo-title");
                title.style.unityFontDefinition = FontDefinition.FromSDFFont(_displayFont);
                Label price = new Label(photo.Price.ToString("N0", Russian) + " очк.");
                price.AddToClassList("photo-price");
                price.style.unityFontDefinition = FontDefinition.FromSDFFont(_displayFont);
                caption.Add(title);
                caption.Add(price);
                card.Add(caption);
                // One-based rank padded to two digits: index 0 gives "01" and index 9 gives "10".
                Label rank = new Label((i + 1).ToString("D2"));
                rank.AddToClassList("photo-rank");
                card.Add(rank);
                // Mount images ignore picking so clicks fall through to the card button.
                Image nail = new Image { pickingMode = PickingMode.Ignore };
                nail.AddToClassList("photo-mount");
                SetImage(nail, "KeeperMenu/photo-mount");
                card.Add(nail);
                Image rightNail = new Image { pickingMode = PickingMode.Ignore };
                rightNail.AddToClassList("photo-mount");
                rightNail.AddToClassList("right-mount");
                SetImage(rightNail, "KeeperMenu/photo-mount");
                card.Add(rightNail);
                // Insert at 0 places the hero before the side column, which was added to the row
                // first.
                if (i == 0) featuredRow.Insert(0, card);
                else if (i < 3) side.Add(card);
                else grid.Add(card);
            }
        }

        /// <summary>
        /// Wraps the requested index, so prev/next loop around. With 4 photos, -1 becomes (−1+4)%4
        /// = 3 and 4 becomes 8%4 = 0. Callers pass only the current index ±1, which stays within
        /// the single wrap this handles.
        /// </summary>
        void OpenPhoto(int index)
        {
            if (_archive.Data.Photos.Count == 0) return;
            _currentPhoto = (index + _archive.Data.Photos.Count) % _archive.Data.Photos.Count;
            ArchivedPhoto photo = _archive.Data.Photos[_currentPhoto];
            // The viewer owns its own texture, separate from the gallery thumbnails, so the
            // previous one is destroyed before the next is loaded.
            if (_viewerTexture) Destroy(_viewerTexture);
            _viewerTexture = _archive.LoadImage(photo);
            _root.Q<Image>("viewer-image").image = _viewerTexture;
            _root.Q<Image>("viewer-image").scaleMode = ScaleMode.ScaleAndCrop;
            // The missing-image notice shows when LoadImage returned no texture.
            Show("viewer-missing", !_viewerTexture);
            Text("viewer-position", (_currentPhoto + 1) + " / " + _archive.Data.Photos.Count);
            Text("viewer-title", photo.Label);
            Text("viewer-price", photo.Price.ToString("N0", Russian) + " очк.");
            Text("viewer-subjects", photo.Subjects == null ? "" : string.Join(" · ",
                photo.Subjects.Select(subject => subject.Label + " +" + subject.Price)));
            Show("photo-viewer", true);
            // Focus moves into the viewer so that Escape and the Tab cycling in KeyDown apply
            // there.
            _root.Q<Button>("viewer-close").Focus();
        }

        /// <summary>
        /// Callable after OnDisable (the _root check) and on every ShowPage. Focus returns to the
        /// card only if the viewer was actually open, so page switches don't pull focus back to an
        /// old card.
        /// </summary>
        void ClosePhoto()
        {
            if (_root == null) return;
            bool wasOpen = IsShown("photo-viewer");
            Show("photo-viewer", false);
            _root.Q<Image>("viewer-image").image = null;
            if (_viewerTexture) Destroy(_viewerTexture);
            _viewerTexture = null;
            if (wasOpen) _photoReturn?.Focus();
        }

        void ClearGallery()
        {
            // Null-conditionals allow this to run while the root or grid is absent.
            _root?.Q("photo-grid")?.Clear();
            foreach (Texture2D texture in _archiveImages)
                if (texture) Destroy(texture);
            _archiveImages.Clear();
            _photoReturn = null;
        }

        /// <summary>
        /// Frame in which an Escape press closed a dropdown in pause mode.
        /// </summary>
        int _choiceEscapeFrame = -1;

        /// <summary>
        /// Called from the dropdown key handler and from outside this class. Outside visible pause
        /// mode it returns false. A second call in the same frame returns true without acting, so
        /// one Escape press counts as handled by whichever path sees it first. Otherwise it returns
        /// true only if it closed an open dropdown.
        /// </summary>
        internal bool TryCloseChoiceOnEscape()
        {
            if (!_pauseGame || !_pauseVisible) return false;
            if (_choiceEscapeFrame == Time.frameCount) return true;
            if (_openChoice == null) return false;
            _choiceEscapeFrame = Time.frameCount;
            CloseChoice();
            return true;
        }

        /// <summary>
        /// Pause scale at 1920×1080 is 1.3 × Min(1.5, 1.5) = 1.95, and at 1280×720 it is 1.3. Below
        /// 680×480 it stays 1.
        /// </summary>
        static float PauseScale => Screen.width >= 680 && Screen.height >= 480
            ? 1.3f * Mathf.Min(Screen.width / 1280f, Screen.height / 720f) : 1f;

        /// <summary>
        /// Must run before OnEnable, which decides on pause mode by whether _pauseGame is set.
        /// </summary>
        internal void InitializePause(KeeperGameScene game, Camera camera, MenuBackdrop backdrop)
        {
            _pauseGame = game;
            _camera = camera;
            _backdrop = backdrop;
        }

        /// <summary>
        /// Adds the pause sheet into the existing "menu" element and leaves the root hidden until
        /// ShowPause.
        /// </summary>
        void BuildPause()
        {
            _pauseVisible = false;
            _root.styleSheets.Add(Resources.Load<StyleSheet>("KeeperMenu/Pause"));
            Resources.Load<VisualTreeAsset>("KeeperMenu/Pause").CloneTree(_root.Q("menu"));
            _root.Q("menu").AddToClassList("pause-context");
            _root.Q("pause-title").style.unityFontDefinition = FontDefinition.FromSDFFont(_displayFont);
            var pauseFont = Resources.Load<FontAsset>("KeeperMenu/Fonts/CommissionerSemiboldSDF");
            foreach (var button in _root.Query<Button>(null, "pause-action").ToList())
                button.style.unityFontDefinition = FontDefinition.FromSDFFont(pauseFont);
            foreach (var marker in _root.Query<Image>(null, "pause-pointer").ToList())
                SetImage(marker, "KeeperMenu/menu-pointer");
            Bind("pause-settings", () => ShowPage("settings"));
            Bind("pause-exit", _pauseGame.ReturnToMenu);
            // Registered on the pause sheet so its two buttons get their own arrow and Tab
            // navigation.
            _root.Q("pause").RegisterCallback<KeyDownEvent>(NavigatePause, TrickleDown.NoTrickleDown);
            // Lets the sound test play even while AudioListener.pause is set.
            _testAudio.ignoreListenerPause = true;
            _root.style.display = DisplayStyle.None;
        }

        internal void ShowPause()
        {
            _pauseVisible = true;
            _root.style.display = DisplayStyle.Flex;
            ShowPage("pause");
        }

        /// <summary>
        /// Going through ShowPage("pause") first leaves the settings page the normal way, which
        /// reverts unapplied changes. Focus is then cleared so that keys don't reach hidden
        /// buttons.
        /// </summary>
        internal void HidePause()
        {
            ShowPage("pause");
            _testAudio.Stop();
            _pauseVisible = false;
            _root.style.display = DisplayStyle.None;
            _root.panel?.focusController.focusedElement?.Blur();
        }

        /// <summary>
        /// With just two buttons, Up, Down and Tab (with or without Shift) all switch to the other
        /// one, while Home selects settings and End selects exit. IgnoreEvent stops the focus
        /// controller from also moving focus.
        /// </summary>
        void NavigatePause(KeyDownEvent evt)
        {
            bool up = evt.keyCode == KeyCode.UpArrow, down = evt.keyCode == KeyCode.DownArrow;
            if (!up && !down && evt.keyCode != KeyCode.Home && evt.keyCode != KeyCode.End && evt.keyCode != KeyCode.Tab) return;
            var settings = _root.Q<Button>("pause-settings");
            var exit = _root.Q<Button>("pause-exit");
            var focused = _root.panel.focusController.focusedElement;
            (evt.keyCode == KeyCode.Home ? settings : evt.keyCode == KeyCode.End ? exit : focused == settings ? exit : settings).Focus();
            evt.StopPropagation();
            _root.panel.focusController.IgnoreEvent(evt);
        }

        /// <summary>
        /// At width 1280 the sheet is 416 px wide. At width 400 it is 360 px with 38 px side
        /// padding. Height at or below 400 switches to the short title size (48) and tighter
        /// spacing.
        /// </summary>
        void ResizePause(float width, float height)
        {
            bool narrow = width <= 480f, short_ = height <= 400f;
            var sheet = _root.Q("pause-sheet");
            sheet.style.width = Mathf.Min(416f, width - 40f);
            sheet.style.paddingLeft = sheet.style.paddingRight = narrow ? 38 : 52;
            sheet.style.paddingTop = short_ ? 20 : narrow ? 30 : 36;
            sheet.style.paddingBottom = short_ ? 20 : narrow ? 27 : 30;
            var title = _root.Q("pause-title");
            float titleSize = short_ ? 48f : narrow ? 56f : 62f;
            title.style.fontSize = titleSize;
            title.style.height = titleSize * 1.08f;
            title.style.marginBottom = short_ ? 14 : 30;
            _root.Q("pause-exit").style.marginTop = short_ ? 4 : 12;
            _root.Q(null, "pause-return").style.marginTop = short_ ? 18 : 34;
        }

        /// <summary>
        /// Builds every settings control once per enable. Each one writes into _draft through its
        /// callback and then re-renders and previews.
        /// </summary>
        void BuildSettings()
        {
            VisualElement audio = _root.Q("panel-audio"), video = _root.Q("panel-video"), controls = _root.Q("panel-controls");
            AddSlider(audio, "master", "Общая громкость", 0, 100, v => _draft.Master = (int)v);
            AddSlider(audio, "ambience", "Окружение", 0, 100, v => _draft.Ambience = (int)v);
            AddSlider(audio, "effects", "Эффекты", 0, 100, v => _draft.Effects = (int)v);
            // Test volume is the effects setting scaled by 0.8, so Effects 50 gives 0.4.
            var test = new Button(() => { _testAudio.volume = _draft.Effects / 100f * .8f; _testAudio.Play(); })
            { name = "test-audio", text = "Проверить звук" };
            test.AddToClassList("audio-test");
            audio.Add(test);

            // Indices map through DisplayMode: 0 is borderless FullScreenWindow, 1 is
            // ExclusiveFullScreen and 2 is Windowed.
            AddChoice(video, "display", "Режим экрана", new[] { "Без рамки", "Полный экран", "В окне" }, i => _draft.Display = i);
            AddChoice(video, "resolution", "Разрешение", new[] { "1280 × 720", "1920 × 1080", "2560 × 1440", "3840 × 2160" },
                i => { _draft.Width = new[] { 1280, 1920, 2560, 3840 }[i]; _draft.Height = new[] { 720, 1080, 1440, 2160 }[i]; });
            AddToggle(video, "vsync", "Вертикальная синхронизация", v => _draft.VSync = v);
            // The last option stores 0, which ApplyRuntime turns into no explicit frame target.
            AddChoice(video, "fps", "Лимит кадров", new[] { "30 FPS", "60 FPS", "120 FPS", "144 FPS", "Без ограничения" }, i => _draft.FrameLimit = new[] { 30, 60, 120, 144, 0 }[i],
                "При включённой синхронизации — частота экрана");
            AddSlider(video, "brightness", "Яркость", 70, 130, v => _draft.Brightness = (int)v);
            AddSlider(video, "interface-scale", "Масштаб интерфейса", 50, 150, v => _draft.InterfaceScale = (int)v);
            AddToggle(video, "glitches", "Сбои фона", v => _draft.Glitches = v, "Редкие красные помехи в главном меню");

            // Sensitivity is the only fractional slider, ranging from 0.2 to 3 and rounded to
            // tenths in AddSlider.
            AddSlider(controls, "sensitivity", "Чувствительность мыши", .2f, 3, v => _draft.Sensitivity = v);
            AddToggle(controls, "invertY", "Инверсия по вертикали", v => _draft.InvertY = v);
            VisualElement keyList = new VisualElement();
            keyList.AddToClassList("key-list");
            controls.Add(keyList);
            // The key list is display-only. Nothing here binds these keys.
            string[,] keys = {
                { "Движение", "W  A  S  D" }, { "Бег / прыжок", "Shift  Пробел" }, { "Фотографии в руке", "1 — 5" },
                { "Личный фонарь", "Q" }, { "Достать / убрать камеру", "E" }, { "Взаимодействие", "F" },
                { "Снимок / приближение", "ЛКМ  ПКМ" }, { "Скрыть / вернуть UI", "Tab" }
            };
            for (int i = 0; i < keys.GetLength(0); i++)
            {
                VisualElement row = new VisualElement();
                row.AddToClassList("key-row");
                Label action = new Label(keys[i, 0]);
                action.AddToClassList("key-label");
                Label key = new Label(keys[i, 1]);
                key.AddToClassList("key-value");
                row.Add(action);
                row.Add(key);
                keyList.Add(row);
            }

            string[] sections = { "audio", "video", "controls" };
            for (int i = 0; i < sections.Length; i++)
            {
                string section = sections[i];
                int index = i;
                Bind("tab-" + section, () => SelectTab(section));
                _root.Q<Button>("tab-" + section).RegisterCallback<KeyDownEvent>(evt =>
                {
                    // Arrow keys move between the three tabs with wrap-around. Left from 0 gives
                    // (0+2)%3 = 2, and Right from 2 gives 0. Home goes to the first tab and End to
                    // the last. Other keys return -1 and are ignored.
                    int next = evt.keyCode == KeyCode.LeftArrow ? (index + 2) % 3
                        : evt.keyCode == KeyCode.RightArrow ? (index + 1) % 3
                        : evt.keyCode == KeyCode.Home ? 0
                        : evt.keyCode == KeyCode.End ? 2 : -1;
                    if (next < 0) return;
                    SelectTab(sections[next]);
                    _root.Q<Button>("tab-" + sections[next]).Focus();
                    evt.StopPropagation();
                });
            }
            // Reset only replaces the draft with defaults. Nothing is saved until Apply.
            Bind("reset-settings", () => { _draft = new MenuSettings(); RenderSettings(); PreviewSettings(); });
            Bind("apply-settings", ApplySettings);
        }

        VisualElement SettingRow(VisualElement parent, string label, string description = null)
        {
            VisualElement row = new VisualElement();
            row.AddToClassList("setting-row");
            VisualElement block = new VisualElement();
            block.AddToClassList("setting-label-column");
            Label title = new Label(label);
            title.AddToClassList("setting-label");
            block.Add(title);
            if (description != null)
            {
                Label copy = new Label(description);
                copy.AddToClassList("setting-description");
                block.Add(copy);
            }
            row.Add(block);
            parent.Add(row);
            return row;
        }

        /// <summary>
        /// Names must be unique, because the dictionaries' Add throws on a repeat.
        /// </summary>
        void AddSlider(VisualElement panel, string name, string label, float min, float max, Action<float> changed)
        {
            VisualElement row = SettingRow(panel, label);
            VisualElement field = new VisualElement();
            field.AddToClassList("range-control");
            row.Add(field);
            OpticalSlider slider = new OpticalSlider { name = name, lowValue = min, highValue = max, tooltip = label };
            Label value = new Label();
            value.AddToClassList("range-value");
            field.Add(slider);
            field.Add(value);
            _sliders.Add(name, slider);
            _values.Add(name, value);
            slider.RegisterValueChangedCallback(evt =>
            {
                // Sensitivity rounds to tenths (1.26 becomes 1.3) and every other slider to whole
                // numbers (49.6 becomes 50).
                float rounded = name == "sensitivity" ? Mathf.Round(evt.newValue * 10f) / 10f : Mathf.Round(evt.newValue);
                changed(rounded);
                // RenderSettings sets controls without notify, so re-rendering here doesn't fire
                // this callback again.
                RenderSettings();
                PreviewSettings();
            });
        }

        void AddToggle(VisualElement panel, string name, string label, Action<bool> changed, string description = null)
        {
            VisualElement row = SettingRow(panel, label, description);
            var toggle = new Toggle { name = name, tooltip = label };
            VisualElement dot = new VisualElement();
            dot.AddToClassList("toggle-fill");
            dot.pickingMode = PickingMode.Ignore;
            // The fill dot goes inside the Toggle's built-in checkmark element, and ignores
            // picking so clicks still reach the toggle.
            toggle.Q(null, "unity-toggle__checkmark").Add(dot);
            toggle.AddToClassList("setting-toggle");
            row.Add(toggle);
            _toggles.Add(name, toggle);
            toggle.RegisterValueChangedCallback(evt => { changed(evt.newValue); RenderSettings(); PreviewSettings(); });
        }

        /// <summary>
        /// The dropdown is a button showing the selected label, and it opens the shared popup.
        /// Arrows, Home and End open it if closed, or otherwise move the highlight with
        /// wrap-around. With 5 options and highlight 0, Up gives (0+4)%5 = 4.
        /// </summary>
        void AddChoice(VisualElement panel, string name, string label, string[] options, Action<int> changed, string description = null)
        {
            VisualElement row = SettingRow(panel, label, description);
            Choice choice = new Choice { Options = options, Changed = changed };
            choice.Button = new Button(() => ToggleChoice(choice)) { name = name, tooltip = label };
            choice.Button.AddToClassList("choice-field");
            choice.Value = new Label();
            choice.Button.Add(choice.Value);
            VisualElement mark = new VisualElement { pickingMode = PickingMode.Ignore };
            mark.AddToClassList("choice-arrow");
            choice.Button.Add(mark);
            row.Add(choice.Button);
            _choices.Add(name, choice);
            choice.Button.RegisterCallback<KeyDownEvent>(evt =>
            {
                bool arrow = evt.keyCode == KeyCode.DownArrow || evt.keyCode == KeyCode.UpArrow;
                // In the pause menu Escape belongs TO the pause menu: closing the list is the
                // first press and ends here so exactly one dropdown closes.
                if (evt.keyCode == KeyCode.Escape && _openChoice == choice)
                {
                    if (_pauseGame) TryCloseChoiceOnEscape(); else CloseChoice();
                    evt.StopPropagation();
                }
                else if (arrow || evt.keyCode == KeyCode.Home || evt.keyCode == KeyCode.End)
                {
                    if (_openChoice != choice) OpenChoice(choice);
                    else _choiceHighlight = evt.keyCode == KeyCode.Home ? 0
                        : evt.keyCode == KeyCode.End ? choice.Options.Length - 1
                        : (_choiceHighlight + (evt.keyCode == KeyCode.DownArrow ? 1 : choice.Options.Length - 1)) % choice.Options.Length;
                    HighlightChoice();
                    evt.StopPropagation();
                    // The arrow also reaches the UIToolkit focus controller, which would move to
                    // another setting. The popup belongs to the focused control, not to that traversal.
                    _root.panel.focusController.IgnoreEvent(evt);
                }
            }, TrickleDown.NoTrickleDown);
            // Enter/submit picks the highlighted option when open and opens the list otherwise. It
            // is stopped during trickle-down so it does not continue to the button's own handlers.
            choice.Button.RegisterCallback<NavigationSubmitEvent>(evt =>
            {
                if (_openChoice == choice) Choose(_choiceHighlight);
                else OpenChoice(choice);
                evt.StopImmediatePropagation();
            }, TrickleDown.TrickleDown);
        }

        void ToggleChoice(Choice choice)
        {
            if (_openChoice == choice) CloseChoice(); else OpenChoice(choice);
        }

        /// <summary>
        /// Closes any other open list first, then refills the shared popup. Options use tabIndex
        /// -1, so keyboard focus stays on the field.
        /// </summary>
        void OpenChoice(Choice choice)
        {
            CloseChoice();
            _openChoice = choice;
            _choiceHighlight = choice.Selected;
            VisualElement popup = _root.Q("choice-popup");
            popup.Clear();
            for (int i = 0; i < choice.Options.Length; i++)
            {
                int index = i;
                Button option = new Button(() => Choose(index)) { text = choice.Options[i], tabIndex = -1 };
                option.AddToClassList("choice-option");
                option.RegisterCallback<PointerEnterEvent>(_ => { _choiceHighlight = index; HighlightChoice(); });
                popup.Add(option);
            }
            Vector2 rowPosition = _root.WorldToLocal(choice.Button.worldBound.position);
            // Each option takes 42 px plus 14 px padding, so 5 options need 224 px.
            float popupHeight = choice.Options.Length * 42 + 14;
            popup.style.left = rowPosition.x;
            popup.style.width = choice.Button.resolvedStyle.width;
            // The list opens upward only if it would overflow the bottom and fits above. With the
            // button at y 600, height 40 and root height 720: 600+40+224+10 = 874 > 720 and 600 >
            // 224, so top = 600−224−3 = 373.
            popup.style.top = rowPosition.y + choice.Button.resolvedStyle.height + popupHeight + 10 > _root.resolvedStyle.height
                && rowPosition.y > popupHeight ? rowPosition.y - popupHeight - 3f : rowPosition.y + choice.Button.resolvedStyle.height + 3;
            choice.Button.AddToClassList("is-open");
            Show("choice-popup", true);
            HighlightChoice();
        }

        void HighlightChoice()
        {
            VisualElement popup = _root.Q("choice-popup");
            for (int i = 0; i < popup.childCount; i++)
                popup[i].EnableInClassList("selected", i == _choiceHighlight);
        }

        /// <summary>
        /// Captures the open choice before CloseChoice clears it, then returns focus to the field.
        /// </summary>
        void Choose(int index)
        {
            Choice choice = _openChoice;
            if (choice == null) return;
            choice.Changed(index);
            CloseChoice();
            RenderSettings();
            PreviewSettings();
            choice.Button.Focus();
        }

        void CloseChoice()
        {
            // Null root means the menu is torn down, so there is nothing to close.
            if (_root == null) return;
            Show("choice-popup", false);
            _openChoice?.Button.RemoveFromClassList("is-open");
            _openChoice = null;
        }

        /// <summary>
        /// Wheel events close the list because the popup's position is fixed to where the field
        /// was.
        /// </summary>
        void CloseChoice(WheelEvent evt) => CloseChoice();

        /// <summary>
        /// Uses a roving tab index, where only the active tab is in the Tab order and the arrow
        /// keys reach the others. Non-audio panels get the "dense" form style.
        /// </summary>
        public void SelectTab(string section)
        {
            CloseChoice();
            _section = section;
            foreach (string name in new[] { "audio", "video", "controls" })
            {
                Show("panel-" + name, name == section);
                var tab = _root.Q<Button>("tab-" + name);
                tab.EnableInClassList("active", name == section);
                tab.tabIndex = name == section ? 0 : -1;
            }
            _root.Q("settings-form").EnableInClassList("dense", section != "audio");
            _root.Q<Button>("tab-" + section).Focus();
        }

        void RenderSettings()
        {
            // Normalize runs first, so the controls show clamped values.
            _draft.Normalize();
            SetSlider("master", _draft.Master);
            SetSlider("ambience", _draft.Ambience);
            SetSlider("effects", _draft.Effects);
            SetSlider("brightness", _draft.Brightness);
            SetSlider("sensitivity", _draft.Sensitivity);
            SetSlider("interface-scale", _draft.InterfaceScale);
            SetToggle("vsync", _draft.VSync);
            SetToggle("glitches", _draft.Glitches);
            SetToggle("invertY", _draft.InvertY);
            SetChoice("display", _draft.Display);
            // A width or frame limit that is missing from the option arrays gives -1, which
            // SetChoice clamps to the first option.
            SetChoice("resolution", Array.IndexOf(new[] { 1280, 1920, 2560, 3840 }, _draft.Width));
            SetChoice("fps", Array.IndexOf(new[] { 30, 60, 120, 144, 0 }, _draft.FrameLimit));
            // The frame-limit choice is disabled while vsync is on, and an open frame-limit list
            // is closed.
            _choices["fps"].Button.SetEnabled(!_draft.VSync);
            if (_draft.VSync && _openChoice == _choices["fps"]) CloseChoice();
            // Apply is enabled and the status line filled only when the draft differs from the
            // saved settings.
            bool dirty = !_draft.SameAs(_saved);
            _root.Q<Button>("apply-settings").SetEnabled(dirty);
            Text("settings-status", dirty ? "Есть неприменённые изменения" : "");
        }

        void SetSlider(string name, float value)
        {
            _sliders[name].SetValueWithoutNotify(value);
            _sliders[name].MarkDirtyRepaint();
            // Shows sensitivity 1.5 as "1,5×" and master 80 as "80%".
            _values[name].text = name == "sensitivity" ? value.ToString("0.0", Russian) + "×" : value.ToString("0", Russian) + "%";
        }

        void SetToggle(string name, bool value)
        {
            _toggles[name].SetValueWithoutNotify(value);
            _toggles[name].text = value ? "Вкл." : "Выкл.";
        }

        void SetChoice(string name, int value)
        {
            Choice c = _choices[name];
            // Clamping keeps out-of-range values (such as -1 from IndexOf) on a valid option.
            c.Selected = Mathf.Clamp(value, 0, c.Options.Length - 1);
            c.Value.text = c.Options[c.Selected];
        }

        /// <summary>
        /// Previews only interface scale, audio and backdrop. Display mode, vsync and frame limit
        /// wait for ApplyRuntime after saving.
        /// </summary>
        void PreviewSettings()
        {
            MenuSettings.PreviewInterfaceScale(_draft.InterfaceScale);
            ApplyAudio(_draft);
            _backdrop.Brightness = _draft.Brightness / 100f;
            // Glitches apply to the main menu sky, never inside a level.
            _backdrop.Glitches = !_pauseGame && _draft.Glitches;
        }

        void ApplyAudio(MenuSettings settings)
        {
            // Master 80 sets AudioListener.volume to 0.8. Ambience 100 sets the music to 0.35.
            AudioListener.volume = settings.Master / 100f;
            if (_music) _music.volume = settings.Ambience / 100f * .35f;
            // The cinematic environment ambience is optional. In the main menu it is cut to 12%
            // and its effects muted, while in pause mode it plays at full level with effects.
            var ambience = CinematicEnvironment.Active ? CinematicEnvironment.Active.Ambience : null;
            if (ambience)
            {
                ambience.UserVolume = settings.Ambience / 100f;
                ambience.MenuMultiplier = _pauseGame ? 1f : .12f;
                ambience.EffectsVolume = _pauseGame ? settings.Effects / 100f : 0f;
            }
        }

        /// <summary>
        /// In pause mode the game receives the whole settings object and this method does nothing
        /// further itself.
        /// </summary>
        void ApplyRuntime(MenuSettings settings)
        {
            MenuSettings.PreviewInterfaceScale(settings.InterfaceScale);
            if (_pauseGame) { _pauseGame.ApplySettings(settings); return; }
            ApplyAudio(settings);
            QualitySettings.vSyncCount = settings.VSync ? 1 : 0;
            // A frame limit of 0 becomes -1, Unity's value for no explicit target.
            Application.targetFrameRate = settings.FrameLimit == 0 ? -1 : settings.FrameLimit;
            if (_backdrop) { _backdrop.Brightness = settings.Brightness / 100f; _backdrop.Glitches = settings.Glitches; }
        }

        /// <summary>
        /// No-op when nothing changed. A display change records the current resolution and mode,
        /// switches resolution (skipped in the editor) and opens a 15-second confirm dialog.
        /// Confirm saves, while cancel or timeout reverts. Other changes save immediately.
        /// </summary>
        void ApplySettings()
        {
            if (_draft.SameAs(_saved)) return;
            if (!_draft.SameDisplay(_saved))
            {
                _previousWidth = Screen.width;
                _previousHeight = Screen.height;
                _previousMode = Screen.fullScreenMode;
                _displayPending = true;
                _displayDeadline = Time.unscaledTime + 15f;
                if (!Application.isEditor) Screen.SetResolution(_draft.Width, _draft.Height, DisplayMode(_draft.Display));
                Dialog("Сохранить режим экрана?", "", "Вернуть", "Сохранить", CancelDisplayChange, SaveSettings);
                // Ticks once right away so the countdown text appears before the first 100 ms
                // clock tick.
                TickDisplayConfirmation();
                return;
            }
            SaveSettings();
        }

        static FullScreenMode DisplayMode(int display) => display == 1 ? FullScreenMode.ExclusiveFullScreen
            : display == 0 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;

        /// <summary>
        /// On a failed write, any pending display change is reverted and the error is shown. The
        /// status text is set after RenderSettings because RenderSettings clears it when nothing is
        /// dirty.
        /// </summary>
        void SaveSettings()
        {
            if (!_draft.Save(_settingsPath, out string error)) { CancelDisplayChange(); Text("settings-status", error); return; }
            _displayPending = false;
            // Cloned so later draft edits don't alter the saved settings.
            _saved = _draft.Clone();
            ApplyRuntime(_saved);
            HideDialog();
            RenderSettings();
            Text("settings-status", "Настройки сохранены");
        }

        /// <summary>
        /// No-op unless a display change is pending, so ShowPage and OnDisable can call it freely.
        /// It discards the whole draft, not only the display fields.
        /// </summary>
        void CancelDisplayChange()
        {
            if (!_displayPending) return;
            _displayPending = false;
            if (!Application.isEditor) Screen.SetResolution(_previousWidth, _previousHeight, _previousMode);
            _draft = _saved.Clone();
            ApplyRuntime(_saved);
            HideDialog();
            RenderSettings();
        }

        void TickDisplayConfirmation()
        {
            if (!_displayPending) return;
            // Uses unscaled time, so the countdown runs even when time scale is 0. With 14.2 s
            // left, CeilToInt shows 15.
            int remaining = Mathf.CeilToInt(_displayDeadline - Time.unscaledTime);
            if (remaining <= 0) { CancelDisplayChange(); return; }
            Text("dialog-copy", "Автоматический возврат через " + remaining + " с.");
        }

        public VisualElement Root => _root;
        public PhotoArchive Archive => _archive;
        /// <summary>
        /// True only while enabled, built and not loading. In pause mode it also requires the
        /// overlay to be visible.
        /// </summary>
        public bool IsOpen => isActiveAndEnabled && _root != null && !_loading && (!_pauseGame || _pauseVisible);
        public string CurrentPage => _page;
        /// <summary>
        /// Returns a clone so callers can't change the saved settings.
        /// </summary>
        public MenuSettings AppliedSettings => _saved.Clone();

        /// <summary>
        /// Builds the whole menu for this enable. OnDisable undoes each step, so the two must stay
        /// in step.
        /// </summary>
        void OnEnable()
        {
            if (!_camera)
            {
                Debug.LogError("Main menu requires its scene camera.", this);
                enabled = false;
                return;
            }
            _loading = false;
            Application.runInBackground = true;
            _settingsPath = Path.Combine(Application.persistentDataPath, "menu-settings.json");
            _saved = MenuSettings.Load(_settingsPath, out string loadError);
            _draft = _saved.Clone();
            // The archive starts with the best score from PlayerPrefs, defaulting to 0.
            _archive = new PhotoArchive(Path.Combine(Application.persistentDataPath, "BestPhotos"), PlayerPrefs.GetInt("Lighthouse.Blockout.Best", 0));

            _document = GetComponent<UIDocument>();
            if (!_document) _document = gameObject.AddComponent<UIDocument>();
            // A fresh panel is created on each enable and destroyed in OnDisable. At width 1920
            // and interface scale 1 its scale is 1.5, and at 800 the 0.75 floor applies.
            _panel = ScriptableObject.CreateInstance<PanelSettings>();
            _panel.name = "Mayak menu runtime panel";
            _panel.scaleMode = PanelScaleMode.ConstantPixelSize;
            _panel.scale = Mathf.Max(.75f, Screen.width / 1280f) * MenuSettings.CurrentInterfaceScale;
            _panel.sortingOrder = 50f;
            _panel.themeStyleSheet = Resources.Load<ThemeStyleSheet>("KeeperUI/Theme");
            _document.panelSettings = _panel;
            _document.enabled = true;
            _root = _document.rootVisualElement;

            _root.styleSheets.Add(Resources.Load<StyleSheet>("KeeperMenu/Menu"));
            Resources.Load<VisualTreeAsset>("KeeperMenu/Menu").CloneTree(_root);
            _root.style.unityFontDefinition = FontDefinition.FromSDFFont(Resources.Load<FontAsset>("KeeperMenu/Fonts/CommissionerSDF"));
            _displayFont = Resources.Load<FontAsset>("KeeperMenu/Fonts/CormorantGaramondSDF");
            foreach (string key in new[] { "gallery-title", "best-score", "dialog-title", "viewer-title", "viewer-price", "empty-title" })
            {
                // Looks each key up by element name first, then by class.
                VisualElement element = _root.Q(key) ?? _root.Q(null, key);
                if (element != null) element.style.unityFontDefinition = FontDefinition.FromSDFFont(_displayFont);
            }
            SetImage(_root.Q<Image>("wordmark"), "KeeperMenu/mayak-wordmark");
            SetImage(_root.Q<Image>("sea-chart"), "KeeperMenu/nautical-chart");
            foreach (var pointer in _root.Query<Image>(null, "nav-pointer").ToList())
                SetImage(pointer, "KeeperMenu/menu-pointer");
            foreach (var icon in _root.Query<Image>(null, "icon-back").ToList())
                SetImage(icon, "KeeperMenu/icon-back");
            foreach (var icon in _root.Query<Image>(null, "icon-next").ToList())
                SetImage(icon, "KeeperMenu/icon-arrow");
            SetImage(_root.Q<Image>(null, "archive-compass"), "KeeperMenu/icon-compass");
            SetImage(_root.Q<Image>(null, "empty-photo"), "KeeperMenu/icon-photo");

            Bind("play", Play);
            Bind("empty-play", Play);
            Bind("open-settings", () => ShowPage("settings"));
            Bind("open-gallery", () => ShowPage("gallery"));
            // In pause mode, Back from settings returns to the pause page.
            Bind("settings-back", () => ShowPage(_pauseGame ? "pause" : "home"));
            Bind("gallery-back", () => ShowPage("home"));
            Bind("quit", AskQuit);
            Bind("dialog-confirm", () => _confirm?.Invoke());
            Bind("dialog-cancel", () => _cancel?.Invoke());
            Bind("viewer-close", ClosePhoto);
            Bind("viewer-prev", () => OpenPhoto(_currentPhoto - 1));
            Bind("viewer-next", () => OpenPhoto(_currentPhoto + 1));
            // BuildSettings must run before the font loop, because it fills _values.
            BuildSettings();
            var valueFont = Resources.Load<FontAsset>("KeeperMenu/Fonts/CommissionerSemiboldSDF");
            foreach (Label value in _values.Values)
                value.style.unityFontDefinition = FontDefinition.FromSDFFont(valueFont);

            _root.RegisterCallback<GeometryChangedEvent>(Resize);
            _root.RegisterCallback<KeyDownEvent>(KeyDown);
            // Trickle-down lets outside clicks close an open list before the clicked element
            // handles them.
            _root.RegisterCallback<PointerDownEvent>(PointerDown, TrickleDown.TrickleDown);
            _root.RegisterCallback<WheelEvent>(CloseChoice);

            // Only the main menu creates its own backdrop. In pause mode it comes from
            // InitializePause.
            if (!_pauseGame)
            {
                _backdrop = gameObject.AddComponent<MenuBackdrop>();
                _backdrop.Initialize(_camera);
            }
            _testAudio = gameObject.AddComponent<AudioSource>();
            _testAudio.playOnAwake = false;
            _testAudio.clip = Resources.Load<AudioClip>("KeeperMenu/menu-shutter");
            // BuildPause runs after _testAudio exists, because it configures that source.
            if (_pauseGame) BuildPause();

            _clock = _root.schedule.Execute(TickDisplayConfirmation).Every(100);
            // Unsubscribed at the start of OnDisable.
            MenuSettings.InterfaceScaleChanged += RefreshInterfaceScale;
            ApplyRuntime(_saved);
            if (_music)
            {
                _music.loop = true;
                if (!_music.isPlaying) _music.Play();
            }
            Text("settings-status", loadError ?? "");
            // The first enable leaves OpenHome to Start, while re-enables after Start open home
            // immediately.
            if (_started && !_pauseGame) OpenHome();
        }

        void Start()
        {
            _started = true;
            if (_pauseGame) return;
            // The saved resolution is applied once at startup, outside the editor only.
            if (!Application.isEditor) Screen.SetResolution(_saved.Width, _saved.Height, DisplayMode(_saved.Display));
            OpenHome();
        }

        public void OpenHome()
        {
            if (_loading) return;
            UnityEngine.Cursor.lockState = CursorLockMode.None;
            UnityEngine.Cursor.visible = true;
            ShowPage("home");
            ApplyRuntime(_saved);
        }

        /// <summary>
        /// The IsOpen guard also blocks repeat clicks, because _loading makes IsOpen false. If load
        /// setup throws, the UI is re-enabled and a dialog offers a retry.
        /// </summary>
        public void Play()
        {
            if (!IsOpen) return;
            try
            {
                if (!Application.CanStreamedLevelBeLoaded(GameplayScenePath))
                    throw new InvalidOperationException("Gameplay scene is not included in the build.");
                _loading = true;
                _root.SetEnabled(false);
                SceneManager.LoadSceneAsync(GameplayScenePath, LoadSceneMode.Single);
            }
            catch (Exception exception)
            {
                _loading = false;
                _root.SetEnabled(true);
                Debug.LogError("Cannot load gameplay scene: " + exception.Message, this);
                Dialog("Не удалось начать игру", "Не удалось загрузить игровую сцену.", "Назад", "Повторить", HideDialog, Play);
            }
        }

        /// <summary>
        /// In pause mode every page except settings becomes "pause". Leaving settings stops the
        /// sound test, reverts a pending display change and drops the draft, so unapplied previews
        /// vanish.
        /// </summary>
        public void ShowPage(string page)
        {
            if (_pauseGame && page != "settings") page = "pause";
            if (_page == "settings")
            {
                _testAudio.Stop();
                CancelDisplayChange();
                _draft = _saved.Clone();
                ApplyRuntime(_saved);
            }
            CloseChoice();
            HideDialog();
            ClosePhoto();
            _page = page;
            RefreshInterfaceScale();
            foreach (string name in new[] { "home", "settings", "gallery" })
                Show(name, name == page);
            if (_pauseGame) Show("pause", page == "pause");
            // Backdrop page: home 0, settings 1, gallery 2. Pause mode uses -1.
            _backdrop.Page = _pauseGame ? -1 : page == "home" ? 0 : page == "settings" ? 1 : 2;
            if (page == "settings")
            {
                _draft = _saved.Clone();
                RenderSettings();
                SelectTab("audio");
            }
            if (page == "gallery") RenderGallery();
            if (page == "home")
            {
                VisualElement home = _root.Q("home");
                home.AddToClassList("arriving");
                // The "arriving" class is removed 20 ms later so its transition can play.
                home.schedule.Execute(() => home.RemoveFromClassList("arriving")).ExecuteLater(20);
            }
            ScrollView scroll = _root.Q<ScrollView>(page);
            if (scroll != null) scroll.scrollOffset = Vector2.zero;
            // Focus is deferred to a scheduled callback so the newly shown page can take it.
            // IsOpen is checked again because the state may have changed by then.
            _root.schedule.Execute(() =>
            {
                if (IsOpen)
                    _root.Q<Button>(page == "pause" ? "pause-settings" : page == "home" ? "play" : page == "settings" ? "tab-audio" : "gallery-back")?.Focus();
            });
        }

        /// <summary>
        /// Widths under 800 use compact layout. At height 900 the form's top padding is Max(52,
        /// 64.8) = 64.8. Any open list is closed because its position is stale.
        /// </summary>
        void Resize(GeometryChangedEvent evt)
        {
            RefreshInterfaceScale();
            float width = _root.resolvedStyle.width;
            float height = _root.resolvedStyle.height;
            bool compact = width < 800f;
            _root.Q("menu").EnableInClassList("compact", compact);
            VisualElement form = _root.Q("settings-form");
            form.style.minHeight = Mathf.Max(compact ? 930 : 720, height);
            if (!compact)
            {
                form.style.paddingTop = Mathf.Max(52f, height * .072f);
                form.style.paddingBottom = Mathf.Max(63f, height * .088f);
                _root.Q("settings-tabs").style.marginTop = Mathf.Max(29f, height * .04f);
                _root.Q("settings-workspace").style.marginTop = Mathf.Max(32f, height * .045f);
            }
            else
            {
                form.style.paddingTop = StyleKeyword.Null;
                form.style.paddingBottom = StyleKeyword.Null;
                _root.Q("settings-tabs").style.marginTop = StyleKeyword.Null;
                _root.Q("settings-workspace").style.marginTop = StyleKeyword.Null;
            }
            VisualElement featured = _root.Q("featured-row");
            if (featured != null)
                featured.style.height = compact ? new StyleLength(StyleKeyword.Auto) : new StyleLength(Mathf.Max(350f, height - 235f));
            _root.Q(null, "viewer-image-wrap").style.height = Mathf.Min(height * .66f, 700f);
            if (_pauseGame) ResizePause(width, height);
            CloseChoice();
        }

        void KeyDown(KeyDownEvent evt)
        {
            if (!IsOpen) return;
            // Escape works down a priority chain: open list, then dialog cancel, then photo
            // viewer, then back to home, and finally the quit prompt. In pause mode this handler
            // only stops it.
            if (evt.keyCode == KeyCode.Escape)
            {
                if (_pauseGame) { evt.StopPropagation(); return; }
                if (_openChoice != null) CloseChoice();
                else if (IsShown("dialog")) _cancel?.Invoke();
                else if (IsShown("photo-viewer")) ClosePhoto();
                else if (_page != "home") ShowPage("home");
                else AskQuit();
                evt.StopPropagation();
            }
            else if (IsShown("photo-viewer") && (evt.keyCode == KeyCode.LeftArrow || evt.keyCode == KeyCode.RightArrow))
            {
                OpenPhoto(_currentPhoto + (evt.keyCode == KeyCode.LeftArrow ? -1 : 1));
                evt.StopPropagation();
            }
            // Tab stays inside the dialog or viewer. With 3 buttons and focus on index 2, Tab
            // gives (2+1+3)%3 = 0 and Shift+Tab gives 1. With focus outside (−1), Tab gives 0.
            if (evt.keyCode == KeyCode.Tab && (IsShown("dialog") || IsShown("photo-viewer")))
            {
                List<Button> buttons = _root.Q(IsShown("dialog") ? "dialog" : "photo-viewer").Query<Button>().ToList();
                int current = buttons.FindIndex(button => button == _root.panel.focusController.focusedElement);
                buttons[(current + (evt.shiftKey ? buttons.Count - 1 : 1) + buttons.Count) % buttons.Count].Focus();
                evt.StopPropagation();
                _root.panel.focusController.IgnoreEvent(evt);
            }
        }

        /// <summary>
        /// Clicks inside the popup or on the open field are left to their own handlers, and any
        /// other click closes the list.
        /// </summary>
        void PointerDown(PointerDownEvent evt)
        {
            var target = evt.target as VisualElement;
            if (_openChoice != null && !_root.Q("choice-popup").Contains(target) && !_openChoice.Button.Contains(target))
                CloseChoice();
        }

        void RefreshInterfaceScale()
        {
            if (!_panel) return;
            // The pause page uses PauseScale. Every other page uses the width-based scale with a
            // 0.75 floor. Both are multiplied by the user interface scale.
            _panel.scale = (_pauseGame && _page == "pause" ? PauseScale : Mathf.Max(.75f, Screen.width / 1280f)) * MenuSettings.CurrentInterfaceScale;
        }

        void AskQuit()
        {
            Dialog("Выйти из игры?", "", "Остаться", "Выйти", HideDialog, Quit);
        }

        void Quit()
        {
            // Application.Quit has no effect in the editor.
            Application.Quit();
        }

        /// <summary>
        /// Remembers the focused element for HideDialog to restore, and focuses Cancel by default.
        /// </summary>
        void Dialog(string title, string copy, string cancel, string confirm, Action cancelled, Action confirmed)
        {
            CloseChoice();
            _dialogReturn = _root.panel.focusController.focusedElement as VisualElement;
            Text("dialog-title", title);
            Text("dialog-copy", copy);
            _root.Q<Button>("dialog-cancel").text = cancel;
            _root.Q<Button>("dialog-confirm").text = confirm;
            _cancel = cancelled;
            _confirm = confirmed;
            Show("dialog", true);
            _root.Q<Button>("dialog-cancel").Focus();
        }

        void HideDialog()
        {
            Show("dialog", false);
            _confirm = _cancel = null;
            _dialogReturn?.Focus();
            _dialogReturn = null;
        }

        void Bind(string name, Action action)
        {
            _root.Q<Button>(name).clicked += action;
        }

        void Text(string name, string value)
        {
            _root.Q<Label>(name).text = value;
        }

        void Show(string name, bool shown)
        {
            // Visibility is driven by the "hidden" USS class rather than the display style.
            _root.Q(name).EnableInClassList("hidden", !shown);
        }

        bool IsShown(string name) => !_root.Q(name).ClassListContains("hidden");

        /// <summary>
        /// A vector asset is preferred. A texture under the same resource path is the fallback.
        /// </summary>
        static void SetImage(Image image, string resource)
        {
            VectorImage vector = Resources.Load<VectorImage>(resource);
            if (vector) image.vectorImage = vector;
            else image.image = Resources.Load<Texture2D>(resource);
            image.scaleMode = ScaleMode.ScaleAndCrop;
        }

        /// <summary>
        /// Unsubscribes before the _root check, so a failed OnEnable also cleans up. In pause mode
        /// it reapplies saved settings and resumes the game. The backdrop is destroyed only in menu
        /// mode, where this component created it. _root is set to null last, which the null checks
        /// elsewhere use to detect teardown.
        /// </summary>
        void OnDisable()
        {
            MenuSettings.InterfaceScaleChanged -= RefreshInterfaceScale;
            if (_root == null) return;
            CancelDisplayChange();
            ClosePhoto();
            _clock?.Pause();
            if (_pauseGame)
            {
                ApplyRuntime(_saved);
                _pauseGame.Resume();
            }
            if (_music) _music.Stop();
            _root.UnregisterCallback<GeometryChangedEvent>(Resize);
            _root.UnregisterCallback<KeyDownEvent>(KeyDown);
            _root.UnregisterCallback<PointerDownEvent>(PointerDown, TrickleDown.TrickleDown);
            _root.UnregisterCallback<WheelEvent>(CloseChoice);
            ClearGallery();
            _root.Clear();
            _document.enabled = false;
            _sliders.Clear();
            _values.Clear();
            _toggles.Clear();
            _choices.Clear();
            if (_panel) Destroy(_panel);
            if (!_pauseGame && _backdrop) Destroy(_backdrop);
            if (_testAudio) Destroy(_testAudio);
            _root = null;
        }
    }
}
