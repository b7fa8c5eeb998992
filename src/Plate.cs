using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks what rests on the turntable and carries it along as the plate spins.
/// </summary>
public class Plate : MonoBehaviour
{
    public HashSet<GameObject> collidingObjects = new HashSet<GameObject>();
    private Quaternion lastRotation;

    void Start()
    {
        lastRotation = transform.rotation;
    }

    private void Update()
    {
        // Rotation made since last frame, applied to each resting object around the plate centre.
        Quaternion deltaRotation = transform.rotation * Quaternion.Inverse(lastRotation);
        
        foreach (var obj in collidingObjects)
        {
            // Objects tagged "Grabbed" are held by the player and are not turned.
            if (!obj.CompareTag("Grabbed"))
            {
                obj.transform.RotateAround(transform.position, deltaRotation * Vector3.up, Quaternion.Angle(Quaternion.identity, deltaRotation));
            }
        }

        lastRotation = transform.rotation;
    }
    
    void OnCollisionEnter(Collision collision)
    {
        collidingObjects.Add(collision.gameObject);
    }

    void OnCollisionExit(Collision collision)
    {
        // Destroyed objects are not removed here and may remain in the set.
        collidingObjects.Remove(collision.gameObject);
    }
}
