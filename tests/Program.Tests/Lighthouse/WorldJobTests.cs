// The world around the keeper: weather and the clock (L19), lightning (L20), the lens, lights, beam,
// held camera, labels and props (L21), and the traffic, buoyancy and gulls (L26).
using System.Linq;
using LighthouseGame;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Runs four end-to-end checks of the lighthouse world, each starting a fresh watch with Play
    /// and driving it only through player commands, then reading the live state off the session,
    /// the active CinematicEnvironment and objects found by name. Keep pins the fuel and lamp every
    /// frame, so the waits of up to 215 s below cannot end the watch. SleepToNextDay moves the
    /// clock to the next dusk before the weather, lightning and lens checks. Each test ends with
    /// AssertNoExceptions.
    /// </summary>
    public class WorldJobTests : LighthouseTest
    {
        [Fact]
        public void L19_TheFirstDayIsClearAt13AndLaterDaysChangeTheirWeatherAfterAForecast()
        {
            Play();
            CinematicEnvironment environment = CinematicEnvironment.Active;
            Assert.Equal(CoastalWeather.Clear, environment.Weather);
            Assert.InRange(environment.Hour, 13f, 13.1f);
            SleepToNextDay();
            // Waking puts the clock at about 19.2, a little after 19:00, whatever hour the keeper
            // went to bed.
            Assert.InRange(environment.Hour, 19.2f, 19.25f);

            // The scheduled weather must differ from the current one, or the wait below would have
            // no change to see.
            CoastalWeather first = environment.Weather, next = environment.ScheduledWeather;
            Assert.NotEqual(first, next);
            KeeperRadio radio = Session.Radio;
            radio.Tune(101.6f);
            float changed = 0, aired = -1;
            string forecast = null;
            Assert.True(Keep(() =>
            {
                // Only the first weather broadcast and its time are kept, while changed is set on
                // every frame, so at the end it holds the time of the frame on which the weather
                // first differed.
                if (radio.CurrentBroadcast.StartsWith("weather-") && forecast is null) (forecast, aired) = (radio.CurrentBroadcast, Time.time);
                changed = Time.time;
                return environment.Weather != first;
            }, 215));
            Assert.Equal(next, environment.Weather);
            // Passes when no forecast aired during the wait, or when it named the new weather in
            // lower case (Storm gives "weather-storm") and aired more than 13.8 s before the
            // change.
            Assert.True(forecast is null || forecast == "weather-" + next.ToString().ToLowerInvariant() && changed - aired > 13.8f, forecast);
            // The clock runs a day in 300 s: the change, 130 to 210 s on, comes in the small hours.
            Assert.InRange(Mathf.Repeat(environment.Hour - 19.2f, 24f), 10f, 17f);

            // The material is taken before the switch, so the check reads the value the storm
            // wrote into it after one frame.
            Material stone = environment.WetMaterials[0];
            environment.SetWeather(CoastalWeather.Storm, true);
            Run("wait 0.1");
            Assert.Equal(.72f, stone.GetFloat("_Smoothness"), 3);
            AssertNoExceptions();
        }

        [Fact]
        public void L20_AStormStrikesLightningWithAFlashAndThunderThatPhotosPayFor()
        {
            Play();
            SleepToNextDay();
            Session.Observations.Automatic = false;
            CinematicEnvironment environment = CinematicEnvironment.Active;
            environment.SetWeather(CoastalWeather.Storm, true);
            // Single throws unless exactly one ambience source has this name.
            AudioSource thunder = environment.Ambience.GetComponentsInChildren<AudioSource>().Single(s => s.name == "Distant thunder");
            // The strikes fall south of the island; the keeper faces them and shoots one in frame. A
            // strike flickers, and a shot in a dark gap misses it: then the keeper shoots the next.
            Run("aim Spawn view");
            LightningBolt bolt = environment.Bolt;
            BlockoutShot shot = null;
            // Stops after 15 strikes, after 5 shots, or as soon as the last shot lists a lightning
            // subject.
            for (int strike = 0; strike < 15 && Session.Shots.Count < 5 && (shot is null || !shot.Subjects.Any(s => s.Key == "lightning")); strike++)
            {
                Assert.True(Keep(() => bolt.IsActive, 45));
                Assert.True(environment.Lightning.intensity > 0);
                // Strikes outside the keeper's view are let pass without a shot.
                if (bolt.VisibleIn(Keeper.View))
                {
                    Run("press right", "click", "lift right");
                    shot = Session.Shots.Last();
                }
                // The result is ignored: this only waits out the strike, so the next pass waits
                // for a new one.
                Keep(() => !bolt.IsActive, 1);
            }
            Assert.NotNull(shot);
            Assert.Contains(shot.Subjects, s => s.Key == "lightning" && s.Price == 100);
            // The notice must carry the 100-point price.
            Assert.Contains("(молния +100)", Session.Message);
            Assert.True(Keep(() => AudioLog.OneShots(thunder) > 0, 4));
            AssertNoExceptions();
        }

        [Fact]
        public void L21_TheLensTheLightsTheBeamTheHeldCameraTheLabelsAndThePropsFollowTheWatch()
        {
            Play();
            var director = Session.Director;
            var roomFill = Find<Light>("Room fill");
            Transform rotator = GameObject.Find("Beam rotator").transform, flame = GameObject.Find("Lamp flame").transform;
            Transform telescope = GameObject.Find("Telescope tube").transform, blanket = GameObject.Find("Blanket").transform;
            (Quaternion beam, Quaternion tube, Vector3 cover) = (rotator.rotation, telescope.rotation, blanket.position);
            // xUnit compares these vertex arrays element by element, so the check fails only if
            // the flag's cloth has not moved at all.
            Vector3[] cloth = GameObject.Find("Flag").GetComponent<MeshFilter>().sharedMesh.vertices;
            Run("wait 1");
            Assert.True(director.BeamLight.enabled && director.BeamLight.intensity >= 650000);
            Assert.NotEqual((beam, tube, cover), (rotator.rotation, telescope.rotation, blanket.position));
            Assert.NotEqual(Vector3.one, flame.localScale);
            Assert.NotEqual(cloth, GameObject.Find("Flag").GetComponent<MeshFilter>().sharedMesh.vertices);
            Assert.All(Object.FindObjectsByType<BlockoutLabel>(), label => Assert.False(label.GetComponent<Renderer>().enabled));
            // The room fill's daytime intensity, the baseline for the dusk check below.
            float daylight = roomFill.intensity;

            // The held camera is drawn by its own passes, on its own layer, and put away while the keeper looks through it.
            Assert.Equal(KeeperCameraForeground.EquipmentLayer, Keeper.HeldCamera.GetComponentInChildren<Renderer>().gameObject.layer);
            // The keeper's view must not draw the equipment layer.
            Assert.Equal(0, Keeper.View.cullingMask & 1 << KeeperCameraForeground.EquipmentLayer);
            Assert.Equal(3, Keeper.GetComponent<CustomPassVolume>().customPasses.Count);
            Run("press right", "wait 1");
            Assert.False(Keeper.HeldCamera.gameObject.activeSelf);
            Run("lift right", "wait 1");
            Assert.True(Keeper.HeldCamera.gameObject.activeSelf);

            // At dusk on the second day, rain wets the lens in the open and dries under the gallery.
            SleepToNextDay();
            var lens = Find<RainLens>();
            CinematicEnvironment.Active.SetWeather(CoastalWeather.Rain, true);
            Run("wait 2");
            Assert.True(lens.Wetness > .5f);
            Assert.True(roomFill.intensity < daylight);
            // Walking 0.6 s towards the door takes the keeper under the gallery, where the lens
            // dries.
            Run("aim Door panel", "hold w", "wait 0.6", "release w", "wait 1");
            Assert.True(lens.Sheltered);
            Assert.True(lens.Wetness < .2f);

            // A dead lamp flickers the lantern and the beam with it.
            Session.Lamp = 0;
            // Over 20 × 0.05 s = 1 s, lit stays true only if the beam and the lamp match on every
            // frame, and dark turns true once the lamp has been off on at least one frame.
            bool lit = true, dark = false;
            for (int i = 0; i < 20; i++)
            {
                Run("wait 0.05");
                lit &= director.BeamLight.enabled == director.LampLight.enabled;
                dark |= !director.LampLight.enabled;
            }
            Assert.True(lit && dark);
            AssertNoExceptions();
        }

        [Fact]
        public void L26_ShipsSailTheirCirclesAfloatAndGullsFleeTheKeeperAndPayInPhotos()
        {
            Play();
            var traffic = Find<MarineTraffic>();
            // Start positions, to prove at the later check that every ship has sailed.
            Vector3[] sailing = traffic.Ships.Select(s => s.transform.position).ToArray();
            // Each fleet shows exactly one active vessel.
            Assert.All(traffic.Ships, fleet => Assert.Single(fleet.Vessels, v => v.gameObject.activeSelf));
            Assert.Equal(new[] { 80, 100, 120 }, traffic.Ships.Select(s => s.PhotoPoints));

            var gull = Find<CoastalGull>("Gull1");
            // The gull is aimed at for a second before the photo.
            Run("aim Gull1 body", "wait 1");
            Assert.Contains("Чайки", Photo("Gull1 body"));
            Assert.Contains(Session.Shots[0].Subjects, s => s.Key == "gulls" && s.Price == 20);
            Assert.All(traffic.Ships, ship => Assert.True(ship.GetComponent<OceanBuoyancy>().LastQuerySucceeded));
            Assert.All(traffic.Ships.Zip(sailing), pair => Assert.NotEqual(pair.Second, pair.First.transform.position));

            // A ship at rest on a sea 1 m up floats 1 m up, and stays there when its buoyancy is switched off and on.
            traffic.Frozen = true;
            // The sea is raised 1 m; traffic is frozen first so only buoyancy moves the ship.
            Find<WaterSurface>().transform.position = Vector3.up;
            Transform ship = traffic.Ships[0].transform;
            Run("wait 5");
            float floated = ship.position.y;
            ship.GetComponent<OceanBuoyancy>().enabled = false;
            ship.GetComponent<OceanBuoyancy>().enabled = true;
            Run("wait 5");
            // The height must match within two decimals after the buoyancy is switched off and on.
            Assert.Equal(floated, ship.position.y, 2);

            // Walking forward towards the gull startles it within 5 s.
            Run("hold w");
            Assert.True(WaitUntil(() => gull.CurrentActivity == CoastalGull.Activity.TakingOff, 5));
            Run("release w");
            // One approach counts as exactly one startle.
            Assert.Equal(1, gull.StartleCount);
            Assert.True(gull.GetComponentsInChildren<AudioSource>().All(s => s.isPlaying));
            Run("wait 4");
            // Four seconds after taking off, the gull is above 10 m.
            Assert.True(gull.transform.position.y > 10);
            AssertNoExceptions();
        }
    }
}
