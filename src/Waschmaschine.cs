/*
 * Swaps this object for a prefab when the attack action fires while the player is looking at its
 * interaction collider. A ray from the center of the main camera's view must hit that collider
 * within interactionRange. The prefab then spawns at this object's position and rotation, and this
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Waschmaschine : MonoBehaviour
{
    public Collider interactionCollider;
    public GameObject prefab;
    public float interactionRange = 3f;
    private InputSystem_Actions inputs;

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        inputs.Player.Attack.performed += ctx => TryInteract();
    }

    private void OnEnable()
    {
        inputs.Player.Enable();
    }

    private void OnDisable()
    {
        inputs.Player.Disable();
    }

    private bool LookingAt()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        if (Physics.Raycast(ray, out hit, interactionRange) && hit.collider == interactionCollider)
        {
            return true;
        }
        return false;
    }

    private void TryInteract()
    {
        if (LookingAt())
        {
            Instantiate(prefab, transform.position, transform.rotation);
            Destroy(gameObject);
        }
    }
}
