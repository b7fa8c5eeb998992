/*
 * Builds a runtime UI Toolkit panel for a KeeperRadio and keeps it in step with the receiver. The
 * slider, knob drag, wheel, keys and buttons call the receiver through Tune, SetPower and
 * CloseControls rather than touching the display. Render is subscribed to the receiver's Changed
 * event and redraws the labels, slider and knob angle. Resize derives font sizes from the panel
 * size and the shared interface scale. Initialize must supply the receiver before Setup can run,
 * and OnDisable dismantles everything so the next enable rebuilds it.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace LighthouseGame
{
    // Illustrated front panel for the in-world radio receiver.
    public sealed class KeeperRadioView : MonoBehaviour
    {
        private KeeperRadio _receiver;
        private UIDocument _document;
        private PanelSettings _panel;
        private VisualElement _root, _overlay, _stage, _knob;
        private Slider _wave;
        /// <summary>
        /// Id of the pointer dragging the knob, or -1 when no drag is active; Drag ignores moves
        /// from any other pointer.
        /// </summary>
        private int _pointer = -1;
        /// <summary>
        /// Pointer position and frequency captured when a drag starts; each move sets an absolute
        /// frequency from these instead of adding increments.
        /// </summary>
        private Vector2 _dragStart;
        private float _startFrequency;
        public VisualElement Root => _root;

        /// <summary>
        /// If the component is already active, the panel is built now; otherwise OnEnable builds it
        /// once the component is enabled.
        /// </summary>
        public void Initialize(KeeperRadio receiver)
        {
            _receiver = receiver;
            if (isActiveAndEnabled) Setup();
        }
        private void OnEnable() { if (_receiver) Setup(); }

        private void Setup()
        {
            // This guard keeps Setup idempotent, since both Initialize and OnEnable call it;
            // OnDisable nulls _root so a later enable rebuilds.
            if (_root != null) return;
            _document = gameObject.AddComponent<UIDocument>();
            // Panel settings are created per view and destroyed in OnDisable; a sortingOrder of 25
            // draws this panel above panels with a lower order.
            _panel = ScriptableObject.CreateInstance<PanelSettings>();
            _panel.name = "Keeper radio";
            _panel.scaleMode = PanelScaleMode.ConstantPixelSize;
            _panel.sortingOrder = 25;
            _panel.themeStyleSheet = Resources.Load<ThemeStyleSheet>("KeeperUI/Theme");
            _document.panelSettings = _panel;
            _root = _document.rootVisualElement;
            _root.pickingMode = PickingMode.Ignore;
            _root.styleSheets.Add(Resources.Load<StyleSheet>("KeeperRadio/Radio"));
            Resources.Load<VisualTreeAsset>("KeeperRadio/Radio").CloneTree(_root);
            _root.style.unityFontDefinition = FontDefinition.FromSDFFont(Resources.Load<UnityEngine.TextCore.Text.FontAsset>("KeeperMenu/Fonts/CommissionerSDF"));
            _overlay = _root.Q("radio-overlay");
            _stage = _root.Q("radio-stage");
            _knob = _root.Q("radio-knob");
            var plate = _root.Q<Image>("radio-plate");
            plate.image = Resources.Load<Texture2D>("KeeperRadio/receiver-plate");
            plate.scaleMode = ScaleMode.StretchToFill;
            _wave = _root.Q<Slider>("radio-wave");
            _wave.pageSize = .1f;
            // Slider changes tune the receiver; Render writes the value back with
            // SetValueWithoutNotify, which avoids re-entering this callback.
            _wave.RegisterValueChangedCallback(e => _receiver.Tune(e.newValue));
            _root.Q<Button>("radio-on").clicked += () => _receiver.SetPower(true);
            _root.Q<Button>("radio-off").clicked += () => _receiver.SetPower(false);
            _root.Q<Button>("radio-close").clicked += _receiver.CloseControls;
            _knob.RegisterCallback<PointerDownEvent>(BeginDrag);
            _knob.RegisterCallback<PointerMoveEvent>(Drag);
            _knob.RegisterCallback<PointerUpEvent>(_ => EndDrag());
            _knob.RegisterCallback<PointerCancelEvent>(_ => EndDrag());
            _knob.RegisterCallback<PointerCaptureOutEvent>(_ => _pointer = -1);
            _knob.RegisterCallback<WheelEvent>(e =>
            {
                _receiver.Tune(_receiver.Frequency + (e.delta.y < 0 ? .1f : -.1f));
                e.StopPropagation();
            });
            _knob.RegisterCallback<KeyDownEvent>(TurnKey);
            _root.RegisterCallback<GeometryChangedEvent>(Resize);
            // Stopping key events at the overlay keeps the radio's key presses from reaching the
            // elements that contain it.
            _overlay.RegisterCallback<KeyDownEvent>(e => e.StopPropagation());
            _receiver.Changed += Render;
            _receiver.ControlsRequested += Open;
            MenuSettings.InterfaceScaleChanged += RefreshInterfaceScale;
            Render();
        }

        /// <summary>
        /// Resize ignores its event argument, so it is called directly here to size the text of the
        /// freshly shown overlay.
        /// </summary>
        private void Open() { Render(); Resize(null); _wave.Focus(); }

        private void Render()
        {
            if (_root == null) return;
            _overlay.style.display = _receiver.ControlsOpen ? DisplayStyle.Flex : DisplayStyle.None;
            _overlay.EnableInClassList("off", !_receiver.IsPowered);
            _root.Q<Label>("radio-station").text = _receiver.StationName.ToUpperInvariant();
            // The ru-RU culture formats with a comma as the decimal separator, so 101.4 shows as
            // 101,4.
            _root.Q<Label>("radio-frequency").text = _receiver.Frequency.ToString("0.0", CultureInfo.GetCultureInfo("ru-RU")) + " МГц";
            _root.Q<Label>("radio-transcript").text = _receiver.Subtitle;
            _wave.SetValueWithoutNotify(_receiver.Frequency);
            // The knob turns 12.5 degrees per unit away from 94.2: at 96.2 the rotor turns 25
            // degrees, and at 93.2 it turns -12.5.
            float t = _receiver.Frequency - 94.2f;
            _root.Q("radio-knob-rotor").style.rotate = new StyleRotate(new Rotate(t * 12.5f));
            if (!_receiver.ControlsOpen) EndDrag();
        }

        private void Resize(GeometryChangedEvent evt)
        {
            float w = _root.resolvedStyle.width, h = _root.resolvedStyle.height;
            // resolvedStyle is NaN or zero before the first layout pass; GeometryChangedEvent
            // calls this again once sizes are known.
            if (float.IsNaN(w) || w <= 0 || h <= 0) return;
            // unit follows the width but is clamped to 24–46. For example, a 1920-wide panel gives
            // 57.6, which clamps to 46, so the close font is 34.5 at a scale of 0.75.
            float stageW = w, stageH = h, unit = Mathf.Clamp(stageW * .030f, 24f, 46f);
            float scale = MenuSettings.CurrentInterfaceScale;
            _stage.style.width = stageW;
            _stage.style.height = stageH;
            _stage.style.left = (w - stageW) * .5f;
            _stage.style.top = (h - stageH) * .5f;
            // Design scale is native 1672 x 941 at 75 percent; text and close scale continuously with viewport.
            float content = Mathf.Min(w, h * 1672f / 941f) * scale / .75f;
            // For example, 1920 × 1080 at a scale of 0.75 gives content = min(1920, 1918.98) =
            // 1918.98, which sets the station label to about 35.5 px.
            _root.Q("radio-station").style.fontSize = content * .0185f;
            _root.Q("radio-frequency").style.fontSize = content * .018f;
            _root.Q("radio-transcript").style.fontSize = content * (w < h ? .025f : .018f);
            _root.Q("radio-on").style.fontSize = _root.Q("radio-off").style.fontSize = content * .017f;
            _root.Q("radio-close").style.fontSize = unit * scale;
        }
        private void RefreshInterfaceScale() { if (_root != null) Resize(null); }

        private void BeginDrag(PointerDownEvent e)
        {
            if (e.button != 0) return;
            _pointer = e.pointerId; _dragStart = e.position; _startFrequency = _receiver.Frequency;
            // Capturing the pointer keeps move events arriving at the knob even after the pointer
            // leaves it; focus lets the arrow keys continue the tuning.
            _knob.CapturePointer(_pointer); _knob.Focus(); e.StopPropagation();
        }
        private void Drag(PointerMoveEvent e)
        {
            if (_pointer != e.pointerId) return;
            // Panel y grows downward, so dragging right or down raises the frequency: 20 px right
            // plus 10 px down adds 30 × 0.065 = 1.95.
            var d = (Vector2)e.position - _dragStart;
            _receiver.Tune(_startFrequency + (d.x + d.y) * .065f);
            e.StopPropagation();
        }
        private void EndDrag()
        {
            int ended = _pointer; _pointer = -1;
            if (ended >= 0 && _knob != null && _knob.HasPointerCapture(ended)) _knob.ReleasePointer(ended);
        }
        private void TurnKey(KeyDownEvent e)
        {
            float next = _receiver.Frequency;
            switch (e.keyCode)
            {
                case KeyCode.Home: next = RadioTuning.Minimum; break;
                case KeyCode.End: next = RadioTuning.Maximum; break;
                case KeyCode.UpArrow: case KeyCode.RightArrow: next += .1f; break;
                case KeyCode.DownArrow: case KeyCode.LeftArrow: next -= .1f; break;
                case KeyCode.PageUp: next += 1f; break;
                case KeyCode.PageDown: next -= 1f; break;
                case KeyCode.Insert: return;
                default: return;
            }
            _receiver.Tune(next);
            e.StopPropagation();
        }
        private void OnDisable()
        {
            // Teardown reverses Setup. It unsubscribes from the static scale event and the
            // receiver's events, closes the controls, clears the tree and destroys the created
            // document and panel.
            MenuSettings.InterfaceScaleChanged -= RefreshInterfaceScale;
            EndDrag();
            if (_receiver) { _receiver.Changed -= Render; _receiver.ControlsRequested -= Open; _receiver.CloseControls(); }
            if (_root != null) { _root.UnregisterCallback<GeometryChangedEvent>(Resize); _root.Clear(); _root = null; }
            if (_document) Destroy(_document);
            if (_panel) Destroy(_panel);
        }
    }
}
