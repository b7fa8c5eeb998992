/// <summary>
/// Something the centre ray can act on, such as a door, a light group or the fireplace. The
/// interact buttons call Interact on whatever CenterRaycaster currently points at.
/// </summary>
public interface IInteractable
{
    void Interact();

    string GetInteractionText();
}
