/*
 * Plays a randomly chosen clip through the attached AudioSource on each collision whose relative
 * speed reaches minSpeed.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody), typeof(Collider), typeof(AudioSource))]
public class CollideSound : MonoBehaviour
{
    [Header("Collision Sounds")]
    public List<AudioClip> collisionSounds;

    [Header("Minimum Impact Speed")]
    public float minSpeed = 2f;

    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Play Sound if Collision is strong enough
        AudioClip collisionSoundEffect = collisionSounds[Random.Range(0, collisionSounds.Count)];

        // Example: with minSpeed 2, a hit at relative speed 1.5 stays silent and one at 2 plays;
        // the clip is picked before this check either way.
        if (collision.relativeVelocity.magnitude >= minSpeed)
        {
            audioSource.PlayOneShot(collisionSoundEffect);
        }
    }
}
