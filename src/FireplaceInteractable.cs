/*
 * Turns a fire object on and off through SetFireState, which keeps isOn and the object's active
 * state matched. Start forces the fire off, so both begin in the off state.
 */
using UnityEngine;

public class FireplaceInteractable : MonoBehaviour, IInteractable
{
    [Header("Prefab do fogo")]
    public GameObject firePrefab;

    private bool isOn = false;

    void Start()
    {
        SetFireState(false);
    }

    public string GetInteractionText()
    {
        return isOn ? "Apagar lareira" : "Acender lareira";
    }

    public void Interact()
    {
        SetFireState(!isOn);
    }

    void SetFireState(bool state)
    {
        isOn = state;
        if (firePrefab != null)
            firePrefab.SetActive(state);
    }
}
