/*
 * Checks rule code directly, with no running game: catalog ids against their keys, the position
 * kernels that shape each phenomenon over time, the daily rolls for the weeping girl and the
 * leviathan, and the leviathan's breach path. Calls go to static members or to fresh instances,
 * and the assertions read the returned values.
 */
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    public class EncounterRulesTests
    {
        [Fact]
        public void KindIdsNameTheirCatalogEntries()
        {
            Assert.Equal("aurora", ObservationKernels.Catalog[ObservationKernels.Aurora].Key);
            Assert.Equal("meteors", ObservationKernels.Catalog[ObservationKernels.Meteors].Key);
            Assert.Equal("waterspout", ObservationKernels.Catalog[ObservationKernels.Waterspout].Key);
            // Ids and keys do not share names: the Whirlpool id maps to "rift" and GlowingTide
            // maps to "bloom".
            Assert.Equal("rift", ObservationKernels.Catalog[ObservationKernels.Whirlpool].Key);
            Assert.Equal("lanterns", ObservationKernels.Catalog[ObservationKernels.ConvoyLanterns].Key);
            Assert.Equal("bloom", ObservationKernels.Catalog[ObservationKernels.GlowingTide].Key);
            // Every catalog definition carries a Weather array of exactly five entries.
            foreach (ObservationDefinition definition in ObservationKernels.Catalog)
                Assert.Equal(5, definition.Weather.Length);
        }

        [Fact]
        public void KernelsShapeEachPhenomenon()
        {
            // A meteor shows only in the first 2.8 s of its 22 s cycle, offset 6.7 s per part.
            Assert.NotEqual(Vector3.zero, ObservationKernels.Evaluate(ObservationKernels.Meteors, .5f, .5f, 1f, 30f));
            // At 30 s any non-zero point passes, but at 35 s the exact point (0, 85, 0) is
            // required.
            Assert.Equal(new Vector3(0, 85, 0), ObservationKernels.Evaluate(ObservationKernels.Meteors, .5f, .5f, 1f, 35f));
            // The waterspout's column rises to the 545 m cloud base.
            Assert.Equal(545f, ObservationKernels.Evaluate(ObservationKernels.Waterspout, .3f, 1f, 0f, 18f).y, 2);
            // The glowing tide and the whirlpool lie on the water.
            Assert.InRange(ObservationKernels.Evaluate(ObservationKernels.GlowingTide, .4f, .5f, 2f, 16f).y, 0f, .3f);
            Assert.InRange(ObservationKernels.Evaluate(ObservationKernels.Whirlpool, .4f, .5f, 2f, 16f).y, -.1f, .5f);
            // An unknown kind id such as 99 yields Vector3.zero.
            Assert.Equal(Vector3.zero, ObservationKernels.Evaluate(99, .5f, .5f, 0f, 1f));
        }

        [Fact]
        public void WeepingGirlAppearsFromDayFourOnAHalfChanceFixedForTheDay()
        {
            var girl = new WeepingGirlAppearance();
            // Day 3 comes before the first day, so even a roll of 0 gives no appearance.
            girl.BeginDay(3, 0f);
            Assert.False(girl.Appears);
            girl.BeginDay(4, .2f);
            Assert.True(girl.Appears);
            // A second BeginDay for day 4 with .9 keeps the earlier result, so the roll holds for
            // the whole day.
            girl.BeginDay(4, .9f);
            Assert.True(girl.Appears);
            // On day 5, a roll of −1, which is outside 0..1, gives no appearance.
            girl.BeginDay(5, -1f);
            Assert.False(girl.Appears);
        }

        [Fact]
        public void LeviathanIsChosenFromDaySixAndConsumedOncePerDay()
        {
            var leviathan = new LeviathanAppearance();
            leviathan.BeginDay(5, 0f);
            // Day 5 is too early, so there is nothing to consume.
            Assert.False(leviathan.TryConsume());
            leviathan.BeginDay(6, .49f);
            // A .49 roll on day 6 selects the leviathan. TryConsume succeeds once, and the second
            // call fails.
            Assert.True(leviathan.TryConsume());
            Assert.False(leviathan.TryConsume());
            // Beginning day 6 again does not restore Pending after it has been consumed.
            leviathan.BeginDay(6, 0f);
            Assert.False(leviathan.Pending);
            // A roll of 1 on day 7 does not select it.
            leviathan.BeginDay(7, 1f);
            Assert.False(leviathan.Selected);
        }

        [Fact]
        public void BreachRisesAtTheFarSideArcsOverAndDivesAtTheNear()
        {
            Assert.Equal(12.3f, LeviathanBreach.DiveTime, 1);
            // Before entry, the point waits at y −40 and z −110, on the far side.
            Assert.Equal(new Vector3(0, -8 - 32, -110), LeviathanBreach.Point(LeviathanBreach.EntryTime - 1f));
            // The apex time adds a quarter circle, πR/2 travelled at Speed, to the entry time.
            float apex = LeviathanBreach.EntryTime + Mathf.PI * LeviathanBreach.Radius / 2f / LeviathanBreach.Speed;
            Vector3 top = LeviathanBreach.Point(apex);
            Assert.Equal(102f, top.y, 2);
            Assert.Equal(0f, top.z, 2);
            // At Lifetime, z is +110, so the dive ends on the opposite side.
            Assert.Equal(110f, LeviathanBreach.Point(LeviathanBreach.Lifetime).z);
            // A point one spine length back along the path lies lower than the head at the apex.
            Assert.True(LeviathanBreach.Point(apex, LeviathanBreach.SpineLength).y < top.y);
            // The shake is stronger at entry than at 7 s.
            Assert.True(LeviathanBreach.ShakeEnvelope(LeviathanBreach.EntryTime) > LeviathanBreach.ShakeEnvelope(7f));
        }
    }
}
