/*
 * Flushes when Attack is pressed while the screen-centre ray hits interactCollider within
 * interactionRange. It fires the Flush trigger and plays the open or closed sound depending on the
 * door. The input actions are created in Awake and are enabled only while the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class toilet : MonoBehaviour
{
    public Collider interactCollider; // toilet's collider
    public float interactionRange = 3f;
    public AudioClip soundOpen;
    public AudioClip soundClose;
    public Door door;

    public Animator animator;
    public AudioSource audioSource;

    private InputSystem_Actions inputs;

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        // Subscribe to the Attack action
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

    bool LookingAt()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange))
        {
            return hit.collider == interactCollider;
        }

        return false;
    }


    void TryInteract()
    {

        // Presses are ignored while the sound plays, so a flush cannot restart partway through.
        if (!audioSource.isPlaying && LookingAt())
        {
            animator.SetTrigger("Flush");

            // Play correct sound
            audioSource.clip = door.isOpen ? soundOpen : soundClose;
            audioSource.Play();
        }


    }

}
