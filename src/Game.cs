using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static fields expose task logic and the menu state to other scripts; Awake fills them from
/// components on this object.
/// </summary>
public class Game : MonoBehaviour
{

    private InputSystem_Actions inputs;

    //stuff for path tracing
    public Volume volume; // Reference to the volume
    private bool pathTraced = false;

    // stuff for dynamic resolution
    private float PercentScaler()
    {
        return 0.25f;
    }

    // stuff for menu
    public GameObject menu;

    // link to monologue for canvas group alpha changes
    public CanvasGroup monologueGroup = default;

    // tracking if player wants to see menu
    public static bool inMenu = false;

    // to access task logic and UI from other scripts
    public static TaskDisplayer taskDisplayer = null;
    public static TaskManager taskManager = null;

    void OnEnable()
    {
        inputs.Player.Enable();
        inputs.UI.Enable();
    }

    void OnDisable()
    {
        inputs.Player.Disable();
        inputs.UI.Disable();
    }

    void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.PathTracing.performed += ctx =>
        {
            // Path tracing also sets timeScale to 0, so the scene holds still while the image
            // accumulates. Turning it off sets timeScale back to 1, even if the menu is open.
            pathTraced = !pathTraced;
            if (pathTraced)
            {
                PathTracing pathTracing;
                volume.profile.TryGet(out pathTracing);
                pathTracing.active = true;
                Time.timeScale = 0;
            }
            else
            {
                PathTracing pathTracing;
                volume.profile.TryGet(out pathTracing);
                pathTracing.active = false;
                Time.timeScale = 1;
            }
        }; // Konfiguration, aktiviert Pathtracing
        inputs.UI.Menu.performed += ctx => toggleMenu();
        taskDisplayer = this.GetComponent<TaskDisplayer>();
        taskManager = this.GetComponent<TaskManager>();
        // The door count belongs to this run of the scene, so a restart counts from 0 again.
        Door.DoorCount = 0;
    }

    void Start()
    {
        //Enables dynamic Resolution
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // With ReturnsMinMaxLerpFactor, 0.25 means a quarter of the way from the minimum to the
        // maximum screen percentage.
        DynamicResolutionHandler.SetDynamicResScaler(PercentScaler, DynamicResScalePolicyType.ReturnsMinMaxLerpFactor);

        // hide menu
        hideMenu();

        // start monologue
        StartCoroutine(startMonologue());
    }

    // monologue after waiting
    IEnumerator startMonologue()
    {
        // wait
        yield return new WaitForSeconds(4f);

        // start task at end of monlogue
        System.Action taskAfter = () => taskManager.InitiateTask(0);
        // WaitForSeconds uses scaled time, so an open menu delays the start. The task starts only
        // when the monologue ends.
        taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("startingtext"), 8, taskAfter, false);
    }

    // menu showing and hiding
    void toggleMenu()
    {
        if (inMenu)
        {
            hideMenu();
        }
        else
        {
            showMenu();
        }
    }

    void showMenu()
    {
        Time.timeScale = 0;
        // Hides the monologue while the menu is shown; hideMenu sets it back to fully visible.
        monologueGroup.alpha = 0f;
        menu.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        inMenu = true;
    }

    public void hideMenu()
    {
        // Always restores timeScale to 1, even if path tracing had frozen time.
        Time.timeScale = 1;
        monologueGroup.alpha = 1f;
        menu.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        inMenu = false;
    }

    // press of quit button
    public void Quit()
    {
        // The menu stopped time; the main menu needs it running.
        Time.timeScale = 1;
        SceneManager.LoadScene("MainMenu");
    }

    // press of restart button
    public void Restart()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // press for volume change
    public void ChangeVolume(float volume)
    {
        // The slider runs from 0 to 100 and the listener from 0 to 1, e.g. 50 gives 0.5.
        AudioListener.volume = volume / 100;
    }

    // press for language change
    public void ChangeLanguage(int language)
    {
        string lang;

        // The dropdown index maps to a language code; any unknown index falls back to English.
        switch (language)
        {
            case 0:
                lang = "en";
                break;
            case 1:
                lang = "de";
                break;
            default:
                Debug.LogError("Invalid language selection");
                lang = "en";
                break;
        }

        TranslationHelper.Instance.SetLanguage(lang);

        // Text that is already shown only changes after this refresh.
        TranslatedText.RefreshAll();
    }
}
