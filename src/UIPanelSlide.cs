/*
 * Eases a RectTransform toward visiblePosition or hiddenPosition on every frame, depending on
 * isOpen. Open, Close and Toggle only change the flag, so motion continues from wherever the panel
 * is.
 */
using UnityEngine;

public class UIPanelSlide : MonoBehaviour
{
    public RectTransform panel;

    public Vector2 hiddenPosition;
    public Vector2 visiblePosition;

    public float speed = 10f;

    bool isOpen = false;

    void Start()
    {
        if (panel != null)
            panel.anchoredPosition = hiddenPosition;
    }

    void Update()
    {
        if (panel == null) return;

        Vector2 target = isOpen ? visiblePosition : hiddenPosition;

        // Covers deltaTime*speed of the remaining distance each frame, about 17% at 60 fps with
        // speed 10, so the panel approaches the target without snapping to it.
        panel.anchoredPosition = Vector2.Lerp(
            panel.anchoredPosition,
            target,
            Time.deltaTime * speed
        );
    }

    public void Open()
    {
        isOpen = true;
    }

    public void Close()
    {
        isOpen = false;
    }

    public void Toggle()
    {
        isOpen = !isOpen;
    }

    public bool IsOpen()
    {
        return isOpen;
    }
}
