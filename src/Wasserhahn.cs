/*
 * Drives a faucet's water particles and sound from a door's isOpen flag, which it checks every
 * frame. Particles run only while the door is open. When the door opens, the audio plays. While it
 * stays open, playback past loopEnd is sent back to loopStart, so that stretch repeats. When the
 * door closes, playback jumps to loopEnd so the rest of the clip plays out.
 */
using UnityEngine;

public class Wasserhahn : MonoBehaviour
{
    public Door door;
    public ParticleSystem waterParticles;
    public bool prevDoor;
    public Collider fillCollider;
    public AudioSource audioSource;
    private float loopStart = 5f;
    private float loopEnd = 16.8f;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (door.isOpen)
        {
            if (!waterParticles.isPlaying)
            {
                waterParticles.Play();
            }
        }
        else
        {
            if (waterParticles.isPlaying)
            {
                waterParticles.Stop();
            }
        }

        // prevDoor holds the previous frame's state, so this runs only on the frame the door
        // changes.
        if (door.isOpen != prevDoor)
        {
            if (door.isOpen)
            {
                audioSource.Play();
            }
            else
            {
                audioSource.time = loopEnd;
            }
        }
        prevDoor = door.isOpen;

        if (door.isOpen && audioSource.isPlaying)
        {
            if (audioSource.time > loopEnd)
            {
                audioSource.time = loopStart;
            }
        }
    }
}
