using UnityEngine;
using StarterAssets;
using TMPro;
using System.Collections;
using UnityEngine.InputSystem;

/// <summary>
/// Maps a CenterRaycaster tag to a panel. GetPanelByTag returns the first match.
/// </summary>
[System.Serializable]
public class PanelItem
{
    public string tag;
    public UIPanelSlide panel;
}

public class UIPanelManager : MonoBehaviour
{
    UIPanelSlide currentPanel;
    bool isEditing = false;
    /// <summary>
    /// Shared with the door scripts. While true, the manager does not rewrite the hint, so a door's
    /// "[ ESC ] Voltar" stays until ESC clears it.
    /// </summary>
    public static bool blockHintText = false;

    [Header("Desktop")]
    public StarterAssetsInputs starterAssetsInputs;

    [Header("Desktop Controller")]
    public FirstPersonController firstPersonController;

    [Header("Desktop Camera")]
    public GameObject playerFollowCamera;

    [Header("Input")]
    public PlayerInput playerInput;

    [Header("UI")]
    public TMP_Text hintText; // aponta para seu TextMeshPro

    public PanelItem[] panelsByTag;

    public void EnterEditMode()
    {
        // Repeated calls do nothing while already editing.
        if (isEditing) return;

        Debug.Log("ENTER EDIT MODE");

        isEditing = true;

        if (hintText != null)
            hintText.text = "[ ESC ] Voltar";

        // Disable Desktop camera
        if (playerFollowCamera != null)
            playerFollowCamera.SetActive(false);

        if (firstPersonController != null)
            firstPersonController.enabled = false;

        if (starterAssetsInputs != null)
            starterAssetsInputs.canLook = false;

        // Edit mode frees the cursor for panel UI. Exit locks it again.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    void ExitDesktopEditMode()
    {
        Debug.Log("EXIT EDIT MODE");

        isEditing = false;

        if (hintText != null)
        {
            hintText.text = "[ ESPAÇO ] Interagir";
            hintText.ForceMeshUpdate(); // redesenha no próximo frame
        }

        // Restore Desktop camera
        if (playerFollowCamera != null)
            playerFollowCamera.SetActive(true);

        if (firstPersonController != null)
            firstPersonController.enabled = true;

        if (starterAssetsInputs != null)
            starterAssetsInputs.canLook = true;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    /// <summary>
    /// Waits a frame, then turns the text off and on across another frame to force a TMP redraw.
    /// isEditing and blockHintText are checked after the wait because they may have changed.
    /// </summary>
    IEnumerator ShowHintNextFrame()
    {
        yield return null; // espera 1 frame

        if (hintText != null && !isEditing && !blockHintText)
        {
            // força refresh do TMP
            hintText.gameObject.SetActive(false);
            yield return null;
            hintText.gameObject.SetActive(true);
            hintText.text = "[ ESPAÇO ] Interagir";
            hintText.ForceMeshUpdate();
        }
    }

    /// <summary>
    /// Order matters: the edit mode keys come first, then a 3D slot, then a tag, and only when
    /// neither is in view is the panel closed.
    /// </summary>
    void Update()
    {
        // Acesso Editmode
        if (!isEditing && playerInput != null && playerInput.actions["Edit Mode"] != null && playerInput.actions["Edit Mode"].WasPressedThisFrame())
        {
            Debug.Log("ENTER EDIT MODE");
            EnterEditMode();
        }

        // Sair Editmode
        if (isEditing && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            ExitDesktopEditMode();
        }

        // VERIFICA SLOT PRIMEIRO (prioridade absoluta)
        if (CenterRaycaster.currentSlot != null)
        {
            UIPanelSlide slotPanel = CenterRaycaster.currentSlot.panel;

            if (slotPanel != null)
            {
                if (currentPanel != slotPanel)
                {
                    CloseCurrent();
                    currentPanel = slotPanel;
                    currentPanel.Open();
                    Debug.Log("PAINEL MOVEIS ABERTO: " + currentPanel.name);

                    StartCoroutine(ShowHintNextFrame());
                }

                if (hintText != null && !isEditing && (!blockHintText))
                {
                    // Written directly: a refresh coroutine started every frame switched the hint
                    // off again each frame, so it never showed.
                    hintText.text = "[ ESPAÇO ] Interagir";
                }

                // Returning here keeps the tag lookup from replacing the slot's panel in the same
                // frame.
                return; // 🔥 IMPORTANTE: não deixa tag sobrescrever depois
            }
        }

        // SE NÃO FOR SLOT 3D → usa TAG normal
        string tag = CenterRaycaster.currentTag;
        UIPanelSlide targetPanel = GetPanelByTag(tag);

        if (targetPanel != null)
        {
            if (currentPanel != targetPanel)
            {
                CloseCurrent();
                currentPanel = targetPanel;
                currentPanel.Open();
                Debug.Log("PAINEL MOVEIS ABERTO: " + currentPanel.name);
            }

            if (hintText != null && !isEditing && (!blockHintText))
            {
                hintText.text = "[ ESPAÇO ] Interagir";
            }

            return;
        }

        // SE NÃO ESTÁ OLHANDO NADA → fecha painel
        if (string.IsNullOrEmpty(CenterRaycaster.currentTag) && CenterRaycaster.currentSlot == null)
        {
            if (hintText != null && isEditing && (!blockHintText))
            {
                hintText.text = "";
            }

            CloseCurrent();
        }
    }

    UIPanelSlide GetPanelByTag(string tag)
    {
        foreach (var item in panelsByTag)
        {
            if (item.tag == tag)
                return item.panel;
        }

        return null;
    }

    /// <summary>
    /// Closing a panel always leaves edit mode too, which restores the camera and locks the cursor.
    /// </summary>
    void CloseCurrent()
    {
        if (currentPanel != null)
        {
            currentPanel.Close();
            ExitDesktopEditMode();
            currentPanel = null;
        }
    }
}
