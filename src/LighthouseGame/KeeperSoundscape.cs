/*
 * Plays the lighthouse's in-world effect sounds and, on Start, hands the radio's two audio sources
 * to a KeeperRadio on the radio's interactable, adding one if needed. Update fades the burner with
 * the lamp light and ending fade, scales flag and creak sounds with wind, muffles them indoors
 * through low-pass filters, plays the door when its open state flips and schedules random creaks.
 * PhotoTaken and WorkStarted are one-shot hooks called from elsewhere; OnDisable stops every
 * source and OnEnable restarts the loops once Start has run.
 */
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// In-world ambient sounds: burner, flag, gallery creaks, door, lamp lever
    /// and camera shutter. Also sets up the keeper's radio.
    /// </summary>
    public sealed class KeeperSoundscape : MonoBehaviour
    {
        [SerializeField] private BlockoutSession _session;
        [SerializeField] private CoastalAmbience _ambience;
        [SerializeField] private AudioSource _shutter;
        [SerializeField] private AudioSource _burner;
        [SerializeField] private AudioSource _radio;
        [SerializeField] private AudioSource _radioTransmit;
        [SerializeField] private AudioSource _door;
        [SerializeField] private AudioSource _lampLever;
        [SerializeField] private AudioSource _galleryCreak;
        [SerializeField] private AudioSource _flag;
        [SerializeField] private BlockoutInteractable _doorStation;
        private AudioLowPassFilter _flagFilter;
        private AudioLowPassFilter _creakFilter;
        private float _nextCreak;
        private bool _doorWasOpen;
        private bool _started;

        public int ShutterCount { get; private set; }
        public int RadioTransmissionCount { get; private set; }

        private void Start()
        {
            _started = true;
            // Seeds the door state so the first frame plays nothing for the door's starting
            // position.
            _doorWasOpen = _doorStation && _doorStation.Open;
            _nextCreak = Time.time + Random.Range(8f, 18f);
            _flagFilter = _flag ? _flag.GetComponent<AudioLowPassFilter>() : null;
            _creakFilter = _galleryCreak ? _galleryCreak.GetComponent<AudioLowPassFilter>() : null;
            StartLoop(_burner);
            // Needs both sources and an interactable above the radio source; _radio becomes the
            // static source and _radioTransmit the voice, and an existing KeeperRadio is reused.
            if (_radio && _radioTransmit)
            {
                var station = _radio.GetComponentInParent<BlockoutInteractable>();
                if (station)
                {
                    var shared = station.gameObject.GetComponent<KeeperRadio>();
                    if (!shared)
                        shared = station.gameObject.AddComponent<KeeperRadio>();
                    shared.Initialize(_session, _ambience, _radio, _radioTransmit);
                }
            }
            StartLoop(_flag);
        }

        private void OnEnable()
        {
            // Start begins the loops on the first enable; a later one restarts what OnDisable stopped.
            if (_started) { StartLoop(_burner); StartLoop(_flag); }
        }

        private static void StartLoop(AudioSource source)
        {
            if (!source || !source.clip) return;
            // Starts at a random point within the first 80 percent of the clip so loops don't
            // sound in step; a 10 s clip starts between 0 and 8 s.
            source.time = Random.Range(0f, source.clip.length * 0.8f);
            source.Play();
        }

        /// <summary>Plays the camera shutter.</summary>
        public void PhotoTaken()
        {
            if (!_shutter || !_shutter.clip) return;
            // Counts only shutters that actually play.
            ShutterCount++;
            _shutter.volume = 0.8f * Master;
            _shutter.PlayOneShot(_shutter.clip);
        }

        /// <summary>Plays the lamp lever when work on the lamp begins.</summary>
        public void WorkStarted(BlockoutInteractable.Station station, float duration)
        {
            // Only lamp work plays the lever; other stations are ignored.
            if (station == BlockoutInteractable.Station.Lamp && _lampLever)
            {
                _lampLever.volume = 0.23f * Master;
                _lampLever.pitch = Random.Range(0.92f, 1.04f);
                _lampLever.Play();
            }
        }

        private float Master => _ambience ? _ambience.EffectsGain : 0.75f;

        private void Update()
        {
            if (!_session) return;
            // Easing on scaled time, so these fades stop while time is paused.
            float follow = 1f - Mathf.Exp(-Time.deltaTime * 4f);
            var weather = CinematicEnvironment.Active;
            // Wind of 7 maps to 0, 65 to 1, and 36 to 0.5; without an active environment a fixed
            // 0.2 is used.
            float squall = weather ? Mathf.InverseLerp(7f, 65f, weather.Wind) : 0.2f;
            bool lit = _session.Director && _session.Director.LampLight &&
                _session.Director.LampLight.enabled;
            if (_burner)
                _burner.volume = Mathf.Lerp(_burner.volume,
                    lit ? 0.24f * Master * _session.EndingLight : 0f, follow);
            bool indoors = _ambience && _ambience.Indoors;
            if (_flag)
                _flag.volume = Mathf.Lerp(_flag.volume,
                    Mathf.Lerp(0.07f, 0.3f, squall) * Master * (indoors ? 0.35f : 1f), follow);
            if (_flagFilter)
                _flagFilter.cutoffFrequency = Mathf.Lerp(_flagFilter.cutoffFrequency,
                    indoors ? 2600f : 16000f, follow);
            if (_creakFilter)
                _creakFilter.cutoffFrequency = Mathf.Lerp(_creakFilter.cutoffFrequency,
                    indoors ? 4000f : 16000f, follow);
            if (_doorStation && _doorWasOpen != _doorStation.Open)
            {
                _doorWasOpen = _doorStation.Open;
                if (_door)
                {
                    _door.volume = 0.35f * Master;
                    // Closing plays the same clip at a lower pitch.
                    _door.pitch = _doorWasOpen ? 1f : 0.88f;
                    _door.Play();
                }
            }
            if (_galleryCreak && Time.time >= _nextCreak)
            {
                _galleryCreak.volume = Mathf.Lerp(0.055f, 0.16f, squall) * Master;
                _galleryCreak.pitch = Random.Range(0.72f, 0.96f);
                _galleryCreak.Play();
                // Stronger wind shortens the gap: at full squall the 12–26 s wait is divided by
                // 1.5, giving 8 to about 17.3 s.
                _nextCreak = Time.time + Random.Range(12f, 26f) / Mathf.Lerp(1f, 1.5f, squall);
            }
        }

        private void OnDisable()
        {
            // The radio's two sources are stopped too, alongside KeeperRadio's own silencing.
            foreach (var source in new[] { _burner, _radio, _radioTransmit, _door, _lampLever,
                 _galleryCreak, _flag, _shutter })
                if (source) source.Stop();
        }
    }
}
