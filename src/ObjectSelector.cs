/*
 * Selects and highlights the object under a mouse click or a touch. A press that is not over UI
 * casts a ray from cam. When the hit collider's own object has a Renderer, the previous selection
 * gets its stored color back. The new object then becomes the static selectedRenderer and takes
 * highlightColor.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class ObjectSelector : MonoBehaviour
{
    public Camera cam;

    public Color highlightColor = Color.yellow;

    /// <summary>
    /// Static, so other code can read the latest selection without a reference to this component.
    /// </summary>
    public static Renderer selectedRenderer;

    Renderer lastRenderer;

    Color originalColor;

    void Update()
    {
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        // MOUSE
        if (Mouse.current != null)
        {
            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                SelectObject(
                    Mouse.current.position.ReadValue());
            }
        }

        // TOUCH
        if (Touchscreen.current != null)
        {
            if (Touchscreen.current.primaryTouch.press.wasPressedThisFrame)
            {
                SelectObject(
                    Touchscreen.current.primaryTouch.position.ReadValue());
            }
        }
    }

    void SelectObject(Vector2 screenPos)
    {
        Ray ray = cam.ScreenPointToRay(screenPos);

        // A miss, or a hit without a Renderer, leaves the current selection and highlight as they
        // are.
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            Renderer hitRenderer =
            hit.collider.GetComponent<Renderer>();

            if (hitRenderer != null)
            {
                // RESTAURAR OBJETO ANTERIOR

                if (lastRenderer != null)
                {
                    // Renderer.material gives this renderer its own material instance, so
                    // recoloring does not affect other objects that share the asset.
                    lastRenderer.material.color =
                    originalColor;
                }

                // NOVO OBJETO

                selectedRenderer = hitRenderer;

                lastRenderer = hitRenderer;

                originalColor =
                hitRenderer.material.color;

                // REALCE

                hitRenderer.material.color =
                highlightColor;
            }
        }
    }
}
