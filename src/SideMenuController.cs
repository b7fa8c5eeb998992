/*
 * Slides a side panel between a closed position one panel width off to the left and a fixed open
 * position, one move at a time.
 */
using System.Collections;
using UnityEngine;

public class SideMenuController : MonoBehaviour
{
    public RectTransform panel;

    private bool isOpen = false;
    private bool isMoving = false;

    private Vector2 closedPos;
    private Vector2 openPos;

    public float speed = 8f;

    void Start()
    {
        float width = panel.rect.width;

        closedPos = new Vector2(-width, 0);
        openPos = new Vector2(207f, -435f);

        panel.anchoredPosition = closedPos;
    }

    public void ToggleMenu()
    {
        // Toggles are ignored while the panel is moving; isOpen flips as soon as the move starts.
        if (isMoving) return;

        StartCoroutine(
            MoveMenu(isOpen ? closedPos : openPos)
        );

        isOpen = !isOpen;
    }

    IEnumerator MoveMenu(Vector2 target)
    {
        isMoving = true;

        while (Vector2.Distance(panel.anchoredPosition, target) > 0.1f)
        {
            // Each frame covers deltaTime*speed of the remaining distance, about 13% at 60 fps
            // with speed 8; once the panel is within 0.1 units the loop ends and the panel snaps
            // to the target.
            panel.anchoredPosition = Vector2.Lerp(
                panel.anchoredPosition,
                target,
                Time.deltaTime * speed
            );

            yield return null;
        }

        panel.anchoredPosition = target;
        isMoving = false;
    }
}
