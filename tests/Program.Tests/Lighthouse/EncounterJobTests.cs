// The sea's events, each reached as a keeper reaches it, by sleeping into the days they come on:
// the phenomena from day 2 (L22), the kraken night (L23), the leviathan from day 6 (L24) and the
// weeping girl from day 4 (L25).
using System.Linq;
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Each test starts a fresh watch with Play, drives frames with Run commands and polls game
    /// state through Keep or WaitUntil. Keep refills the fuel and the lamp on every poll, so a wait
    /// of a minute or more cannot end the watch before the encounter plays out.
    /// </summary>
    public class EncounterJobTests : LighthouseTest
    {
        /// <summary>Sleeps on, looking down at the keeper's feet between nights, until the day brings the event.</summary>
        private void SleepUntil(int firstDay, System.Func<bool> comes)
        {
            // The short-circuit means comes() is read only once Session.Day has reached firstDay.
            // With firstDay 6 and the watch starting on day 1, at least five sleeps pass before
            // the event is checked at all. The 40-night cap stops a rule that never fires from
            // looping forever.
            for (int night = 0; night < 40 && (Session.Day < firstDay || !comes()); night++)
            {
                SleepToNextDay();
                // Each waking gets a second of frames, with the keeper aimed at the observation
                // point, before comes() is read again.
                Run("aim Observation point", "wait 1");
            }
            // The loop can also stop at its cap, so the condition is asserted again here rather
            // than trusted.
            Assert.True(comes(), "the event never came");
        }

        [Fact]
        public void L22_PhenomenaAppearFromTheSecondDayOutOfViewAndArePricedInPhotos()
        {
            Play();
            ObservationDirector phenomena = Session.Observations;
            // Preparation is zeroed before day one's twelve seconds, and SpawnCount must still be
            // 0 after them.
            Session.Preparation = 0;
            Run("wait 12");
            Assert.Equal(0, phenomena.SpawnCount);

            SleepToNextDay();
            Assert.True(Keep(() => phenomena.ActiveCount > 0, 40));
            // FirstOrDefault gives null when no effect is showing. Unity's object truth test then
            // sends every later branch to the ghost ship, and its first surface's renderer is used
            // instead.
            ObservationVfx effect = phenomena.Effects.FirstOrDefault(e => e.Showing);
            Renderer shown = effect ? effect.GetComponent<Renderer>() : phenomena.Ghost.Surfaces[0];
            // The spawn must lie wholly outside the keeper's view, with zero margin, so the keeper
            // has to turn to find it.
            Assert.True(SeaPlacement.OutsideView(Keeper.View, shown.bounds, 0));
            // The key and the price come from whichever subject showed, so the photo check below
            // fits either case. The ghost ship uses the fixed "ghostship" key and
            // SkyGhostShip.Points.
            string key = effect ? effect.Definition.Key : "ghostship";
            int points = effect ? effect.Definition.Points : SkyGhostShip.Points;

            Run("aim " + (effect ? effect.name : "Ghost vessel"), "press right");
            // Raising the camera does not frame the subject at once, so the test waits up to 20 s
            // for it to be visible before clicking.
            Assert.True(Keep(() => effect ? effect.VisibleIn(Keeper.View) : phenomena.Ghost.VisibleIn(Keeper.View), 20));
            Run("click", "lift right");
            Assert.Contains(Session.Shots.Last().Subjects, s => s.Key == key && s.Price == points);
            AssertNoExceptions();
        }

        [Fact]
        public void L23_AStormNightBringsTheKrakenOrTheOctopusToTheShip()
        {
            Play();
            var encounter = Find<KrakenEncounter>();
            // As in SleepToNextDay, the fuel is set to the start amount plus the sleep's cost.
            // Here the wake is awaited only as Day reaching 2 within 3 s.
            Session.Fuel = Session.StartFuel + Session.SleepFuelCost;
            Run("aim Bed frame", "key f");
            Assert.True(WaitUntil(() => Session.Day == 2, 3));
            // The storm has risen by the time the keeper wakes: the night's encounter is a storm one.
            CinematicEnvironment.Active.SetWeather(CoastalWeather.Storm, true);
            Run("aim Observation point");
            // The boat must appear with the active encounter first, and the creature may take up
            // to a minute more to surface.
            Assert.True(Keep(() => encounter.IsActive && Session.Director.BoatVisible, 10));
            Assert.True(Keep(() => Session.Director.KrakenVisible, 60));

            // Which body exists depends on Colossal, so the aim target is picked from it.
            Run("aim " + (encounter.Colossal ? "Colossal body" : "Octopus body"), "press right");
            Assert.True(Keep(() => encounter.CreatureInFrame(Keeper.View), 10));
            Run("click", "lift right");
            // Any of the six keys is accepted, because the shot may catch either creature at any
            // of its stages. Only a positive price is required.
            string[] keys = { "kraken", "octopus", "feast", "octopus-feast", "escape", "octopus-escape" };
            Assert.Contains(Session.Shots.Last().Subjects, s => keys.Contains(s.Key) && s.Price > 0);

            Assert.True(Keep(() => encounter.Clock > 50, 60));
            Assert.True(encounter.Presentation.AudioCues > 0);
            // The outcome is checked by branch: no eating leaves no wreck, a colossal feast breaks
            // the ship, and the octopus's feast shows its debris.
            if (!Session.Director.WillEat) Assert.False(encounter.WreckVisible);
            else if (encounter.Colossal) Assert.True(encounter.Destruction.Broken);
            else Assert.True(encounter.Debris.gameObject.activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void L23_TheBrokenShipAndItsWreckAreStillPhotographed()
        {
            Play();
            var encounter = Find<KrakenEncounter>();
            // The storm rises as the keeper sleeps into a night on which the kraken comes for the ship.
            Session.DayBegan += () => { if (encounter.Colossal && Session.Director.WillEat) CinematicEnvironment.Active.SetWeather(CoastalWeather.Storm, true); };
            SleepUntil(2, () => Session.Storm && encounter.Colossal && Session.Director.WillEat);
            Run("aim Observation point");
            // By clock 38 the ship must be broken. The feast photo is taken then, and the wreck
            // photo after clock 62, aimed at a mast piece.
            Assert.True(Keep(() => encounter.Clock > 38, 90));
            Assert.True(encounter.Destruction.Broken);
            Run("aim Colossal body", "press right", "wait 0.3", "click", "lift right");
            Assert.Contains(Session.Shots.Last().Subjects, s => s.Key == "feast");

            Assert.True(Keep(() => encounter.Clock > 62, 30));
            Run("aim BREAK_Mast_1", "press right", "wait 0.3", "click", "lift right");
            Assert.Contains(Session.Shots.Last().Subjects, s => s.Key == "wreck");
            AssertNoExceptions();
        }

        [Fact]
        public void L24_FromTheSixthDayTheLeviathanBreachesAndIsWorthAThousand()
        {
            Play();
            Session.Observations.Automatic = false;
            var leviathan = Find<LeviathanEncounter>();
            // Pending counts as arrival, because the leviathan can be chosen for the day before it
            // starts showing.
            SleepUntil(LeviathanAppearance.FirstDay, () => leviathan.Pending || leviathan.Showing);
            // Four seconds into showing, it must have roared exactly once. The photo of its spine
            // is then priced at 1000.
            Assert.True(Keep(() => leviathan.Showing && leviathan.Age > 4, 60));
            Assert.Equal(1, leviathan.RoarCount);
            Assert.Contains("Прыжок левиафана", Photo("Leviathan spine 00"));
            Assert.Contains(Session.Shots.Last().Subjects, s => s.Key == "leviathan" && s.Price == 1000);
            AssertNoExceptions();
        }

        [Fact]
        public void L25_FromTheFourthDayTheWeepingGirlCriesAndAGazeAtHerEndsTheWatch()
        {
            Play();
            Session.Observations.Automatic = false;
            var girl = Find<WeepingGirlEncounter>();
            // The sleeping ends once the girl is visible, and the crying sound must already be
            // playing.
            SleepUntil(WeepingGirlAppearance.FirstDay, () => girl.IsVisible);
            Assert.True(Find<AudioSource>("Crying").isPlaying);

            Assert.Contains("Дух плачущей девочки", Photo("Weeping girl body"));
            Assert.Contains(Session.Shots.Last().Subjects, s => s.Key == "weeping-girl" && s.Price == 500);
            // After the photo that has the keeper looking at her, she must rise within 4 s, the
            // keeper's controls must lock, and every custom pass on her volume must be enabled.
            Assert.True(WaitUntil(() => girl.Phase == WeepingGirlEncounter.EncounterPhase.Rising, 4));
            Assert.True(Keeper.EncounterControlLocked);
            Assert.True(girl.GetComponent<UnityEngine.Rendering.HighDefinition.CustomPassVolume>().customPasses.TrueForAll(pass => pass.enabled));
            // The watch then ends within 8 s with that reason, which still shows as on-screen text
            // six seconds later.
            Assert.True(WaitUntil(() => Session.GameOver, 8));
            Assert.Equal("Она заметила твой взгляд.", Session.EndReason);
            Assert.Contains("text: Она заметила твой взгляд.", Run("wait 6", "show"));
            AssertNoExceptions();
        }
    }
}
