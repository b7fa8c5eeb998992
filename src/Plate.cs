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
        // The axis is the rotation's vector part, turned round when w is negative, so that the angle
        // (0 to 180) turns the objects the way the plate went.
        Vector3 axis = new Vector3(deltaRotation.x, deltaRotation.y, deltaRotation.z) * Mathf.Sign(deltaRotation.w);
        // Objects destroyed while resting on the plate get no exit message; they leave the set here.
        collidingObjects.RemoveWhere(obj => obj == null);
        
        foreach (var obj in collidingObjects)
        {
            // Objects tagged "Grabbed" are held by the player and are not turned.
            if (!obj.CompareTag("Grabbed"))
            {
                obj.transform.RotateAround(transform.position, axis, Quaternion.Angle(Quaternion.identity, deltaRotation));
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
        // Destroyed objects get no exit message; Update removes them.
        collidingObjects.Remove(collision.gameObject);
    }
}
