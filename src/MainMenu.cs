/*
 * Holds the button handlers for the main menu. Play hides the menu and hands over to the
 * menuAnimation component on the same object, Quit closes the application, and ChangeLanguage
 * turns a dropdown index into a language code.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public GameObject mainMenu;

    private void Start()
    {
      
    }

    private void Update()
    {
        
    }

    public void Play()
    {
        menuAnimation ani = GetComponent<menuAnimation>();
        ani.enabled = true;
        mainMenu.SetActive(false);

        ani.next();
    }

    public void Credits()
    {
        Debug.Log("Credits button clicked");
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void ChangeLanguage(int language)
    {
        string lang;

        // Index 0 is English and 1 is German; any other value logs an error and falls back to
        // English.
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
        TranslatedText.RefreshAll();
    }
}
