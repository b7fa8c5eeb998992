/*
 * Toggles a light when the player presses Attack while the ray from the screen centre hits the
 * switch hitbox. Update refreshes the look state every frame and the input callback reads it.
 * ToggleLight then flips the on flag, either fades the light up through a coroutine or cuts it at
 * once, and plays a random click clip. The intensity set in the scene is captured in Start and
 * serves as full brightness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class LightSwitch : MonoBehaviour
{
    public float interactionRange = 3f;
    public float animationDuration = 1f;
    public bool initialState = true;
    public Collider switchHitbox;
    public AnimationCurve lightCurve;
    public Light lightSource;

    private Coroutine currentAnimation;
    private InputSystem_Actions inputs;
    private float lightIntensity;
    private bool lightOn;
    private bool lookingAtSwitch;
    public List<AudioClip> audioClips;
    private AudioSource audioSource;

    private void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();
    }

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // This is read before anything changes the light, so a light authored at intensity 2 fades
        // back to 2 each time it is switched on.
        lightIntensity = lightSource.intensity;
        
        lightOn = initialState;
        if (lightOn)
        {
            lightSource.intensity = lightIntensity;
        }
        else
        {
            lightSource.intensity = 0f;
        }
    }

    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();

    private void Update()
    {
        CheckLook();
    }
    private void CheckLook()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange)) {
            if (hit.collider == switchHitbox) {
                lookingAtSwitch = true;
                return;
            }
        }
        lookingAtSwitch = false;
    }
    
    private void TryInteract()
    {
        if (lookingAtSwitch)
        {
            ToggleLight();
        }
    }

    private void ToggleLight()
    {
        lightOn = !lightOn;
        if (lightOn) switchOn();
        else switchOff();
        
        // Random.Range with ints excludes the upper bound, so every clip in the list can be
        // picked; the list must hold at least one clip.
        audioSource.clip = audioClips[Random.Range(0, audioClips.Count)];
        audioSource.Play();
    }

    private void switchOn()
    {
        lightSource.enabled = true;
        StartLightAnimation(lightIntensity);

    }

    private void switchOff()
    {
        lightSource.intensity = 0f;
        lightSource.enabled = false;
    }


    private void StartLightAnimation(float targetIntensity)
    {
        // A second switch-on during a fade restarts it from the current intensity, so two fades
        // never run at once.
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
        }

        currentAnimation = StartCoroutine(AnimateLight(targetIntensity));
    }

    private IEnumerator AnimateLight(float targetIntensity)
    {
        float startBrightness = lightSource.intensity;
        float time = 0f;
        
        while (time < animationDuration)
        {
            // Example: with a duration of 1 s at 50 fps, t runs 0, 0.02, 0.04 and so on. The
            // curve's value at t, not t itself, sets how far the intensity has moved between start
            // and target.
            float t = time / animationDuration;
            float curveValue = lightCurve.Evaluate(t);
            
            lightSource.intensity = Mathf.Lerp(startBrightness, targetIntensity, curveValue);
            
            time += Time.deltaTime;
            yield return null;
        }
        
        // The loop ends before t reaches 1, so the exact target is set here afterwards.
        lightSource.intensity = targetIntensity;
        lightSource.enabled = lightOn;
    }
}
