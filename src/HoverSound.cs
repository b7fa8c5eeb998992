using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Plays the AudioSource once each time the pointer ray starts hitting this object, or, with
/// playOnlyOncePerHover off, whenever it has stopped while the ray still hits it.
/// </summary>
[RequireComponent(typeof(Collider))]
public class HoverSound : MonoBehaviour
{
    public bool playOnlyOncePerHover = true;

    public Color debugRayColor = Color.green;

    private AudioSource audioSource;
    private bool isHovering;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            Debug.LogWarning("No AudioSource found. Adding one automatically.");
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void Update()
    {
        if (Pointer.current == null || Camera.main == null)
            return;

        Vector2 mousePos = Pointer.current.position.ReadValue();
        Camera cam = Camera.main;

        // Normalize the mouse position
        Vector2 normalizedMousePos = new Vector2(mousePos.x / Screen.width, mousePos.y / Screen.height);

        // Get the camera rect in pixel coordinates
        Rect rect = cam.rect;
        Vector2 screenPoint = new Vector2(
            Mathf.Lerp(rect.xMin * Screen.width, rect.xMax * Screen.width, normalizedMousePos.x),
            Mathf.Lerp(rect.yMin * Screen.height, rect.yMax * Screen.height, normalizedMousePos.y)
        );

        // Create the ray
        Ray ray = cam.ScreenPointToRay(screenPoint);

        // Debug visualization
        Debug.DrawRay(ray.origin, ray.direction * 100f, debugRayColor);

        // Raycast
        if (Physics.Raycast(ray, out RaycastHit hit) && hit.collider.gameObject == gameObject)
        {
            // With playOnlyOncePerHover the sound only plays on the frame the hover starts. The flag
            // resets only when the ray stops hitting this object.
            if (!isHovering || !playOnlyOncePerHover)
            {
                PlayHoverSound();
                isHovering = true;
            }
        }
        else
        {
            isHovering = false;
        }
    }

    void PlayHoverSound()
    {
        // If the sound is still playing, a new hover does not restart it.
        if (!audioSource.isPlaying)
            audioSource.Play();
    }
}
