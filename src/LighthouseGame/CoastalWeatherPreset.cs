/*
 * ScriptableObject asset, created from the Lighthouse/Weather preset menu, that holds one weather
 * state: rain, wetness, wind, cloud shape and height, foam, sun dimming, swell, visibility and fog
 * tint.
 */
using UnityEngine;
namespace LighthouseGame {
[CreateAssetMenu(menuName="Lighthouse/Weather preset")]
public class CoastalWeatherPreset : ScriptableObject {
    public CoastalWeather Kind; public string DisplayName; [Range(0,1)] public float Rain, Wetness; [Range(1,90)] public float WindKph=18; [Range(0,1)] public float CloudDensity=.35f, CloudShape=.85f, CloudErosion=.75f, Foam=.15f; [Range(.1f,1)] public float SunDimmer=1; [Range(.1f,2)] public float Swell=1;
    public float CloudAltitude=1400, CloudDepth=2200, Visibility=12000; public Color FogTint=new Color(.7f,.81f,.88f); }
}
