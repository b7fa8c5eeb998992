/*
 * Lets one click move the player camera onto this screen and the next click bring it back. OnClick
 * checks that the ray from the centre of view hits this object's own collider within
 * interactionRange. It then locks playerMovement and eases the camera in world space to
 * screenViewPoint. Leaving eases it in local space back to the pose saved on entry, and movement
 * is unlocked only at the end. isMoving ignores clicks during either transition, and moveRoutine
 * holds the running one.
 */
using System.Collections;
using UnityEngine;

public class BildschirmAnschauen : MonoBehaviour
{
    public playerMovement playerMovement;
    public Transform playerCamera;
    public Transform screenViewPoint;

    public float interactionRange = 3f;
    public float transitionDuration = 0.6f;

    private InputSystem_Actions inputs;
    private Coroutine moveRoutine;

    private bool isFocused = false;
    private bool isMoving = false;

    private Vector3 originalLocalPosition;
    private Quaternion originalLocalRotation;

    private Collider ownCollider;

    void Awake()
    {
        inputs = new InputSystem_Actions();

        // Maustaste nutzt Attack-Action
        inputs.Player.Attack.performed += ctx => OnClick();

        // Eigenen Collider merken
        ownCollider = GetComponent<Collider>();
    }

    void OnEnable()
    {
        inputs.Player.Enable();
    }

    void OnDisable()
    {
        inputs.Player.Disable();
    }

    void OnDestroy()
    {
        inputs.Player.Attack.performed -= ctx => OnClick();
    }

    void OnClick()
    {
        // Clicks during a transition are ignored, so a started move finishes before the next
        // toggle.
        if (isMoving) return;

        if (isFocused)
        {
            ExitScreenFocus();
        }
        else
        {
            if (LookingAtScreen())
            {
                EnterScreenFocus();
            }
        }
    }

    bool LookingAtScreen()
    {
        Camera cam = Camera.main;
        if (cam == null) return false;

        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // Only this object's collider counts; any nearer collider on the ray blocks it, and
        // nothing beyond interactionRange is hit.
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange))
            return hit.collider == ownCollider;
        return false;
    }

    void EnterScreenFocus()
    {
        isFocused = true;

        // alte lokale Transform merken (relativ zur Spielerkamera)
        originalLocalPosition = playerCamera.localPosition;
        originalLocalRotation = playerCamera.localRotation;

        // Spieler einfrieren
        if (playerMovement != null)
            playerMovement.locked = true;

        moveRoutine = StartCoroutine(
            MoveCameraToWorld(screenViewPoint.position, screenViewPoint.rotation)
        );
    }

    void ExitScreenFocus()
    {
        isFocused = false;

        if (moveRoutine != null)
            StopCoroutine(moveRoutine);

        moveRoutine = StartCoroutine(
            MoveCameraToLocal(originalLocalPosition, originalLocalRotation)
        );
    }

    IEnumerator MoveCameraToWorld(Vector3 targetPosition, Quaternion targetRotation)
    {
        isMoving = true;

        Vector3 startPosition = playerCamera.position;
        Quaternion startRotation = playerCamera.rotation;

        float elapsed = 0f;

        while (elapsed < transitionDuration)
        {
            // Worked example with transitionDuration 0.6: at elapsed 0.15, t is 0.25 and
            // SmoothStep gives about 0.156, so motion starts slowly and speeds up toward the
            // middle.
            float t = elapsed / transitionDuration;
            t = Mathf.SmoothStep(0f, 1f, t);

            playerCamera.position = Vector3.Lerp(startPosition, targetPosition, t);
            playerCamera.rotation = Quaternion.Slerp(startRotation, targetRotation, t);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // The loop exits before t reaches 1, so the pose is set exactly to the target here.
        playerCamera.position = targetPosition;
        playerCamera.rotation = targetRotation;

        isMoving = false;
    }

    IEnumerator MoveCameraToLocal(Vector3 targetLocalPosition, Quaternion targetLocalRotation)
    {
        isMoving = true;

        Vector3 startPosition = playerCamera.localPosition;
        Quaternion startRotation = playerCamera.localRotation;

        float elapsed = 0f;

        while (elapsed < transitionDuration)
        {
            float t = elapsed / transitionDuration;
            t = Mathf.SmoothStep(0f, 1f, t);

            playerCamera.localPosition = Vector3.Lerp(startPosition, targetLocalPosition, t);
            playerCamera.localRotation = Quaternion.Slerp(startRotation, targetLocalRotation, t);

            elapsed += Time.deltaTime;
            yield return null;
        }

        playerCamera.localPosition = targetLocalPosition;
        playerCamera.localRotation = targetLocalRotation;

        // Movement is unlocked only after the camera is fully back, so the player cannot walk
        // while it is still travelling.
        if (playerMovement != null)
            playerMovement.locked = false;

        isMoving = false;
    }
}
