/*
 * Keeps the global listener volume in step with a value stored in PlayerPrefs. Start restores it
 * (defaulting to 1, full volume) and mirrors it on the slider, and SetVolume applies and stores
 * each new value.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsManager : MonoBehaviour
{
    [Header("Slider Volume")]
    public Slider volumeSlider;

    void Start()
    {
        float savedVolume =
            PlayerPrefs.GetFloat("MasterVolume", 1f);

        AudioListener.volume = savedVolume;

        if (volumeSlider != null)
        {
            volumeSlider.value = savedVolume;
        }
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;

        PlayerPrefs.SetFloat("MasterVolume", volume);

        Debug.Log("Volume: " + volume);
    }
}
