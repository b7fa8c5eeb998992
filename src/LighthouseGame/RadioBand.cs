/*
 * Named radio bands the game can tune between, declared in fixed order.
 */
namespace LighthouseGame
{
    public enum RadioBand { Static, Coast, Weather, Distant }
}
