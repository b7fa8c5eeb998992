/*
 * Exposes the most recently awakened instance through the static Instance, so UI code can play the
 * click sound; PlayClick does nothing if the source or the clip is missing.
 */
using UnityEngine;

public class UISoundManager : MonoBehaviour
{
    public static UISoundManager Instance;

    public AudioSource audioSource;
    public AudioClip clickSound;

    void Awake()
    {
        Instance = this;
    }

    public void PlayClick()
    {
        if (audioSource != null && clickSound != null)
            audioSource.PlayOneShot(clickSound);
    }
}
