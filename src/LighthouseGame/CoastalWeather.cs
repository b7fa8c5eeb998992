/*
 * Named weather states for the coast, declared in fixed order.
 */
namespace LighthouseGame
{
    public enum CoastalWeather { Clear, Cloudy, Fog, Rain, Storm }
}
