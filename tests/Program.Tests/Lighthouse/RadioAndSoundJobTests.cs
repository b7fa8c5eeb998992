// The keeper's radio (L17) and the sounds of the lighthouse and the coast (L18).
using System.Linq;
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Drives the running lighthouse level through the base class's Play, Run and Text helpers and
    /// checks the keeper's radio and the level's sounds by the state they leave. The radio test
    /// opens the controls at the cabinet and tunes by key, pointer drag, wheel, Home and PageUp. It
    /// then switches the set off and on, closes it, and sleeps day by day until a bulletin from the
    /// resource catalog and some music have both aired. The sound test checks the looping sources,
    /// the door hinge's pitch, the shutter and gallery creak after a photo, and the coastal
    /// ambience under forced rain and indoors. Both tests end with AssertNoExceptions.
    /// </summary>
    public class RadioAndSoundJobTests : LighthouseTest
    {
        [Fact]
        public void L17_TheRadioTunesByDialKnobWheelAndKeysAndAirsBulletinsAndMusic()
        {
            Play();
            KeeperRadio radio = Session.Radio;
            // F at the cabinet opens the controls and frees the cursor; station and frequency are
            // compared as one pair so a failure shows both.
            Run("aim Radio cabinet", "key f");
            Assert.True(radio.ControlsOpen);
            Assert.Contains("cursor: None, visible", Run("show"));
            Assert.Equal(("БЕРЕГОВАЯ СЛУЖБА", "94,2 МГц"), (Text("radio-station"), Text("radio-frequency")));

            // The dial has the focus; the knob is dragged (6.5 MHz a 100 px), turned by the wheel and by
            // keys. The set's dials turn with the frequency.
            Transform dial = GameObject.Find("Radio dial 1").transform;
            // The rest rotation is kept so the first key step can be shown to turn the dial.
            Quaternion rest = dial.localRotation;
            // One right-arrow step adds 0.1 MHz: 94,2 becomes 94,3.
            Run("key rightArrow");
            Assert.NotEqual(rest, dial.localRotation);
            Assert.Equal("94,3 МГц", Text("radio-frequency"));
            Point("radio-knob");
            Run("press");
            Rect knob = UnityEngine.StandIn.UiToolkit.Find("radio-knob").worldBound;
            // The pointer goes 112 px right of the knob's centre, with y flipped because
            // worldBound counts from the top while screen pointers count from the bottom. At 6.5
            // MHz a 100 px, 112 px adds 7.28 MHz: 94,3 + 7.28 = 101,58, shown as 101,6.
            Run(System.FormattableString.Invariant($"pointer {knob.x + knob.width / 2 + 112} {Screen.height - knob.y - knob.height / 2}"), "lift");
            Assert.Equal(("МЕТЕОПОСТ", "101,6 МГц"), (Text("radio-station"), Text("radio-frequency")));
            Point("radio-knob");
            // One notch down takes 0.1 MHz off: 101,6 becomes 101,5.
            Run("scroll -1");
            Assert.Equal(101.5f, radio.Frequency, 3);
            // Home jumps to 88,0, where no station is found.
            Run("key home");
            Assert.Equal(("ПОМЕХИ", "88,0 МГц"), (Text("radio-station"), Text("radio-frequency")));
            // From 88,0, six PageUp and two right arrows must reach 94,2. With 0.1 MHz an arrow,
            // each PageUp therefore adds 1 MHz: 88 + 6 + 0.2 = 94.2.
            Run("key pageUp", "key pageUp", "key pageUp", "key pageUp", "key pageUp", "key pageUp");
            Run("key rightArrow", "key rightArrow");
            Assert.Equal(94.2f, radio.Frequency, 3);

            Run("button radio-off");
            Assert.Equal("ВЫКЛЮЧЕНО", Text("radio-station"));
            // Power is restored before closing so the coast band can air on the later days;
            // closing locks the cursor again.
            Run("button radio-on", "button radio-close");
            Assert.False(radio.ControlsOpen);
            Assert.Contains("cursor: Locked", Run("show"));

            // From the second day the coast band forecasts the sea's events, each aired at six in ten;
            // music comes on the strong signal between them.
            var broadcasts = JsonUtility.FromJson<Catalog>(Resources.Load<TextAsset>("KeeperRadio/Broadcasts").text).broadcasts;
            string aired = null, transcript = null;
            // At most eight nights; the loop stops once a bulletin has been recorded and music has
            // played at least once.
            for (int day = 0; day < 8 && (aired is null || radio.MusicCount == 0); day++)
            {
                SleepToNextDay();
                WaitUntil(() =>
                {
                    // Only the first non-empty broadcast is captured, together with its transcript
                    // at that moment, so later airings cannot overwrite it.
                    if (aired is null && radio.CurrentBroadcast.Length > 0) (aired, transcript) = (radio.CurrentBroadcast, radio.Transcript);
                    return aired is not null && radio.MusicCount > 0;
                }, 40);
            }
            Assert.NotNull(aired);
            // Single also checks that the aired key names exactly one catalog entry.
            KeeperRadio.Broadcast bulletin = broadcasts.Single(b => b.key == aired);
            Assert.Equal(("coast", bulletin.text), (bulletin.station, transcript));
            Assert.True(radio.MusicCount > 0);
            AssertNoExceptions();
        }

        /// <summary>
        /// Wrapper with the field name the Broadcasts JSON uses, so JsonUtility can fill the array.
        /// </summary>
        [System.Serializable]
        private sealed class Catalog { public KeeperRadio.Broadcast[] broadcasts; }

        [Fact]
        public void L18_TheLighthouseAndTheCoastSoundByWeatherAndIndoors()
        {
            Play();
            var burner = Find<AudioSource>("Burner");
            var flag = Find<AudioSource>("Flag flutter");
            Run("wait 1");
            // After one second the burner and the flag flutter must both be playing and audible.
            Assert.True(burner.isPlaying && burner.volume > 0 && flag.isPlaying && flag.volume > 0);

            var hinge = Find<AudioSource>("Door hinge");
            Run("aim Door panel", "key f");
            Assert.True(hinge.isPlaying);
            // Opening plays the hinge at pitch 1; closing it again 1.5 s later plays it at 0.88.
            Assert.Equal(1f, hinge.pitch);
            Run("wait 1.5", "aim Door panel", "key f");
            Assert.Equal(.88f, hinge.pitch);

            var sounds = Find<KeeperSoundscape>();
            Photo("Coastal ship 1");
            // A single photo counts one shutter, and the gallery creak must start within 18.
            Assert.Equal(1, sounds.ShutterCount);
            var creak = Find<AudioSource>("Gallery creak");
            Assert.True(WaitUntil(() => creak.isPlaying, 18));

            CoastalAmbience ambience = CinematicEnvironment.Active.Ambience;
            // The water bed is picked out by its clip name among the ambience's child sources.
            AudioSource water = ambience.GetComponentsInChildren<AudioSource>().First(s => s.clip && s.clip.name == "water-bed");
            Assert.True(water.isPlaying && ambience.WaterLevel > 0 && ambience.RainLevel == 0);
            // The outdoor level is kept so it can be compared with the muffled level under the
            // gallery.
            float outdoors = ambience.WaterLevel;
            // The first day is always clear; rain can come from the second.
            SleepToNextDay();
            CinematicEnvironment.Active.SetWeather(CoastalWeather.Rain, true);
            Run("wait 3");
            Assert.True(ambience.RainLevel > 0);

            // Under the tower's gallery the beds are muffled.
            Run("aim Door panel", "hold w", "wait 0.6", "release w", "wait 3");
            Assert.True(ambience.Indoors);
            Assert.True(ambience.WaterLevel < outdoors);
            Assert.True(flag.GetComponent<AudioLowPassFilter>().cutoffFrequency < 8000);
            AssertNoExceptions();
        }
    }
}
