/*
 * While the door is open, fills any IWaterFillable that stays in the trigger by 0.005 per physics
 * step. A filling sound plays from the clip position that matches the current water level. The
 * sound stops when the door closes, when the object leaves the trigger, or when FillWater returns
 * false.
 */
using UnityEngine;

public class waterFiller : MonoBehaviour
{
    public Door door;
    public AudioSource audioSource;

    private void Update() {
        if(!door.isOpen && audioSource.isPlaying) {
            audioSource.Stop();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!door.isOpen)
            return;

        IWaterFillable fillable = other.GetComponent<IWaterFillable>();

        if (fillable == null)
            return;

        // Starts new audio cleanly
        if (audioSource != null && !audioSource.isPlaying)
        {
            // Resumes at the matching point in the clip, so a level of 0.5 on a 4 s clip starts at
            // 2 s.
            audioSource.time = audioSource.clip.length * fillable.waterLevel;
            audioSource.Play();
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!door.isOpen)
            return;

        IWaterFillable fillable = other.GetComponent<IWaterFillable>();

        if (fillable == null)
            return;

        // This runs on every physics step, so the fill rate follows the fixed timestep.
        if (!fillable.FillWater(0.005f))
        {
            // Reached max → stop sound
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            return;
        }

        // Still filling → ensure sound is playing
        if (audioSource != null && !audioSource.isPlaying)
        {
            audioSource.time = audioSource.clip.length * fillable.waterLevel;
            audioSource.Play();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!door.isOpen)
            return;

        if (other.GetComponent<IWaterFillable>() == null)
            return;

        // Left trigger → stop immediately
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }
}
