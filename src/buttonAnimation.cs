/*
 * Gives a UI element hover feedback. Pointer events set a hover flag and play optional sounds, and
 * Update eases the scale toward the hovered or original size each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class buttonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Scale Settings")]
    public Vector3 hoverScaler = new Vector3(1.1f, 1.1f, 1f);
    public float scaleSpeed = 10f;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip hoverSound;
    public AudioClip clickSound;

    private Vector3 originalScale;
    private Vector3 hoverScale;
    private bool isHovering = false;

    void Start()
    {
        originalScale = transform.localScale;
        // Multiplies per axis, so a base scale of (2, 2, 1) with the default scaler hovers at
        // (2.2, 2.2, 1).
        hoverScale = new Vector3(
            originalScale.x * hoverScaler.x,
            originalScale.y * hoverScaler.y,
            originalScale.z * hoverScaler.z
        );

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void Update()
    {
        Vector3 targetScale = isHovering ? hoverScale : originalScale;
        // Uses unscaled time so the easing still runs when the time scale is zero. Each frame
        // closes the fraction deltaTime × scaleSpeed of the remaining gap, for example 10 × 0.016
        // = 16% at 60 fps.
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.unscaledDeltaTime * scaleSpeed);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        if (hoverSound && audioSource)
        {
            audioSource.PlayOneShot(hoverSound);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (clickSound && audioSource)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }
}
