/*
 * Switches between a day preset and a night preset each time the Time input action fires. The
 * light's color, its color temperature and this object's material are set together, and isDay
 * records which preset is active.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class dayNight : MonoBehaviour
{
    public Material dayMaterial;
    public Material nightMaterial;
    public Light lightSource;
    public Color dayColor;
    public Color nightColor;
    public float dayTemperature = 2600;
    public float nightTemperature = 15000;
    public bool isDay = true;
    private Renderer meshRenderer;
    private InputSystem_Actions inputs;

    private void OnEnable()
    {
        // Awake runs before the first OnEnable, so inputs already exists when the map is enabled
        // here.
        inputs.Player.Enable();
    }

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        // The action map is disabled only when the object is destroyed, so the toggle keeps listening
        // while the object is inactive.
        inputs.Player.Time.performed += ctx => toggleDayNight();
    }

    private void OnDestroy()
    {
        inputs.Player.Disable();
    }

    void Start()
    {
        // makeDay and makeNight use this renderer, so they need Start to have run.
        meshRenderer = GetComponent<Renderer>();
    }

    void Update()
    {

    }

    public void toggleDayNight()
    {
        if (isDay)
        {
            makeNight();
        }
        else
        {
            makeDay();
        }
    }

    public void makeDay()
    {
        isDay = true;
        lightSource.color = dayColor;
        // colorTemperature is in kelvin and only affects the light when the project uses color
        // temperature for lights.
        lightSource.colorTemperature = dayTemperature;
        meshRenderer.material = dayMaterial;
    }
    public void makeNight()
    {
        isDay = false;
        lightSource.color = nightColor;
        lightSource.colorTemperature = nightTemperature;
        meshRenderer.material = nightMaterial;
    }
}
