/*
 * Checks four small rule types with no scene: BeaconMaintenance for lamp fuel and darkness,
 * BeaconPumpStroke for the pump handle, GazeExposure for a held look, and RadioTuning for the
 * dial. The first three carry state from step to step, so each assertion depends on every call
 * before it.
 */
using LighthouseGame;
using Xunit;

namespace Program.Tests.Lighthouse
{
    public class LighthouseRulesTests
    {
        [Fact]
        public void LampBurnsItsFuelThenDarknessGrowsToTheWarningCap()
        {
            float lamp = 2f, darkness = 0f;
            // With 2 s of lamp and a 5 s tick, the lamp burns down to 0 and the remaining 3 s go
            // into darkness.
            BeaconMaintenance.Tick(ref lamp, ref darkness, 5f, repairing: false);
            Assert.Equal(0f, lamp);
            Assert.Equal(3f, darkness);
            // Another 30 s would give 33, but darkness stops at WarningSeconds.
            BeaconMaintenance.Tick(ref lamp, ref darkness, 30f, repairing: false);
            Assert.Equal(BeaconMaintenance.WarningSeconds, darkness);
            lamp = 10f;
            // While repairing, the lamp does not burn, so it stays at 10.
            BeaconMaintenance.Tick(ref lamp, ref darkness, 5f, repairing: true);
            Assert.Equal(10f, lamp);
        }

        [Fact]
        public void PumpStrokeCountsOnlyAFullSweepToTheFarStopAndBack()
        {
            var pump = new BeaconPumpStroke();
            Assert.False(pump.Move(-1f, 1f));
            // A 0.1 s push moves the handle only partway, to −0.64, and counts nothing.
            Assert.False(pump.Move(2f, 0.1f));
            Assert.Equal(-0.64f, pump.Position, 3);
            // A NaN input counts no stroke.
            Assert.False(pump.Move(float.NaN, 1f));
            for (int stroke = 1; stroke <= BeaconPumpStroke.RequiredStrokes; stroke++)
            {
                // Reaching the far stop alone counts nothing. Only the return completes a stroke
                // and raises CompletedStrokes.
                Assert.False(pump.Move(2f, 1f));
                Assert.True(pump.Move(-2f, 1f));
                Assert.Equal(stroke, pump.CompletedStrokes);
            }
            Assert.True(pump.Complete);
            // Once the pump is Complete, further moves count nothing.
            Assert.False(pump.Move(2f, 1f));
        }

        [Fact]
        public void GazeTriggersOnceAfterThreeSecondsAndALongLookAwayResetsIt()
        {
            var gaze = new GazeExposure();
            Assert.False(gaze.Step(2f, looking: true, eligible: true));
            // A 0.1 s look away keeps the 2 s already gathered. A further 0.2 s, 0.3 s in all,
            // clears it.
            Assert.False(gaze.Step(0.1f, looking: false, eligible: true));
            Assert.Equal(2f, gaze.Seconds);
            Assert.False(gaze.Step(0.2f, looking: false, eligible: true));
            Assert.Equal(0f, gaze.Seconds);
            gaze.Step(2f, looking: true, eligible: true);
            // A single step while not eligible also clears the count.
            gaze.Step(0.01f, looking: true, eligible: false);
            Assert.Equal(0f, gaze.Seconds);
            // Exactly 3 s does not trigger, but the next 0.01 s does. Later steps return false
            // while Triggered stays true.
            Assert.False(gaze.Step(3f, looking: true, eligible: true));
            Assert.True(gaze.Step(0.01f, looking: true, eligible: true));
            Assert.False(gaze.Step(1f, looking: true, eligible: false));
            Assert.True(gaze.Triggered);
        }

        [Fact]
        public void RadioClampsTheDialAndFindsTheStationsWithinTheirWindows()
        {
            // Clamp rounds to a tenth (95.26 becomes 95.3), caps at 108 and turns NaN into 94.2.
            Assert.Equal(95.3f, RadioTuning.Clamp(95.26f), 3);
            Assert.Equal(108f, RadioTuning.Clamp(140f));
            Assert.Equal(94.2f, RadioTuning.Clamp(float.NaN), 3);
            Assert.Equal(RadioBand.Coast, RadioTuning.Band(94.5f));
            Assert.Equal(RadioBand.Weather, RadioTuning.Band(101.6f));
            Assert.Equal(RadioBand.Distant, RadioTuning.Band(88.95f));
            Assert.Equal(RadioBand.Static, RadioTuning.Band(98f));
            // The signal is partial, 0.6, at 94.4 in the coast band, and zero on static at 98.
            Assert.Equal(0.6f, RadioTuning.Signal(94.4f), 3);
            Assert.Equal(0f, RadioTuning.Signal(98f));
        }
    }
}
