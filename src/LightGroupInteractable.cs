/*
 * Switches a group of lights on or off instantly on each interaction, with no fade, toggles
 * emission on the listed renderers and plays the switch sound once.
 */
using UnityEngine;

public class LightGroupInteractable : MonoBehaviour, IInteractable
{
    [Header("Luzes do grupo")]
    public Light[] lights;

    [Header("Materiais emissivos (opcional)")]
    public Renderer[] emissiveObjects;

    public Color emissionOn = Color.white;
    public Color emissionOff = Color.black;

    [Header("Som")]
    public AudioSource audioSource;
    public AudioClip switchSound;

    private bool isOn = false;

    public string GetInteractionText()
    {
        return isOn ? "Desligar luzes" : "Ligar luzes";
    }

    public void Interact()
    {
        ToggleLights();
    }

    void ToggleLights()
    {
        // isOn flips first, so the lights, the emission and the returned interaction text all
        // follow the new state; null entries in both arrays are skipped.
        isOn = !isOn;

        foreach (var light in lights)
        {
            if (light != null)
                light.enabled = isOn;
        }

        foreach (var r in emissiveObjects)
        {
            if (r != null)
            {
                // Renderer.material gives a per-renderer material instance, so other objects that
                // share the material keep their emission.
                if (isOn)
                    r.material.EnableKeyword("_EMISSION");
                else
                    r.material.DisableKeyword("_EMISSION");

                r.material.SetColor("_EmissionColor",
                    isOn ? emissionOn : emissionOff);
            }
        }

        if (audioSource && switchSound)
            audioSource.PlayOneShot(switchSound);
    }
}
