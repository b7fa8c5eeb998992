/*
 * Shows a loading screen and loads a scene by name asynchronously, first clearing the UI
 * selection. Instance is overwritten by every Awake, so it refers to the manager that woke most
 * recently. The coroutine only waits for the load to finish and does not hide the loading screen
 * itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager Instance;

    public GameObject loadingScreen;

    void Awake()
    {
        Instance = this;
    }

    public void LoadScene(string sceneName)
    {
        StartCoroutine(LoadAsync(sceneName));
    }

    IEnumerator LoadAsync(string sceneName)
    {
        // Limpa seleção antes de trocar
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        if (loadingScreen != null)
        {
            loadingScreen.SetActive(true);
        }

        AsyncOperation op = SceneManager.LoadSceneAsync(
            sceneName
        );

        while (!op.isDone)
        {
            yield return null;
        }
    }
}
