using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Keeps two local fill lights beside the player's boat, strong by day and
    /// much dimmer once the sun has set.
    /// </summary>
    [DefaultExecutionOrder(190)]
    public class EncounterReadability : MonoBehaviour
    {
        public Light SeaFill;
        public Light SeaRim;

        void LateUpdate()
        {
            var env = CinematicEnvironment.Active;
            if (!env) return;
            // Hour 12 peaks at 68 and hour 0 bottoms at -68; the lights dim from 12 down to -3.
            float sun = Mathf.Sin((env.Hour - 6f) / 24f * Mathf.PI * 2f) * 68;
            float dusk = 1 - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(-3f, 12f, sun));
            // Lights follow the boat horizontally but stay at a fixed height above the sea.
            Vector3 player = env.Session.Director.Boat.position; player.y = 0.5f;
            SeaFill.transform.position = player + new Vector3(14, 28, 32);
            SeaRim.transform.position = player + new Vector3(-20, 25, -28);
            SeaFill.range = 110; SeaRim.range = 105;
            // Lights fall by over two orders of magnitude between day and night.
            SeaFill.intensity = Mathf.Lerp(1.8e7f, 42000, dusk);
            SeaRim.intensity = Mathf.Lerp(6e6f, 30000, dusk);
        }
    }
}
