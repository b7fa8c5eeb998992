/*
 * Steps an intro through three animator stages, one per attack input, and shows a click hint after
 * a pause without input.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class menuAnimation : MonoBehaviour
{
    public Animator diskAnimator;
    public Animator cameraAnimator;
    public Animator adapterAnimator;
    public GameObject leftClickHint;
    private float leftClickHintTimeout = 6.7f;
    private InputSystem_Actions inputs;
    private int animationIndex = 0;
    private float lastClickTime;

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        inputs.Player.Attack.performed += ctx => next();
        // Set in Awake, so the hint first appears 6.7 s after the object loads unless a click
        // comes first.
        lastClickTime = Time.time;
    }

    private void OnEnable()
    {
        inputs.Player.Enable();
    }

    private void OnDisable()
    {
        inputs.Player.Disable();
    }

    void Start()
    {

    }

    void Update()
    {
        if (Time.time - lastClickTime > leftClickHintTimeout)
        {
            leftClickHint.SetActive(true);
        }
        else
        {
            leftClickHint.SetActive(false);
        }
    }

    public void next()
    {
        lastClickTime = Time.time;
        // Each click sends the next stage's triggers: the disk first, then the disk and camera
        // together, then the adapter. Later clicks match no case and only reset the hint timer.
        switch (animationIndex)
        {
            case 0:
                diskAnimator.SetTrigger("next");
                break;
            case 1:
                diskAnimator.SetTrigger("next");
                cameraAnimator.SetTrigger("next");
                break;
            case 2:
                adapterAnimator.SetTrigger("next");
                break;
        }
        animationIndex++;
    }
}
