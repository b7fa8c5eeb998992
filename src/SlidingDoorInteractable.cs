/*
 * Slides a door between its starting local position and that position plus openOffset, and plays
 * the open or close sound. The coroutine holds isMoving, so interactions are ignored during the
 * slide. After the slide's first frame it sets the shared UIPanelManager.blockHintText flag and
 * shows the ESC hint on the "Text_Mensage" object. Update undoes both when Escape is pressed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class SlidingDoorInteractable : MonoBehaviour, IInteractable
{
    [Header("Configuração da Porta")]
    public Transform door;
    [Tooltip("Deslocamento local quando aberta")]
    public Vector3 openOffset = new Vector3(1.5f, 0f, 0f);
    public float speed = 2f;

    [Header("Som")]
    public AudioSource audioSource;
    public AudioClip openSound;
    public AudioClip closeSound;

    private bool isOpen = false;
    private bool isMoving = false;
    private bool isEditing = false;
    private TMP_Text globalHintText;

    private Vector3 closedPosition;
    private Vector3 openedPosition;

    void Start()
    {
        GameObject obj = GameObject.Find("Text_Mensage");
        if (obj != null)
        {
            globalHintText = obj.GetComponent<TMP_Text>();
        }

        // Both positions are captured once at Start, so the door must be closed at that moment;
        // for example, a door closed at (0,0,0) with the default offset opens at (1.5,0,0).
        closedPosition = door.localPosition;
        openedPosition = closedPosition + openOffset;
    }

    public string GetInteractionText()
    {
        return isOpen ? "Fechar porta" : "Abrir porta";
    }

    public void Interact()
    {
        if (!isMoving)
            StartCoroutine(SlideDoor());
    }

    void Update()
    {
        // Voltar da janela (ESC)
        if (isEditing && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            isEditing = false;
            UIPanelManager.blockHintText = false;
            if (globalHintText != null)
            {
                globalHintText.text = "[ ESPAÇO ] Interagir";
            }
        }
    }

    System.Collections.IEnumerator SlideDoor()
    {
        isMoving = true;

        Vector3 startPos = door.localPosition;
        // The slide starts from the current position, and the target is chosen before isOpen
        // flips.
        Vector3 targetPos = isOpen ? closedPosition : openedPosition;

        // Toca som
        if (audioSource)
        {
            audioSource.clip = isOpen ? closeSound : openSound;
            audioSource.Play();
        }

        yield return null; // espera 1 frame

        isEditing = true;
        UIPanelManager.blockHintText = true;
        if (globalHintText != null)
        {
            globalHintText.text = "[ ESC ] Voltar";
        }

        float time = 0f;

        while (time < 1f)
        {
            // With speed 2 the slide lasts about half a second; Vector3.Lerp clamps time above 1,
            // and the assignment after the loop sets the exact target.
            time += Time.deltaTime * speed;
            door.localPosition = Vector3.Lerp(startPos, targetPos, time);
            yield return null;
        }

        door.localPosition = targetPos;
        // isOpen flips only after the door arrives, so during the slide the interaction text still
        // names the old action.
        isOpen = !isOpen;
        isMoving = false;
    }
}
