/*
 * Fades two sets of lights between off and full brightness on each interaction, then switches the
 * emission of the listed renderers and plays a switch sound. Interact stops any running fade and
 * starts a new one, and the fade flips isOn first, so the interaction text already shows the next
 * action while the fade runs.
 */
using UnityEngine;

public class AdvancedLightGroup : MonoBehaviour, IInteractable
{
    [Header("Luzes principais")]
    public Light[] mainLights;

    [Header("Luzes de preenchimento")]
    public Light[] fillLights;

    [Header("Materiais emissivos")]
    public Renderer[] emissiveObjects;

    [Header("Config")]
    public float fadeSpeed = 2f;

    public Color emissionOn = new Color(1f, 0.85f, 0.6f);
    public Color emissionOff = Color.black;

    [Header("Som")]
    public AudioSource audioSource;
    public AudioClip switchSound;

    private bool isOn = false;

    // ===== TEXTO DE INTERAÇÃO =====
    public string GetInteractionText()
    {
        return isOn ? "Desligar luz" : "Ligar luz";
    }

    public void Interact()
    {
        // Only one fade runs at a time; a new fade starts from the full on or full off level of
        // its direction, not from the current intensity.
        StopAllCoroutines();
        StartCoroutine(FadeLights());
    }

    System.Collections.IEnumerator FadeLights()
    {
        isOn = !isOn;
        float target = isOn ? 1f : 0f;
        float time = 0f;

        // time grows by fadeSpeed per second, so with fadeSpeed 2 the fade lasts about half a
        // second; Mathf.Lerp clamps time above 1, so the last frame lands exactly on the target.
        while (time < 1f)
        {
            time += Time.deltaTime * fadeSpeed;
            float value = Mathf.Lerp(isOn ? 0 : 1, target, time);

            // Luzes principais
            foreach (var light in mainLights)
            {
                // Main lights peak at intensity 4 and fill lights at 1.2; null entries are
                // skipped.
                if (light)
                    light.intensity = value * 4f;
            }

            // Luzes de preenchimento
            foreach (var light in fillLights)
            {
                if (light)
                    light.intensity = value * 1.2f;
            }

            yield return null;
        }

        // Emissão dos materiais
        foreach (var r in emissiveObjects)
        {
            if (r)
            {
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
