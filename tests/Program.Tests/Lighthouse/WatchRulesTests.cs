// The rules the watch's jobs rest on, checked in the running level: what Escape closes first, when
// the lamp may be repaired, what a sleep costs, when the radio airs a bulletin, when a phenomenon may
// come and what counts as seen in a photo.
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Checks the rules the watch's jobs rest on, directly in the running level. Input commands are
    /// mixed with direct calls to the session, the radio, the observation director and
    /// PhotoEvidence, and with field writes that skip waiting. The Escape order, the lamp's repair
    /// conditions and the sleep's fuel cost are driven through keys. Radio bulletins, phenomenon
    /// weights and photo evidence are probed by calling their methods under each blocking condition
    /// in turn.
    /// </summary>
    public class WatchRulesTests : LighthouseTest
    {
        [Fact]
        public void EscapeClosesTheRadioThenTheInspectionAndOnlyThenPauses()
        {
            Play();
            Photo("Coastal ship 1");
            // With the radio open, the first Escape closes only the radio and the pause menu stays
            // shut.
            Run("wait 2.1", "aim Radio cabinet", "key f", "key escape");
            Assert.False(Session.Radio.ControlsOpen);
            Assert.False(Session.MenuOpen);
            // Digit 1 and a click open the inspection of the first photo. Escape closes it first,
            // and only the third Escape pauses.
            Run("key digit1", "click", "key escape");
            Assert.False(Keeper.IsInspecting);
            Assert.False(Session.MenuOpen);
            Run("key escape");
            Assert.True(Session.MenuOpen);
        }

        [Fact]
        public void TheLampIsRepairedOnlyOnceOutAfterThePreparationAndEscapeLeavesTheRepair()
        {
            Play();
            // F at the lamp starts no repair while the lamp is lit, nor while it is out during
            // preparation; only a dark lamp after preparation starts one.
            Run("aim Lamp", "key f");
            Assert.False(Session.IsRepairingLamp);
            Session.Lamp = 0;
            Run("key f");
            Assert.False(Session.IsRepairingLamp);
            Session.Preparation = 0;
            Run("key f");
            Assert.True(Session.IsRepairingLamp);
            Run("key escape");
            // Escape during the repair cancels it without pausing and posts the interruption
            // message.
            Assert.False(Session.IsRepairingLamp || Session.MenuOpen);
            Assert.Equal("Починка прервана.", Session.Message);
        }

        [Fact]
        public void SleepCostsTenPercentMoreEachDayAndEndsTheWatchWhenTheFuelFallsShort()
        {
            Play();
            int[] costs = new int[5];
            for (int day = 1; day <= 5; day++)
            {
                Session.Day = day;
                costs[day - 1] = Session.SleepFuelCost;
            }
            // The costs fit 20 × 1.1^(day − 1) rounded down. Day 4 gives 26.62, which becomes 26,
            // and day 5 gives 29.28, which becomes 29.
            Assert.Equal(new[] { 20, 22, 24, 26, 29 }, costs);
            Session.Day = 1;
            // Day one's sleep costs 20, so 19 s of fuel is too little. The watch ends with the
            // fuel reason and stays on day 1.
            Session.Fuel = 19;
            Run("aim Bed frame", "key f", "wait 2");
            Assert.True(Session.GameOver);
            Assert.Equal((1, "Топливо кончилось. Маяк погас."), (Session.Day, Session.EndReason));
        }

        [Fact]
        public void ABulletinAirsOnlyOnItsBandWithTheSetOnAndTimeStillToCome()
        {
            Play();
            KeeperRadio radio = Session.Radio;
            // Each refusal checks one blocking condition: day one, the set off, a storm bulletin,
            // no time to come, and a lighthouse bulletin. A ship report is also refused while the
            // set is tuned to 101.6.
            Assert.False(radio.ConsiderForecast("ship", 10));
            radio.SetPower(false);
            SleepToNextDay();
            Assert.False(radio.ConsiderReport("ship"));
            radio.SetPower(true);
            Assert.False(radio.ConsiderForecast("weather-storm", 10));
            Assert.False(radio.ConsiderForecast("ship", 0));
            Assert.False(radio.ConsiderForecast("lighthouse", 10));
            radio.Tune(101.6f);
            Assert.False(radio.ConsiderReport("ship"));
            radio.Tune(94.2f);
            // None of the refused calls may count as a broadcast.
            Assert.Equal(0, radio.BroadcastCount);

            // On its band a report airs six times in ten, and nothing cuts into it.
            bool aired = false;
            // At six chances in ten, all 60 attempts fail with probability 0.4^60, so the loop is
            // effectively sure to air one.
            for (int i = 0; i < 60 && !aired; i++) aired = radio.ConsiderReport("ship");
            Assert.True(aired);
            Assert.Equal("ship", radio.CurrentBroadcast);
            // The subtitle is the transcript's first sentence with its full stop.
            Assert.Equal(radio.Transcript.Split(". ")[0] + ".", radio.Subtitle);
            Assert.False(radio.ConsiderReport("kraken"));
        }

        [Fact]
        public void PhenomenaComeFromTheSecondDayByWeatherAndTheNightKindsOnlyAfterDark()
        {
            Play();
            ObservationDirector phenomena = Session.Observations;
            // On day one kind 0 has no weight at all.
            Assert.Equal(0f, phenomena.Weight(0));
            SleepToNextDay();
            CinematicEnvironment environment = CinematicEnvironment.Active;
            environment.SetWeather(CoastalWeather.Clear, true);
            environment.SetHour(12);
            // The index Effects.Length is probed next to Aurora and Waterspout. At clear noon all
            // three weigh 0.
            Assert.Equal((0f, 0f, 0f), (phenomena.Weight(ObservationKernels.Aurora), phenomena.Weight(ObservationKernels.Waterspout), phenomena.Weight(phenomena.Effects.Length)));
            environment.SetHour(22);
            // At 22 h in clear weather, the aurora and the kind at index Effects.Length both weigh
            // 1.
            Assert.Equal((1f, 1f), (phenomena.Weight(ObservationKernels.Aurora), phenomena.Weight(phenomena.Effects.Length)));
            environment.SetWeather(CoastalWeather.Storm, true);
            // A storm raises the waterspout to 3 and drops the other two to 0, even at night.
            Assert.Equal((0f, 3f, 0f), (phenomena.Weight(ObservationKernels.Aurora), phenomena.Weight(ObservationKernels.Waterspout), phenomena.Weight(phenomena.Effects.Length)));
        }

        [Fact]
        public void APhotoCountsWhatIsAboveTheWaterInFrameAndInSight()
        {
            Play();
            Camera view = Keeper.View;
            // With the starting view, a point ahead and above the water counts, while one below
            // the water or behind the camera does not.
            Assert.True(PhotoEvidence.Point(view, new Vector3(0, 5, 60)));
            Assert.False(PhotoEvidence.Point(view, new Vector3(0, -1, 60)));
            Assert.False(PhotoEvidence.Point(view, new Vector3(0, 5, -60)));
            Run("aim Spawn view");
            // After aiming at the spawn view, a point 20 m out at eye height does not count, while
            // one at the same depth 16 m to the side does.
            Assert.False(PhotoEvidence.Point(view, new Vector3(-1, 1.65f, -20)));
            Assert.True(PhotoEvidence.Point(view, new Vector3(16, 3, -20)));
        }
    }
}
