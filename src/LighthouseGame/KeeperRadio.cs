/*
 * Simulates an in-world radio set. Initialize wires it to the session and ambience, loads a JSON
 * catalog of bulletins and their clips from Resources, and adds child sources for ambience and
 * music beside the supplied static and voice sources. Each frame, Update eases all four volumes
 * toward targets set by the tuned frequency's signal strength and the shared effects gain; it also
 * restarts loops, advances subtitles and sometimes starts a shuffled track. Bulletins air only
 * when outside code asks through ConsiderForecast or ConsiderReport, the radio can receive, the
 * band matches and a random roll passes. The session's run and day events reset the timers, and
 * interface-relevant changes are announced through Changed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// The keeper's radio. Plays static, spoken bulletins with subtitles and
    /// shuffled music, depending on the tuned band and signal strength.
    /// </summary>
    public sealed class KeeperRadio : MonoBehaviour
    {
        private BlockoutSession _session;
        private CoastalAmbience _ambience;
        private AudioSource _noise;
        private AudioSource _voice;
        private AudioSource _ambient;
        private AudioSource _music;
        private Transform[] _dials;
        private Quaternion[] _dialRest;
        /// <summary>
        /// Bulletins by catalog key; a duplicate key in the catalog overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, Broadcast> _broadcasts = new Dictionary<string, Broadcast>();
        /// <summary>
        /// Clip per bulletin key, loaded from KeeperRadio/ plus the key; a missing asset leaves a
        /// null value, which TryBroadcast rejects.
        /// </summary>
        private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Indices into MusicKeys not yet played in the current shuffle round; PlayNextTrack
        /// refills it when empty.
        /// </summary>
        private readonly List<int> _musicBag = new List<int>();
        /// <summary>
        /// Index of the last chosen track, -1 before any; it stays set after the track ends so the
        /// next pick can avoid repeating it.
        /// </summary>
        private int _musicIndex = -1;
        /// <summary>
        /// Transcript split into sentences for subtitle timing; empty whenever no bulletin is
        /// active.
        /// </summary>
        private string[] _sentences = Array.Empty<string>();
        /// <summary>
        /// Earliest Time.time at which another bulletin may start; zero lets the next request
        /// through at once.
        /// </summary>
        private float _nextBulletin;
        /// <summary>
        /// Earliest Time.time at which Update may roll for a new track.
        /// </summary>
        private float _nextMusic;
        /// <summary>
        /// Previous frame's suspended state, so Update closes and silences only on the transition
        /// into suspension.
        /// </summary>
        private bool _wasSuspended;
        /// <summary>
        /// Cursor lock state captured when the panel opened, restored by CloseControls.
        /// </summary>
        private bool _cursorWasLocked;
        /// <summary>
        /// Set when a track starts, so Update can raise Changed once when it stops.
        /// </summary>
        private bool _musicWasPlaying;

        /// <summary>
        /// MusicKeys and MusicNames are parallel: the same index gives a track's resource name and
        /// its display title.
        /// </summary>
        private static readonly string[] MusicKeys =
        {
            "ashes-of-the-keep", "deckside-jig", "sun-faded-memory"
        };

        private static readonly string[] MusicNames =
        {
            "Ashes of the Keep", "Deckside Jig", "Sun-Faded Memory"
        };

        /// <summary>Noise, speech, or music-bed state has changed.</summary>
        public event Action Changed;

        /// <summary>Requests the radio's control panel.</summary>
        public event Action ControlsRequested;

        public bool IsPowered { get; private set; } = true;
        public float Frequency { get; private set; } = 94.2f;
        public RadioBand Band => RadioTuning.Band(Frequency);
        public bool ControlsOpen { get; private set; }
        public string Transcript { get; private set; } = "";
        public string Subtitle { get; private set; } = "";
        public string CurrentBroadcast { get; private set; } = "";

        /// <summary>Title of the playing track, or empty.</summary>
        public string CurrentMusic =>
            _musicIndex >= 0 && _music && _music.isPlaying ? MusicNames[_musicIndex] : "";

        public int BroadcastCount { get; private set; }
        public int MusicCount { get; private set; }

        /// <summary>
        /// A switched-off radio reports the first label whatever the frequency; any band not listed
        /// falls to the last label.
        /// </summary>
        public string StationName => !IsPowered ? "Выключено"
            : Band switch
            {
                RadioBand.Coast => "Береговая служба",
                RadioBand.Weather => "Метеопост",
                RadioBand.Distant => "Дальний эфир",
                _ => "Помехи",
            };

        /// <summary>
        /// One catalog entry filled by JsonUtility: key names the clip resource, station "weather"
        /// selects the Weather band and any other value the Coast band, and text is the spoken
        /// transcript.
        /// </summary>
        [Serializable]
        public sealed class Broadcast
        {
            public string key;
            public string station;
            public string text;
        }

        /// <summary>
        /// Root of the JSON catalog, since JsonUtility needs an object wrapper around the array.
        /// </summary>
        [Serializable]
        private sealed class Catalog
        {
            public Broadcast[] broadcasts;
        }

        /// <summary>
        /// Must run once before anything else, because Update returns while the session is null.
        /// The supplied noise and voice sources are reparented so they play from the radio's
        /// position, and the run and day subscriptions made here are removed in OnDestroy.
        /// </summary>
        public void Initialize(BlockoutSession session, CoastalAmbience ambience,
            AudioSource noise, AudioSource voice)
        {
            _session = session;
            _ambience = ambience;
            _noise = noise;
            _voice = voice;
            _noise.transform.SetParent(transform, false);
            _noise.transform.localPosition = Vector3.zero;
            _voice.transform.SetParent(transform, false);
            _voice.transform.localPosition = Vector3.zero;
            _session.Radio = this;
            _session.RunBegan += ResetRun;
            _session.DayBegan += ResetDay;
            // Without the catalog asset the radio still plays static and music, but no bulletin
            // can air.
            var catalog = Resources.Load<TextAsset>("KeeperRadio/Broadcasts");
            if (catalog)
                foreach (var item in JsonUtility.FromJson<Catalog>(catalog.text).broadcasts)
                {
                    _broadcasts[item.key] = item;
                    _clips[item.key] =
                        Resources.Load<AudioClip>("KeeperRadio/" + item.key);
                }
            _noise.clip = Resources.Load<AudioClip>("KeeperRadio/static");
            _voice.Stop();
            _voice.loop = false;
            _voice.playOnAwake = false;
            _ambient = CreateSource("Radio · distant ambience",
                Resources.Load<AudioClip>("KeeperRadio/ambient"), true);
            _music = CreateSource("Radio · music", null, false);
            // Configure stops each source and zeroes its volume, so all four start silent and
            // Update fades them in.
            Configure(_noise, true);
            Configure(_voice, false);
            // The dials follow the tuned frequency, so their idle motion is switched off.
            var motors = GetComponentsInChildren<BlockoutMotion>();
            var dials = new List<Transform>();
            foreach (var motor in motors)
                if (motor.Type == BlockoutMotion.MotionType.Dial)
                {
                    motor.enabled = false;
                    dials.Add(motor.transform);
                }
            // Each dial's rest rotation is saved so Tune applies the frequency angle relative to
            // it instead of stacking rotations.
            _dials = dials.ToArray();
            _dialRest = new Quaternion[_dials.Length];
            for (int index = 0; index < _dials.Length; index++)
                _dialRest[index] = _dials[index].localRotation;
            // Closes the panel, silences everything and schedules the first music roll 18 to 32
            // seconds out.
            ResetRun();
            gameObject.AddComponent<KeeperRadioView>().Initialize(this);
        }

        /// <summary>
        /// Puts the extra source on a child object so it shares the radio's position.
        /// </summary>
        private AudioSource CreateSource(string label, AudioClip clip, bool loop)
        {
            var child = new GameObject(label);
            child.transform.SetParent(transform, false);
            var source = child.AddComponent<AudioSource>();
            source.clip = clip;
            Configure(source, loop);
            return source;
        }

        /// <summary>
        /// Shared 3D setup: full spatial blend, no Doppler, linear falloff between 1.4 and 19
        /// units, starting stopped at zero volume.
        /// </summary>
        private static void Configure(AudioSource source, bool loop)
        {
            source.Stop();
            source.playOnAwake = false;
            source.loop = loop;
            source.volume = 0f;
            source.spatialBlend = 1f;
            source.dopplerLevel = 0f;
            source.spread = 0f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 1.4f;
            source.maxDistance = 19f;
        }

        // ------------------------------------------------------------------
        // Controls
        // ------------------------------------------------------------------
        public void SetPower(bool value)
        {
            // Repeating the current power state does nothing and raises no event.
            if (IsPowered == value) return;
            IsPowered = value;
            // Switching on schedules the first music roll 12 to 25 seconds later.
            if (!value) Silence();
            else _nextMusic = Time.time + UnityEngine.Random.Range(12f, 25f);
            Changed?.Invoke();
        }

        public void Tune(float frequency)
        {
            frequency = RadioTuning.Clamp(frequency);
            if (Mathf.Approximately(Frequency, frequency)) return;
            var previousBand = Band;
            Frequency = frequency;
            // Crossing into another band cuts the bulletin, since each bulletin belongs to one
            // band.
            if (previousBand != Band) StopVoice();
            // The dial angle maps the frequency linearly from Minimum..Maximum onto -125..125
            // degrees about Z; the midpoint frequency gives 0 degrees and Maximum gives +125.
            if (_dials != null)
                for (int index = 0; index < _dials.Length; index++)
                    _dials[index].localRotation = _dialRest[index] *
                        Quaternion.Euler(0f, 0f, Mathf.Lerp(-125f, 125f,
                            Mathf.InverseLerp(RadioTuning.Minimum, RadioTuning.Maximum, Frequency)));
            Changed?.Invoke();
        }

        /// <summary>Opens the radio's control panel and frees the cursor.</summary>
        public void RequestControls()
        {
            // Opens only when a listener handles the panel and no menu, sleep or game over holds
            // the screen; a request while already open is ignored.
            if (ControlsRequested == null || !_session || _session.MenuOpen ||
                _session.Sleeping || _session.GameOver || ControlsOpen) return;
            _session.Player.CloseInspection();
            // Lock state is read before unlocking so CloseControls can put it back.
            _cursorWasLocked = Cursor.lockState == CursorLockMode.Locked;
            ControlsOpen = true;
            _session.Player.LockCursor(false);
            ControlsRequested?.Invoke();
            Changed?.Invoke();
        }

        public void CloseControls()
        {
            if (!ControlsOpen) return;
            ControlsOpen = false;
            // While a menu is open or the game is over, the cursor is left as those screens set
            // it.
            if (_session && !_session.GameOver && !_session.MenuOpen)
                _session.Player.LockCursor(_cursorWasLocked);
            Changed?.Invoke();
        }

        // ------------------------------------------------------------------
        // Bulletins
        // ------------------------------------------------------------------
        /// <summary>
        /// Tries to air a forecast bulletin; only forecasts with time left are aired.
        /// </summary>
        public bool ConsiderForecast(string key, float leadSeconds)
        {
            // A lead of zero or less means the event is already due, so the forecast is dropped
            // without a roll.
            return leadSeconds > 0f && TryBroadcast(key);
        }

        /// <summary>Tries to air a report bulletin.</summary>
        public bool ConsiderReport(string key) => TryBroadcast(key);

        private bool TryBroadcast(string key)
        {
            // Rejects while reception is blocked, during the cooldown, while another bulletin
            // plays, or when the key has no entry or no loaded clip.
            if (!CanReceive || Time.time < _nextBulletin || _voice.isPlaying ||
                !_broadcasts.TryGetValue(key, out var item) ||
                !_clips.TryGetValue(key, out var clip) || !clip) return false;
            var needed = item.station == "weather" ? RadioBand.Weather : RadioBand.Coast;
            // Even on the right band about 40 percent of attempts fail, since Random.value above
            // 0.6 rejects.
            if (Band != needed || UnityEngine.Random.value > 0.6f) return false;
            _voice.clip = clip;
            // Starts at the same target Update eases toward, so the bulletin does not fade from an
            // older level.
            _voice.volume = 0.62f * Master * RadioTuning.Signal(Frequency);
            _voice.Play();
            Transcript = item.text;
            CurrentBroadcast = key;
            BroadcastCount++;
            // Splits after sentence-ending punctuation (the ellipsis character included) followed
            // by whitespace, keeping the mark with its sentence; text without one yields a single
            // sentence.
            _sentences = Regex.Split(Transcript, @"(?<=[.!?…])\s+");
            Subtitle = _sentences[0];
            // Cooldown is the longer of clip length plus 8 s and a random 28–48 s; a 35 s clip
            // always waits 43 s.
            _nextBulletin = Time.time + Mathf.Max(clip.length + 8f,
                UnityEngine.Random.Range(28f, 48f));
            Changed?.Invoke();
            return true;
        }

        /// <summary>Stops the bulletin if it is the one playing.</summary>
        public void CancelForecast(string key)
        {
            // Only the named bulletin is cut; any other one keeps playing.
            if (CurrentBroadcast == key) StopVoice();
        }

        /// <summary>
        /// Reception needs power, a running session outside menus, sleep, game over and
        /// preparation, and unpaused time.
        /// </summary>
        private bool CanReceive => _session && IsPowered && _session.Running &&
            !_session.MenuOpen && !_session.GameOver && !_session.Sleeping &&
            _session.Preparation <= 0f && Time.timeScale > 0f;

        /// <summary>
        /// Gain from the ambience component, or 0.75 when none was supplied.
        /// </summary>
        private float Master => _ambience ? _ambience.EffectsGain : 0.75f;

        private void Update()
        {
            if (!_session) return;
            // With a menu open and time stopped the radio is left exactly as it is; a menu with
            // time still running falls into the suspended branch below.
            if (_session.MenuOpen && Time.timeScale <= 0f) return;
            bool suspended = _session.MenuOpen || _session.GameOver ||
                _session.Sleeping || !_session.Running;
            if (suspended)
            {
                // Closes and silences only on the first suspended frame; later suspended frames
                // just return.
                if (!_wasSuspended) { CloseControls(); Silence(); }
                _wasSuspended = true;
                return;
            }
            _wasSuspended = false;
            // The panel closes when an encounter takes control or the player moves more than 4.5
            // units from the radio.
            if (ControlsOpen && (_session.Player.EncounterControlLocked ||
                    Vector3.Distance(_session.Player.transform.position,
                        transform.position) > 4.5f))
                CloseControls();
            if (!IsPowered) return;
            if (!_noise.isPlaying && _noise.clip) _noise.Play();
            if (!_ambient.isPlaying && _ambient.clip) _ambient.Play();
            // A bulletin that finished on its own has its transcript and subtitle cleared here.
            if (!_voice.isPlaying && CurrentBroadcast.Length > 0) StopVoice();
            if (_voice.isPlaying) UpdateSubtitle();
            // Raises Changed once when a track ends so listeners can drop its title.
            if (_musicWasPlaying && !_music.isPlaying)
            {
                _musicWasPlaying = false;
                Changed?.Invoke();
            }
            float signal = RadioTuning.Signal(Frequency);
            // Frame-rate independent easing on unscaled time: at 60 fps the delta is about 0.0167,
            // so follow is 1 − e^−0.1 ≈ 0.095 of the remaining gap each frame.
            float follow = 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f);
            // Static falls from 0.3 at signal 0 to 0.035 at signal 1.
            _noise.volume = Mathf.Lerp(_noise.volume,
                Mathf.Lerp(0.3f, 0.035f, signal) * Master, follow);
            _voice.volume = Mathf.Lerp(_voice.volume, 0.62f * Master * signal, follow);
            // The ambience bed ducks to 12 percent under speech or music, and music ducks to 13
            // percent under speech.
            _ambient.volume = Mathf.Lerp(_ambient.volume,
                0.12f * signal * Master * (_voice.isPlaying || _music.isPlaying ? 0.12f : 1f),
                follow);
            _music.volume = Mathf.Lerp(_music.volume,
                0.32f * signal * Master * (_voice.isPlaying ? 0.13f : 1f), follow);
            // Rolls for music only above signal 0.7 and outside preparation; each roll starts a
            // track 70 percent of the time, otherwise the next roll waits 18–35 s.
            if (!_music.isPlaying && Time.time >= _nextMusic && signal > 0.7f &&
                _session.Preparation <= 0f)
            {
                if (UnityEngine.Random.value < 0.7f) PlayNextTrack();
                else _nextMusic = Time.time + UnityEngine.Random.Range(18f, 35f);
            }
        }

        /// <summary>Plays the next track from a shuffled bag, avoiding an immediate repeat.</summary>
        public void PlayNextTrack()
        {
            // Uses the same reception and signal limits as Update's roll, so outside calls cannot
            // force a track through static.
            if (!CanReceive || RadioTuning.Signal(Frequency) < 0.7f) return;
            // An empty bag is refilled with every track index, starting a new shuffle round.
            if (_musicBag.Count == 0)
                for (int index = 0; index < MusicKeys.Length; index++)
                    _musicBag.Add(index);
            int bag = UnityEngine.Random.Range(0, _musicBag.Count);
            // A pick equal to the last track is swapped for the next bag entry; with bag [0,2],
            // last track 2 and pick 1, (1+1)%2 gives entry 0, track 0. With one entry left a
            // repeat is allowed.
            if (_musicBag.Count > 1 && _musicBag[bag] == _musicIndex)
                bag = (bag + 1) % _musicBag.Count;
            _musicIndex = _musicBag[bag];
            _musicBag.RemoveAt(bag);
            // A missing clip still uses up the track from the bag, and the next roll comes after
            // 30 s.
            _music.clip = Resources.Load<AudioClip>("KeeperRadio/Music/" + MusicKeys[_musicIndex]);
            if (_music.clip)
            {
                _music.Play();
                _musicWasPlaying = true;
                MusicCount++;
                // Next roll waits for the track's end plus 18–36 s.
                _nextMusic = Time.time + _music.clip.length +
                    UnityEngine.Random.Range(18f, 36f);
            }
            else _nextMusic = Time.time + 30f;
            Changed?.Invoke();
        }

        /// <summary>Silences the radio and resets the music shuffle for a new run.</summary>
        private void ResetRun()
        {
            CloseControls();
            Silence();
            _musicBag.Clear();
            _musicIndex = -1;
            _nextBulletin = 0f;
            _nextMusic = Time.time + UnityEngine.Random.Range(18f, 32f);
        }

        /// <summary>
        /// A new day only silences and reschedules; unlike ResetRun it keeps the panel open and the
        /// shuffle state.
        /// </summary>
        private void ResetDay()
        {
            Silence();
            _nextBulletin = 0f;
            _nextMusic = Time.time + UnityEngine.Random.Range(12f, 25f);
        }

        private void UpdateSubtitle()
        {
            if (_sentences.Length == 0 || !_voice.clip) return;
            // Maps playback progress onto a character position: with a 10 s clip, 4 s played and a
            // 200-character transcript, elapsed is 80, and the subtitle becomes the first sentence
            // whose running end (lengths plus one separator each) exceeds 80.
            float elapsed = _voice.time / _voice.clip.length * Transcript.Length;
            int cursor = 0;
            foreach (var sentence in _sentences)
            {
                cursor += sentence.Length + 1;
                if (elapsed >= cursor) continue;
                // Changed is raised only when the shown sentence actually changes; past the last
                // sentence the subtitle stays as it was.
                if (Subtitle == sentence) return;
                Subtitle = sentence;
                Changed?.Invoke();
                return;
            }
        }

        private void StopVoice()
        {
            if (_voice) _voice.Stop();
            // Changed is raised only if a bulletin was showing, so repeated calls stay quiet.
            bool changed = Transcript.Length > 0;
            Transcript = "";
            Subtitle = "";
            CurrentBroadcast = "";
            _sentences = Array.Empty<string>();
            if (changed) Changed?.Invoke();
        }

        /// <summary>
        /// Zeroing volumes makes the next fade-in start from silence rather than the old level.
        /// </summary>
        public void Silence()
        {
            StopVoice();
            foreach (var source in new[] { _noise, _ambient, _music })
                if (source)
                {
                    source.Stop();
                    source.volume = 0f;
                }
            if (_musicWasPlaying)
            {
                _musicWasPlaying = false;
                Changed?.Invoke();
            }
        }

        private void OnDisable() { CloseControls(); Silence(); }

        /// <summary>
        /// Clears the session's reference only if it still points at this radio.
        /// </summary>
        private void OnDestroy()
        {
            if (!_session) return;
            _session.RunBegan -= ResetRun;
            _session.DayBegan -= ResetDay;
            if (_session.Radio == this) _session.Radio = null;
        }
    }
}
