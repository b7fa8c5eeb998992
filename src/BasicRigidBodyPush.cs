/*
 * Pushes rigidbodies that this object's CharacterController runs into, but only when canPush is
 * on, the body is not kinematic and its layer is in pushLayers.
 */
using UnityEngine;

public class BasicRigidBodyPush : MonoBehaviour
{
    public LayerMask pushLayers;
    public bool canPush;

    [Range(0.5f, 5f)]
    public float strength = 1.1f;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (canPush)
        {
            PushRigidBodies(hit);
        }
    }

    void PushRigidBodies(ControllerColliderHit hit)
    {
        Rigidbody body = hit.collider.attachedRigidbody;

        if (body == null || body.isKinematic)
            return;

        // Turns the layer index into a one-bit mask so it can be tested against pushLayers; layer
        // 8, for example, gives 256.
        int bodyLayerMask = 1 << body.gameObject.layer;

        if ((bodyLayerMask & pushLayers.value) == 0)
            return;

        if (hit.moveDirection.y < -0.3f)
            return;

        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
        body.AddForce(pushDir * strength, ForceMode.Impulse);
    }
}
