/*
 * A radio that Attack toggles on and off while the ray from the screen centre hits any of its
 * listed colliders. Update only sets the volumes of the two sources. When the radio is off both
 * are muted; when it is on, music plays while the antenna door is closed and static while it is
 * open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Radio : MonoBehaviour
{
    public AudioSource staticSource;
    public AudioSource musicSource;
    public List<Collider> interactColliders;
    public Door antenna;

    private InputSystem_Actions inputs;
    private bool on;
    private float interactionRange= 3f;

    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();

    private void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();
    }

    private void Update()
    {
        if (on)
        {
            if (!antenna.isOpen)
            {
                musicSource.volume = 1;
                staticSource.volume = 0;
            }
            else
            {
                musicSource.volume = 0;
                staticSource.volume = 1;
            }
        }
        else
        {
            staticSource.volume = 0;
            musicSource.volume = 0;
        }
    }

    private bool CheckLook()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange)) {
            // Any collider in the list counts, so several parts of the model can be clicked.
            if (interactColliders.Contains(hit.collider)) {
                return true;
            }
        }
        return false;
    }
    
    private void TryInteract()
    {
        if (CheckLook())
        {
            Toggle();
        }
    }

    private void Toggle()
    {
        on = !on;
    }
}
