/*
 * Opens a project by loading its scene from an AssetBundle at
 * persistentDataPath/Projects/<folderName>/<bundleName>. A singleton that survives scene loads
 * holds the one bundle it loaded. Each LoadProject first updates ProjectContext, the status bar
 * and the save manager, then shows the loading screen, unloads the previous bundle and loads the
 * new one. Any failure along the way logs an error and hides the loading screen again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;

public class DynamicSceneLoader : MonoBehaviour
{
    public static DynamicSceneLoader Instance;

    [Header("Loading UI")]
    public GameObject loadingScreen;

    /// <summary>
    /// Kept across scene loads so the next project load can unload it; null before the first
    /// successful load and right after an unload.
    /// </summary>
    private AssetBundle loadedBundle;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false);
        }
    }

    public void LoadProject(ProjectData project)
    {
        StartCoroutine(LoadProjectRoutine(project));
    }

    IEnumerator LoadProjectRoutine(ProjectData project)
    {
        // Atualiza contexto global
        if (ProjectContext.Instance != null)
        {
            // The context changes before the bundle is checked, so the selected project and client
            // are updated even if the bundle later turns out to be missing.
            ProjectContext.Instance.selectedProject =
                project.folderName;

            Debug.Log(
                "Projeto atual: " +
                ProjectContext.Instance.selectedProject
            );

            ProjectContext.Instance.LoadClientDataFromProject();

            Debug.Log(
                "Cliente carregado: " +
                ProjectContext.Instance.clientName
            );

            if (GlobalStatusBar.Instance != null)
            {
                GlobalStatusBar.Instance.RefreshProjectInfo();
            }
        }

        // Atualiza botão de load
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.RefreshLoadButton();
        }

        // Mostra loading
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(true);
        }

        // Waits one frame so the loading screen can render before the unload and the synchronous
        // bundle load.
        yield return null;

        // Descarrega bundle anterior
        if (loadedBundle != null)
        {
            Debug.Log("Descarregando bundle anterior...");

            // Unload(false) frees the bundle's own data but keeps assets already loaded from it;
            // UnloadUnusedAssets and the GC pass then release what nothing references any more.
            loadedBundle.Unload(false);
            loadedBundle = null;

            yield return Resources.UnloadUnusedAssets();

            System.GC.Collect();

            Debug.Log("Bundle anterior descarregado.");
        }

        // Caminho do bundle
        string bundlePath = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            project.folderName,
            project.bundleName
        );

        Debug.Log("Carregando bundle: " + bundlePath);

        if (!File.Exists(bundlePath))
        {
            Debug.LogError("Bundle não encontrado!");

            if (loadingScreen != null)
            {
                loadingScreen.SetActive(false);
            }

            yield break;
        }

        loadedBundle = AssetBundle.LoadFromFile(bundlePath);

        if (loadedBundle == null)
        {
            Debug.LogError("Falha ao carregar AssetBundle!");

            if (loadingScreen != null)
            {
                loadingScreen.SetActive(false);
            }

            yield break;
        }

        // Busca cenas do bundle
        string[] scenePaths = loadedBundle.GetAllScenePaths();

        if (scenePaths.Length == 0)
        {
            Debug.LogError("Nenhuma cena encontrada no bundle!");

            if (loadingScreen != null)
            {
                loadingScreen.SetActive(false);
            }

            yield break;
        }

        // Only the first scene path in the bundle is opened; any others are ignored.
        string scenePath = scenePaths[0];

        Debug.Log("Abrindo cena: " + scenePath);

        AsyncOperation asyncLoad =
            SceneManager.LoadSceneAsync(scenePath);

        if (asyncLoad == null)
        {
            Debug.LogError("Falha ao iniciar carregamento da cena.");

            if (loadingScreen != null)
            {
                loadingScreen.SetActive(false);
            }

            yield break;
        }

        // With activation held back, progress stops at 0.9 until activation is allowed, so the
        // loop ends once loading is done but before the scene switches; the half-second wait then
        // keeps the loading screen up a little longer.
        asyncLoad.allowSceneActivation = false;

        while (asyncLoad.progress < 0.9f)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        asyncLoad.allowSceneActivation = true;
    }
}
