/*
 * Fades a CanvasGroup in from transparent to opaque over fadeDuration seconds each time the object
 * is enabled. Until the fade ends, the group takes no input and lets raycasts through.
 */
using UnityEngine;

public class UIFadeIn : MonoBehaviour
{
    public float fadeDuration = 1f;
    private CanvasGroup canvasGroup;
    private float timer;
    private bool fading;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    private void OnEnable()
    {
        StartFadeIn();
    }

    public void StartFadeIn()
    {
        timer = 0f;
        fading = true;
    }

    private void Update()
    {
        if (!fading)
            return;

        timer += Time.deltaTime;
        // With fadeDuration 2, alpha is 0.25 after 0.5 s. The clamp holds it at 1 once the timer
        // passes the duration.
        float t = Mathf.Clamp01(timer / fadeDuration);
        canvasGroup.alpha = t;

        if (t >= 1f)
        {
            fading = false;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }
}
