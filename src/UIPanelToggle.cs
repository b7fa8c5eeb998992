/*
 * Shows, hides or flips a target GameObject from UI events; each action does nothing when no
 * target is assigned.
 */
using UnityEngine;

public class UIPanelToggle : MonoBehaviour
{
    [Header("Painel")]
    public GameObject targetPanel;

    public void OpenPanel()
    {
        if (targetPanel != null)
            targetPanel.SetActive(true);
    }

    public void ClosePanel()
    {
        if (targetPanel != null)
            targetPanel.SetActive(false);
    }

    public void TogglePanel()
    {
        if (targetPanel != null)
            targetPanel.SetActive(!targetPanel.activeSelf);
    }
}
