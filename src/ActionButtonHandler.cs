using UnityEngine;

/// <summary>
/// Script simples para a ActionButton chamar o Interact da interface central
/// Usar no Button: OnClick
/// </summary>
public class ActionButtonHandler : MonoBehaviour
{
    /// <summary>
    /// currentInteractable is refreshed every frame by CenterRaycaster and may be null.
    /// </summary>
    public void OnActionButtonPressed()
    {
        if (CenterRaycaster.currentInteractable != null)
        {
            CenterRaycaster.currentInteractable.Interact();
        }
    }
}
