/*
 * Passes a click on to the interactable that CenterRaycaster currently points at, if there is one.
 */
using UnityEngine;

public class InteractButtonHandler : MonoBehaviour
{
    public void OnClick()
    {
        if (CenterRaycaster.currentInteractable != null)
        {
            CenterRaycaster.currentInteractable.Interact();
        }
    }
}
