/*
 * Listens for the Attack input and, when the ray from the centre of the main camera's view hits
 * the antenna transform, runs a timed toggle that flips the extended state once animationDuration
 * has passed.
 */
using UnityEngine;
using System.Collections;

public class Antenne : MonoBehaviour
{
    public float animationDuration = 0.5f;
    public Transform antenna;

    private InputSystem_Actions inputs;
    private bool isAnimating = false;
    private bool isExtended = true;
    public Transform Ant0;
    public Transform Ant1;
    public Transform Ant2;
    public Transform Ant3;

    void Awake()
    {
        // Input-System Actions initialisieren
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();  // Linksklick
        inputs.Enable();
    }

    void OnDestroy()
    {
        inputs.Disable();
    }

    void Start()
    {
    }

    void TryInteract()
    {
        // Raycast aus der Bildschirmmitte
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            // The isAnimating check keeps a second toggle from starting mid-run, so repeated
            // clicks within animationDuration flip the state only once.
            if (hit.transform == antenna && !isAnimating)
            {
                StartCoroutine(ToggleAntenna());
            }
        }
    }

    IEnumerator ToggleAntenna()
    {
        isAnimating = true;
        float elapsed = 0f;

        while (elapsed < animationDuration)
        {
            // Uses scaled frame time, so while timeScale is 0 the wait does not advance.
            elapsed += Time.deltaTime;
            yield return null;
        }

        isExtended = !isExtended;
        isAnimating = false;
    }
}
