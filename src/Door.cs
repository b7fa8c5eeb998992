using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Toggles between two local poses (pos1/rot1/scale1 closed, pos2/rot2/scale2 open) when clicked
/// while in view.
/// </summary>
public class Door : MonoBehaviour
{
    // optional List of colliders that are interactable for the door (when empty use all children)
    public List<Collider> interactColliders = default;

    // optional transform to animate (if empty animate own transform)
    public Transform transformToAnimate = default;

    // used curve for animation (if empty use ease in-out)
    public AnimationCurve openCurve = default;

    // list of sounds that may be played when the door opens
    public List<AudioClip> openClips = default;
    public List<AudioClip> closeClips = default;

    // the distance the player can be away from the door
    public float interactionRange = 3f;
    // the duration the door animation will take
    public float animationDuration = 1f;

    // the door state
    public bool isOpen = false;

    // the audio source for the door sounds
    public AudioSource audioSource = default;

    // variables for animation
    public Vector3 pos1 = default;
    /// <summary>
    /// Euler angles in degrees, converted with Quaternion.Euler when animating.
    /// </summary>
    public Vector3 rot1Euler = default;
    public Vector3 scale1 = default;
    public Vector3 pos2 = default;
    public Vector3 rot2Euler = default;
    public Vector3 scale2 = default;
    private Coroutine currentAnimation = null;

    private InputSystem_Actions inputs;

    private bool lookingAt = false;
    /// <summary>
    /// This count is static, so it is shared by all doors and every door opening adds to the same
    /// total.
    /// </summary>
    public static int DoorCount = 0;


    void Awake()
    {
        // fix possible problems in the inspector
        fixMissingValues();

        // Input-System Actions initialisieren
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();  // Linksklick
    }

    void Start()
    {
        // try fetching the audioSource (mabye missing in prev. awake())
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        // if still missing add one
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // try to add rigidbody for detecting physics collision (if missing)
        if (GetComponent<Rigidbody>() == null)
        {
            // A kinematic body without gravity is only added for collision events; it stays in
            // place apart from the door animation.
            Rigidbody rb = gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
        }
    }

    // fix missing values if possible
    private void fixMissingValues()
    {
        // if animation target is missing use own transform
        if (transformToAnimate == null)
        {
            transformToAnimate = this.transform;
        }

        // if curve missing use ease in-out curve
        if (openCurve.length == 0)
        {
            // An ease in-out curve from 0 to 1 over t = 0..1; custom curves should use the same
            // 0..1 time range.
            openCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        }

        // if interactables missing use all children colliders
        if (interactColliders == null || interactColliders.Count == 0)
        {
            interactColliders = new List<Collider>(this.GetComponentsInChildren<Collider>());
        }

        // fix values for animation targets if needed
        fixValue(ref pos1, transformToAnimate.localPosition);
        fixValue(ref rot1Euler, transformToAnimate.localRotation.eulerAngles);
        fixValue(ref scale1, transformToAnimate.localScale);
        fixValue(ref pos2, pos1);
        fixValue(ref rot2Euler, rot1Euler);
        fixValue(ref scale2, scale1);
    }

    // helper function to set a value if its still default
    private void fixValue(ref Vector3 value, Vector3 fallback)
    {
        // A zero vector counts as unset, so a pose that really should be at zero cannot be entered
        // and gets replaced.
        if (value == default)
        {
            value = fallback;
        }
    }

    void OnEnable()
    {
        inputs.Player.Enable();
    }

    void OnDisable()
    {
        inputs.Player.Disable();
    }

    void Update()
    {
        CheckLook();
        // At 60 frames per second this chance of 1 in 360,000 per frame comes out to about one
        // toggle per 100 minutes for each door.
        if (UnityEngine.Random.value < 1f / (60 * 60 * 100))
        {
            ToggleOpenState();
        }
    }

    void CheckLook()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // Only colliders in interactColliders count, and only when they are the first thing the
        // ray hits within interactionRange.
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange) && interactColliders.Contains(hit.collider))
        {
            lookingAt = true;
        }
        else
        {
            lookingAt = false;
        }
    }

    // function to toggle the door when looked at
    void TryInteract()
    {
        if (lookingAt)
        {
            ToggleOpenState();
        }
    }

    // function to toggle open state (used for input and animation calles)
    void ToggleOpenState()
    {
        // The state flips before the animation, so a second click during the animation reverses it
        // from the current pose.
        isOpen = !isOpen;
        if (isOpen)
        {
            open();
        }
        else
        {
            close();
        }
    }

    // when opening the door and not already open
    void open()
    {
        StartDoorAnimation(true);
        // Without open clips this returns early, so the door count and monologues below are
        // skipped as well.
        if (openClips.Count == 0)
        {
            return;
        }
        audioSource.clip = openClips[UnityEngine.Random.Range(0, openClips.Count)];
        audioSource.Play();

        // The count rises only while task 0 is active. The monologues fire at exactly the 5th, 9th
        // and 12th opening across all doors.
        if (Game.taskManager.CurrentTaskID == 0)
        {
            DoorCount++;
            Debug.Log($"DoorCount: {DoorCount}");
            if (DoorCount == 5)
            {
                Game.taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("searchingnoodles1"), 8, null, true);
            }
            else
            if (DoorCount == 9)
            {
                Game.taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("searchingnoodles2"), 8, null, true);
            }
            else
            if (DoorCount == 12)
            {
                Game.taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("searchingnoodles3"), 8, null, true);
            }
        }
    }

    // and closing it if open
    void close()
    {
        StartDoorAnimation(false);
        if (closeClips.Count > 0)
        {
            audioSource.clip = closeClips[UnityEngine.Random.Range(0, closeClips.Count)];
            audioSource.Play();
        }
    }

    // function to start the animation
    private void StartDoorAnimation(bool state)
    {
        // if an animation is currently ongoing stop it
        if (currentAnimation != null)
            StopCoroutine(currentAnimation);

        // start the animation
        currentAnimation = StartCoroutine(AnimateDoor(state));
    }

    private IEnumerator AnimateDoor(bool state)
    {
        // I know this code is very weird and writing it like this is quite inefficient
        // but if you pass references of the values to another function the coroutine ends without playing animation
        // if you call a coroutine sub-function and it stops in between (on value) the main coroutine also ends
        // if you then call the function again with the stopped coroutine as reference the animation starts at the index it last stopped


        // start and end value
        Vector3 startPosition = transformToAnimate.localPosition;
        Quaternion startRotation = transformToAnimate.localRotation;
        Vector3 startScale = transformToAnimate.localScale;

        Vector3 targetPosition = state ? pos2 : pos1;
        Quaternion targetRotation = Quaternion.Euler(state ? rot2Euler : rot1Euler);
        Vector3 targetScale = state ? scale2 : scale1;

        // The elapsed time uses Time.deltaTime, so doors freeze while timeScale is 0, which covers
        // the menu and path tracing.
        float time = 0f;

        // over the duration of the animation
        while (time < animationDuration)
        {
            // make linear step
            float t = time / animationDuration;
            // apply animation curve
            float curved_t = openCurve.Evaluate(t);

            // set values according to step
            transformToAnimate.localPosition = Vector3.Lerp(startPosition, targetPosition, curved_t);
            transformToAnimate.localRotation = Quaternion.Slerp(startRotation, targetRotation, curved_t);
            transformToAnimate.localScale = Vector3.Lerp(startScale, targetScale, curved_t);

            // yield for next frame
            time += Time.deltaTime;
            yield return null;
        }

        // set final values to make sure transform is correct
        transformToAnimate.localPosition = targetPosition;
        transformToAnimate.localRotation = targetRotation;
        transformToAnimate.localScale = targetScale;
    }
}
