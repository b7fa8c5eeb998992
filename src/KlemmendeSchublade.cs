/*
 * Plays a sound and shows one of six short monologues, picked at random, when the player presses
 * Attack while aiming at this object's own collider within range. The input callback is bound in
 * Awake, and the Player map is switched on and off with the component, so clicks are ignored while
 * it is disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class KlemmendeSchublade : MonoBehaviour
{
    public float interactionRange = 3f;
    private AudioSource audioSource;
    private InputSystem_Actions inputs;
    private string[] messages;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();
        
        // Each entry is a key that is looked up through TranslationHelper when it is shown, so a
        // change of language applies to the next message.
        messages = new[]
        {
            "stuck1", 
            "stuck2", 
            "stuck3", 
            "stuck4", 
            "stuck5", 
            "stuck6", 
        };
    }

    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();

    private bool LookingAt()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange))
        {
            if (hit.collider == GetComponent<Collider>())
            {
                return true;
            }
        }
        return false;
    }
    
    private void TryInteract()
    {
        if (LookingAt())
        {
            audioSource.Play();
            Game.taskDisplayer.DisplayMonologue(
                TranslationHelper.Instance.Get(messages[UnityEngine.Random.Range(0, messages.Length)]), 
                4f, unImportant: true);
        }
    }
}
