/*
 * Swings a hinged pivot between local Y angle 0 and openAngle on each interaction and plays the
 * matching sound. isMoving ignores interactions while the swing runs. After the swing's first
 * frame the door enters an editing state: it sets the shared UIPanelManager.blockHintText flag and
 * shows the ESC hint on the "Text_Mensage" text object. Update clears that state and restores the
 * interact hint when Escape is pressed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class DoorInteractable : MonoBehaviour, IInteractable
{
    [Header("Configuração da Porta")]
    public Transform pivot; // eixo da dobradiça
    public float openAngle = 90f;
    public float speed = 2f;

    [Header("Som")]
    public AudioSource audioSource;
    public AudioClip openSound;
    public AudioClip closeSound;

    private bool isOpen = false;
    private bool isMoving = false;
    private bool isEditing = false;
    private TMP_Text globalHintText;

    void Start()
    {
        // Looked up by name once; if it is missing, hint text updates are skipped.
        GameObject obj = GameObject.Find("Text_Mensage");
        if (obj != null)
        {
            globalHintText = obj.GetComponent<TMP_Text>();
        }
    }

    public string GetInteractionText()
    {
        return isOpen ? "Fechar porta" : "Abrir porta";
    }

    public void Interact()
    {
        if (!isMoving)
            StartCoroutine(RotateDoor());
    }

    void Update()
    {
        // Voltar da janela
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

    System.Collections.IEnumerator RotateDoor()
    {
        isMoving = true;

        // The target comes from isOpen before it flips at the end; for example, a closed door with
        // openAngle 90 turns from its current Y to 90.
        float targetAngle = isOpen ? 0f : openAngle;
        float startAngle = pivot.localEulerAngles.y;

        // Toca som
        if (audioSource)
        {
            audioSource.clip = isOpen ? closeSound : openSound;
            audioSource.Play();
        }

        yield return null; // espera 1 frame

        isEditing = true;          // agora ESC funciona
        UIPanelManager.blockHintText = true;
        if (globalHintText != null)
        {
            globalHintText.text = "[ ESC ] Voltar";
        }

        float time = 0;

        while (time < 1f)
        {
            time += Time.deltaTime * speed;
            // LerpAngle takes the shortest way around and clamps time at 1, so the last frame
            // reaches targetAngle; X and Z rotation are reset to 0 on every frame.
            float angle = Mathf.LerpAngle(startAngle, targetAngle, time);
            pivot.localEulerAngles = new Vector3(0, angle, 0);
            yield return null;
        }

        // isOpen flips only after the swing ends, so during the motion the interaction text still
        // names the old action.
        isOpen = !isOpen;
        isMoving = false;
    }
}
