/*
 * Sets isColliding while a collider stays inside this object's trigger, and clears it when one
 * leaves.
 */
using UnityEngine;

public class collisionCheck : MonoBehaviour
{
    public bool isColliding;

    private void OnTriggerStay(Collider other)
    {
        isColliding = true;
    }
    private void OnTriggerExit(Collider other)
    {
        isColliding = false;
    }
}
