/*
 * First-person controller built on a Rigidbody and driven by Input System actions. Input callbacks
 * only record state (move vector, crouch goal, sprint speed) or start one-off actions (jump,
 * flashlight, grab). Update then applies that state each frame: velocity, extra fall gravity,
 * mouse look, the interaction highlight, ground timing for bunny hops and crouch changes.
 * Crouching scales and moves the body through a coroutine, and standing up first checks headroom
 * with upward rays. Grabbing joins a tagged object to grabAnchor with a SpringJoint. Game.inMenu
 * and locked pause movement, looking and jumping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class playerMovement : MonoBehaviour
{
    [SerializeField]
    private bool _locked;
    private Rigidbody rb;
    public collisionCheck GroundDetector;
    public AnimationCurve crouchAnimationCurve;
    public Light flashLight;
    public InteractableVisualisation interactableVisualisation;
    public Rigidbody grabAnchor;
    public List<AudioClip> flashLightSounds;
    public List<AudioClip> stepSounds;
    public List<AudioClip> stepSoundsSprinting;
    public float defaultSpeed = 3f;
    public float sprintSpeed = 6f;
    public float crouchSpeed = 1.5f;
    public float jumpForce = 1f;
    public float interactionRange = 3f;
    public float mouseSensitivity = 100f;
    public float bHopMaxTimeOnGround = 0.1f;
    public float bHopBonusPerHop = 0.5f;
    public float crouchSizeMultiplier = 0.5f;
    public float crouchAnimationDuration = 0.2f;
    public float stepSoundInterval = 0.6f;
    public float stepSoundIntervalSprint = 0.3f;
    private const float maxGrabDistance = 2f;
    private const float minGrabDistance = 0.1f;


    /// <summary>
    /// Ground speed chosen by the sprint callbacks. controls() replaces it with crouchSpeed while
    /// crouched and adds bHopExtraSpeed on top.
    /// </summary>
    private float speed = 3f;
    private InputSystem_Actions inputs;
    private Vector2 moveInput;
    private float xRotation = 0f;
    /// <summary>
    /// Bonus that grows with each quick jump and drops to 0 once the player stays grounded longer
    /// than bHopMaxTimeOnGround.
    /// </summary>
    private float bHopExtraSpeed = 0f;
    /// <summary>
    /// Seconds spent grounded since the last landing, reset to 0 every frame in the air.
    /// </summary>
    private float timeOnGround = 0f;
    /// <summary>
    /// Standing height scale, captured once in Start. The crouched height is yScale ×
    /// crouchSizeMultiplier.
    /// </summary>
    private float yScale;
    private bool crouched;
    /// <summary>
    /// crouchGoal follows the button. crouched follows the body, and Update brings the two
    /// together, retrying the stand-up each frame while headroom is blocked.
    /// </summary>
    private bool crouchGoal;
    private Coroutine currentAnimation;
    /// <summary>
    /// Distance of grabAnchor in front of its parent, between minGrabDistance and maxGrabDistance.
    /// </summary>
    private float grabDist = 1f;
    private GameObject currentlyGrabbed;
    private AudioSource audioSource;
    private float lastStepSoundTime;

    public bool locked
    {
        get
        {
            return _locked;
        }
        set
        {
            // Setting true clears input and horizontal velocity at once. While locked, controls()
            // repeats this every frame.
            _locked = value;
            if (_locked)
            {
                StopMovementImmediately();
            }
        }
    }

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        inputs.Player.Move.performed += ctx => moveInput = ctx.ReadValue<Vector2>();
        // Canceled fires when the input goes back to rest, so the player stops instead of keeping
        // the last vector.
        inputs.Player.Move.canceled += ctx => moveInput = Vector2.zero;

        inputs.Player.Jump.performed += Jump_performed;

        inputs.Player.Crouch.performed += ctx => crouchGoal = true;
        inputs.Player.Crouch.canceled += ctx => crouchGoal = false;

        // Writes speed directly. A sprint held while crouched takes effect after standing up.
        inputs.Player.Sprint.performed += ctx => speed = sprintSpeed;
        inputs.Player.Sprint.canceled += ctx => speed = defaultSpeed;

        inputs.Player.Flashlight.performed += ctx => toggleFlashlight();

        inputs.Player.Grab.performed += ctx => tryGrab();
        inputs.Player.Scroll.performed += ctx => AdjustGrabDist(ctx.ReadValue<float>());
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        yScale = transform.localScale.y;
        // Replaces the field's initial value with the configured default.
        speed = defaultSpeed;
    }

    private void toggleFlashlight()
    {
        flashLight.enabled = !flashLight.enabled;
        // Random.Range with ints excludes the upper bound, so any clip can be picked. The list
        // must not be empty.
        audioSource.clip = flashLightSounds[UnityEngine.Random.Range(0, flashLightSounds.Count)];
        audioSource.Play();
    }

    private void Jump_performed(InputAction.CallbackContext obj)
    {
        if (Game.inMenu || locked)
            return;

        if (!GroundDetector.isColliding)
            return;
        rb.AddForce(transform.up * jumpForce, ForceMode.Impulse);

        // Jumping within bHopMaxTimeOnGround of landing adds the bonus. With 0.5 per hop, three
        // quick jumps after a normal one add 1.5 to speed. A jump after a longer stay on the
        // ground resets the bonus to 0.
        if (timeOnGround < bHopMaxTimeOnGround)
        {
            bHopExtraSpeed += bHopBonusPerHop;
        }
        else
        {
            bHopExtraSpeed = 0f;
        }
    }

    private void OnEnable()
    {
        inputs.Player.Enable();
    }

    // The actions stop with the player, so that one left behind by a scene load no longer grabs.
    private void OnDisable()
    {
        inputs.Player.Disable();
    }

    void Update()
    {
        controls();
        jumpGravity();
        LookAround();
        ShowGrabableInteractable();

        // The grounded timer feeds the bunny-hop check in Jump_performed.
        if (GroundDetector.isColliding)
        {
            timeOnGround += Time.deltaTime;
            if (timeOnGround > bHopMaxTimeOnGround)
            {
                bHopExtraSpeed = 0f;
            }
        }
        else
        {
            timeOnGround = 0f;
        }

        if (crouchGoal && !crouched)
        {
            crouch();
        }
        else if (!crouchGoal && crouched)
        {
            tryUncrouch();
        }

        // Draws the same four headroom rays that tryUncrouch casts, so they can be seen in the
        // editor.
        float epsilon = 0.2f;
        // With yScale 1 and multiplier 0.5, the length is 1 × 0.5 × 2.66 + 0.2 = 1.53.
        float raycastLen = yScale * (1 - crouchSizeMultiplier) * 2.66f + epsilon;
        Vector3[] coords = { transform.position + transform.right * 0.25f + transform.forward * 0.25f,
            transform.position + transform.right * 0.25f - transform.forward * 0.25f,
            transform.position - transform.right * 0.25f + transform.forward * 0.25f,
            transform.position - transform.right * 0.25f - transform.forward * 0.25f};

        foreach (Vector3 coord in coords)
        {
            Debug.DrawLine(coord + Vector3.up * yScale * crouchSizeMultiplier - Vector3.up * epsilon, coord + Vector3.up * raycastLen, Color.red);
        }
    }

    public void StopMovementImmediately()
    {
        moveInput = Vector2.zero;
        crouchGoal = false;
        speed = defaultSpeed;
        bHopExtraSpeed = 0f;
        
        // The locked setter can call this before Start has cached the Rigidbody.
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        
        if (rb != null)
        {
            // Vertical velocity is kept so falling goes on.
            rb.linearVelocity = new Vector3(0, rb.linearVelocity.y, 0);
            rb.angularVelocity = Vector3.zero;
        }
    }

    private void jumpGravity()
    {
        // Adds 5 units/s² of extra downward acceleration only while falling in the air, so
        // descents are faster than rises.
        if (rb.linearVelocity.y < 0f && !GroundDetector.isColliding)
        {
            rb.AddForce(Vector3.up * -5f, ForceMode.Acceleration);
        }
    }

    private void AdjustGrabDist(float scroll)
    {
        // Each scroll unit moves the anchor by 0.1: from 1, a scroll value of 3 gives 1.3. The
        // result is clamped to 0.1–2.
        grabDist = Mathf.Clamp(grabDist + scroll * minGrabDistance, minGrabDistance, maxGrabDistance);
        grabAnchor.gameObject.transform.localPosition = Vector3.forward * grabDist;
    }

    private void tryGrab()
    {
        // A second grab press drops the held object instead of grabbing again.
        if (currentlyGrabbed != null)
        {
            unGrab(currentlyGrabbed);
            return;
        }

        RaycastHit hit;
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        // Only the nearest hit counts, and it needs the Grabable tag.
        if (Physics.Raycast(ray, out hit, interactionRange) && hit.collider.CompareTag("Grabable"))
        {
            grab(hit.collider.gameObject, hit.point);
        }
    }

    private void grab(GameObject go, Vector3 grabPos)
    {
        if (currentlyGrabbed != null)
        {
            unGrab(currentlyGrabbed);
        }

        // Detached from any parent so the joint moves it freely in world space.
        go.transform.parent = null;

        go.tag = "Grabbed";
        // The anchor starts at the stored distance, which a drop has put back to 1.
        grabAnchor.gameObject.transform.localPosition = Vector3.forward * grabDist;
        SpringJoint springJoint = go.AddComponent<SpringJoint>();

        springJoint.autoConfigureConnectedAnchor = true;
        springJoint.connectedBody = grabAnchor;

        // The hit point in the object's local space, so the object hangs from where it was
        // grabbed.
        springJoint.anchor = go.transform.InverseTransformPoint(grabPos);
        springJoint.connectedAnchor = Vector3.zero;
        

        springJoint.spring = 1000f;
        springJoint.damper = 50f;
        // The spring pulls once the object is more than 0.1 from the anchor.
        springJoint.maxDistance = minGrabDistance;

        // Unity removes a joint that breaks. ShowGrabableInteractable then sees the missing joint
        // and releases the object.
        springJoint.breakForce = 1000f;
        springJoint.breakTorque = 1000f;

        // The object needs a Rigidbody. Heavy damping keeps it steady while held, and unGrab
        // lowers it again.
        Rigidbody grabbedBody = go.GetComponent<Rigidbody>();
        grabbedBody.angularDamping = 20f;
        grabbedBody.linearDamping = 10f;

        currentlyGrabbed = go;

        checkGrabbedTask(go);
    }

    private void checkGrabbedTask(GameObject go)
    {
        // Grabbing an object carrying Noodles starts task 1.
        if (go.GetComponent<Noodles>() != null)
        {
            Game.taskManager.InitiateTask(1);
        }
    }

    private void unGrab(GameObject go)
    {
        if (go == null)
            return;

        // Restores the tag, removes the joint and lowers damping so the object falls and spins
        // freely. grabDist goes back to 1 for the next grab.
        go.tag = "Grabable";
        Destroy(go.GetComponent<SpringJoint>());
        go.GetComponent<Rigidbody>().angularDamping = 0.05f;
        go.GetComponent<Rigidbody>().linearDamping = 0f;
        grabDist = 1f;
        currentlyGrabbed = null;
    }

    private void ShowGrabableInteractable()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        if (Physics.Raycast(ray, out hit, interactionRange))
        {
            if (hit.collider.CompareTag("Grabable") || hit.collider.CompareTag("Interactable"))
            {
                interactableVisualisation.currentlyInteracting = true;
                return;
            }
        }
        interactableVisualisation.currentlyInteracting = false;
        // Reached only on frames when the center ray does not hit a Grabable or Interactable
        // collider. A held object is tagged Grabbed, so looking at it gets here.
        if (currentlyGrabbed != null && currentlyGrabbed.GetComponent<SpringJoint>() == null)
        {
            unGrab(currentlyGrabbed);
        }
    }

    private void controls()
    {
        if (Game.inMenu || locked)
        {
            StopMovementImmediately();
            return;
        }

        float x = moveInput.x;
        float z = moveInput.y;

        // Crouching ignores sprint, and the hop bonus adds on top: sprinting at 6 after two quick
        // hops at 0.5 gives 7.
        float sp = crouched ? crouchSpeed : speed;
        sp += bHopExtraSpeed;

        // Uses the body's yaw only, because look pitch is applied to the camera.
        Vector3 move = transform.right * x + transform.forward * z;
        
        if (move != Vector3.zero)
        {
            doStepSounds();
        }

        // Only horizontal velocity is set, so gravity and jump impulses still act on y.
        rb.linearVelocity = new Vector3(move.x * sp, rb.linearVelocity.y, move.z * sp);
    }

    private void doStepSounds()
    {
        if (!GroundDetector.isColliding)
            return;
        
        // Sprint is detected by the current speed matching sprintSpeed.
        bool sprinting = speed == sprintSpeed;
        float interval = sprinting ? stepSoundIntervalSprint : stepSoundInterval;
        
        if (Time.time - lastStepSoundTime > interval)
        {
            lastStepSoundTime = Time.time;
            playStepSound(sprinting);
        }
    }

    private void playStepSound(bool sprinting)
    {
        AudioClip clip = sprinting ? 
            stepSoundsSprinting[UnityEngine.Random.Range(0, stepSoundsSprinting.Count)] : 
            stepSounds[UnityEngine.Random.Range(0, stepSounds.Count)];
        
        // Sprint steps play at full volume and walking steps at 0.6.
        audioSource.PlayOneShot(clip, sprinting ? 1f : 0.6f);
    }

    private void crouch()
    {
        crouched = true;

        // Stops a running crouch or stand-up so that two coroutines never write scale and position
        // at once.
        if (currentAnimation != null)
            StopCoroutine(currentAnimation);

        // Lowers position by the scale still to lose, also from a rise cut short; from scale 1 with
        // multiplier 0.5 it drops by 0.5.
        float sizeDiff = transform.localScale.y - yScale * crouchSizeMultiplier;

        currentAnimation = StartCoroutine(AnimateCrouch(yScale * crouchSizeMultiplier, transform.localPosition.y - sizeDiff));
    }

    private void tryUncrouch()
    {
        // While paused or locked, the player stays crouched and Update tries again on later
        // frames.
        if (Game.inMenu || locked)
            return;

        // Casts up from four points 0.25 around the center, starting 0.2 below the crouched top.
        // Any hit leaves the player crouched.
        float epsilon = 0.2f;
        float raycastLen = yScale * (1 - crouchSizeMultiplier) * 2.66f + epsilon;
        Vector3[] coords = { transform.position + transform.right * 0.25f + transform.forward * 0.25f,
            transform.position + transform.right * 0.25f - transform.forward * 0.25f,
            transform.position - transform.right * 0.25f + transform.forward * 0.25f,
            transform.position - transform.right * 0.25f - transform.forward * 0.25f};

        foreach (Vector3 coord in coords)
        {
            if (Physics.Raycast(coord + Vector3.up * yScale * crouchSizeMultiplier - Vector3.up * epsilon, Vector3.up, raycastLen))
            {
                return;
            }
        }

        uncrouch();
    }

    private void uncrouch()
    {
        crouched = false;

        if (currentAnimation != null)
            StopCoroutine(currentAnimation);

        // Rises by the scale still to gain, matching the drop so far, also from a crouch cut short;
        // from 0.5 back to 1 it rises by 0.5.
        float sizeDiff = yScale - transform.localScale.y;

        currentAnimation = StartCoroutine(AnimateCrouch(yScale, transform.localPosition.y + sizeDiff));
    }

    private void LookAround()
    {
        if (Game.inMenu || locked)
            return;

        Vector2 lookDelta = inputs.Player.Look.ReadValue<Vector2>();
        // With sensitivity 100, each unit of look delta turns the view by 0.2 degrees.
        float mouseX = lookDelta.x * mouseSensitivity * 0.002f;
        float mouseY = lookDelta.y * mouseSensitivity * 0.002f;

        xRotation -= mouseY;
        // Pitch is limited to straight up and straight down.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        // Pitch goes to the camera and yaw to the body, so movement follows only the horizontal
        // facing.
        Camera.main.transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        transform.Rotate(Vector3.up * mouseX);
    }

    private IEnumerator AnimateCrouch(float targetScale, float targetY)
    {
        float startScale = transform.localScale.y;
        float startPosition = transform.localPosition.y;
        float time = 0f;

        while (time < crouchAnimationDuration)
        {
            // time starts at 0, so the first frame uses the curve value at 0.
            float t = time / crouchAnimationDuration;
            float curveValue = crouchAnimationCurve.Evaluate(t);

            transform.localScale = new Vector3(transform.localScale.x, Mathf.Lerp(startScale, targetScale, curveValue), transform.localScale.z);
            // Moves through the Rigidbody so physics follows the change.
            rb.MovePosition(new Vector3(transform.localPosition.x, Mathf.Lerp(startPosition, targetY, curveValue), transform.localPosition.z));

            time += Time.deltaTime;
            yield return null;
        }

        // The last loop frame stops short of t = 1, so the exact target is set afterwards.
        transform.localScale = new Vector3(transform.localScale.x, targetScale, transform.localScale.z);
        transform.localPosition = new Vector3(transform.localPosition.x, targetY, transform.localPosition.z);
    }

    public void changeMouseSens(float val)
    {
        // Public so other objects, such as a settings control, can change the sensitivity.
        mouseSensitivity = val;
    }
}
