using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Shows the hint to interact and switches it to the back hint while the target is being edited.
/// </summary>
public class InteractUI : MonoBehaviour
{
    public Button button;
    private TMP_Text globalHintText;
    private IInteractable interactable;
    private bool isEditing = false;

    void Awake()
    {
        // Looked up by name once in Awake, which runs when the button is instantiated, before
        // Setup; if nothing is found, the hints are simply not shown.
        GameObject textObj = GameObject.Find("Text_Mensage");
        if (textObj != null)
        {
            globalHintText = textObj.GetComponent<TMP_Text>();
        }
    }

    public void Setup(IInteractable target)
    {
        interactable = target;
        isEditing = false;
        if (globalHintText != null)
        {
            globalHintText.text = "[ ESPAÇO ] Interagir";
        }

        // Conecta o botão visual aos seus mesmos eventos de clique
        if (button != null)
        {
            // Listeners are cleared so repeated Setup calls do not stack up duplicate OnClick
            // handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }
    }

    public void OnClick()
    {
        if (interactable == null) return;

        isEditing = true;
        if (globalHintText != null)
        {
            globalHintText.text = "[ ESC ] Voltar";
        }

        // Chama a ação real do objeto (luzes, portas, trilho, etc)
        interactable.Interact();
    }

    void Update()
    {
        // Escape only restores the hint text; it does not undo the interaction.
        if (isEditing && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            isEditing = false;
            if (globalHintText != null)
            {
                globalHintText.text = "[ ESPAÇO ] Interagir";
            }
        }
    }
}
