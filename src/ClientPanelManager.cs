/*
 * Shows the client panel for a chosen project. It first makes that project current in
 * ProjectContext and reloads its client data, then turns on the overlay and the panel. Close hides
 * both again. Instance points to whichever copy ran Awake last.
 */
using UnityEngine;

public class ClientPanelManager : MonoBehaviour
{
    public static ClientPanelManager Instance;

    [Header("UI")]
    public GameObject clientPanel;
    public GameObject darkOverlay;

    void Awake()
    {
        Instance = this;
    }

    public void Open(ProjectData project)
    {
        if (project == null)
        {
            Debug.LogError("Projeto nulo.");
            return;
        }

        if (ProjectContext.Instance != null)
        {
            ProjectContext.Instance.selectedProject = project.folderName;
            ProjectContext.Instance.LoadClientDataFromProject();
        }

        if (darkOverlay != null)
            darkOverlay.SetActive(true);

        if (clientPanel != null)
            clientPanel.SetActive(true);

        Debug.Log("Abrindo painel cliente: " + project.projectName);
    }

    public void Close()
    {
        if (darkOverlay != null)
            darkOverlay.SetActive(false);

        if (clientPanel != null)
            clientPanel.SetActive(false);
    }
}
