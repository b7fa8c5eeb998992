/*
 * Fills a project card from a ProjectData entry. It opens the project scene, the client panel or a
 * report file, and shows whether client data and a save exist on disk. Setup must run first,
 * because every file check builds its path from projectData.folderName under
 * Application.persistentDataPath. In selection mode the card's toggle marks the card, and each
 * toggle change refreshes the highlight and asks the ProjectListManager to update its remove
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class ProjectCardUI : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text txtNome;
    public TMP_Text txtClientName;
    public TMP_Text txtClientStatus;
    public TMP_Text txtSaveStatus;
    public Image thumbnailImage;

    [Header("Buttons")]
    public Button btnOpen;
    public Button btnClient;
    public Button btnReport;

    [Header("Panels")]
    public GameObject clientPanel;

    [Header("Selection")]
    public Toggle selectionToggle;          // marca quando selecionado
    public GameObject selectionHighlight;   // opcional

    /// <summary>
    /// Set only by Setup; the path helpers and SetSelectionMode read its fields directly, so they
    /// need Setup to have run first.
    /// </summary>
    private ProjectData projectData;
    private bool selectionMode = false;

    private ProjectListManager listManager;
    public void Setup(ProjectData project)
    {
        projectData = project;

        txtNome.text = project.projectName;
        LoadClientName();

        // Looked up on each Setup; if none exists, selection changes update only this card's
        // highlight.
        listManager = FindFirstObjectByType<ProjectListManager>();

        LoadThumbnail();

        RefreshStatus();

        // Runs before the listener is attached and clears the toggle without notifying, so Setup
        // never calls back into the list manager.
        SetSelectionMode(false);

        if (selectionToggle != null)
        {
            // Removing the listener before adding it keeps a single listener when Setup is called
            // again on the same card.
            selectionToggle.onValueChanged.RemoveListener(OnSelectionChanged);
            selectionToggle.onValueChanged.AddListener(OnSelectionChanged);
        }
    }

    // ================== ABRIR CENA ==================
    public void OpenProject()
    {
        // In selection mode a click flips the toggle instead of loading the project, which fires
        // OnSelectionChanged.
        if (selectionMode)
        {
            if (selectionToggle != null)
            {
                selectionToggle.isOn = !selectionToggle.isOn;
            }
            return;
        }

        if (projectData == null)
        {
            Debug.LogError("ProjectData está nulo!");
            return;
        }

        DynamicSceneLoader.Instance.LoadProject(projectData);
    }

    // ================== CLIENTE ==================
    public void OpenClientPanel()
    {
        if (projectData == null) return;

        if (ClientPanelManager.Instance != null)
        {
            ClientPanelManager.Instance.Open(projectData);

            Debug.Log("Abrindo painel cliente do projeto: " + projectData.projectName);
            return;
        }
    }

    // ================== RELATÓRIO ==================
    public void OpenReport()
    {
        string reportPath = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            projectData.folderName,
            "report.pdf"
        );

        // The report is expected at Projects/folderName/report.pdf; if it is missing, only a
        // warning is logged.
        if (!File.Exists(reportPath))
        {
            Debug.LogWarning("Relatório não encontrado.");
            return;
        }

        Application.OpenURL("file://" + reportPath);
        Debug.Log("Abrindo relatório: " + reportPath);
    }

    // ================== STATUS ==================
    public void RefreshStatus()
    {
        // Also re-reads the client name, so calling this after client data is saved updates the
        // whole card.
        LoadClientName();
        if (txtClientStatus != null)
        {
            bool hasClient = HasClientData();
            txtClientStatus.text = hasClient
                ? " Cliente cadastrado"
                : " Cliente não cadastrado";
        }

        if (txtSaveStatus != null)
        {
            bool hasSave = HasSave();
            txtSaveStatus.text = hasSave
                ? "Save disponível"
                : "Nenhuma mudança salva";
        }

        if (btnReport != null)
        {
            btnReport.interactable = HasSave();
        }
    }

    // ================== SELEÇÃO (MODO EXCLUSÃO) ==================
    public void SetSelectionMode(bool enabled)
    {
        selectionMode = enabled;

        if (selectionToggle != null)
        {
            selectionToggle.gameObject.SetActive(enabled);

            // Leaving selection mode clears the mark silently, so the list manager is not notified
            // once for each card.
            if (!enabled)
            {
                selectionToggle.SetIsOnWithoutNotify(false);
            }
        }

        UpdateSelectionVisual();

        Debug.Log($"{projectData.projectName} - SelectionMode: {enabled}");
    }

    public bool IsSelected()
    {
        if (selectionToggle == null) return false;

        return selectionToggle.isOn;
    }

    public ProjectData GetProjectData()
    {
        return projectData;
    }

    private void OnSelectionChanged(bool value)
    {
        UpdateSelectionVisual();
        if (listManager != null)
            listManager.UpdateRemoveButtonVisual();
    }

    private void UpdateSelectionVisual()
    {
        if (selectionHighlight != null)
        {
            selectionHighlight.SetActive(
                selectionToggle != null && selectionToggle.isOn
            );
        }
    }

    private void LoadClientName()
    {
        if (txtClientName == null) return;

        string basePath = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            projectData.folderName
        );

        string path = Path.Combine(basePath, "clientData.json");

        if (!File.Exists(path))
        {
            txtClientName.text = "Sem cliente cadastrado";
            return;
        }

        string json = File.ReadAllText(path);
        ClientData data = JsonUtility.FromJson<ClientData>(json);

        // A missing file and an empty clientName both show the same placeholder text.
        if (data == null || string.IsNullOrEmpty(data.clientName))
        {
            txtClientName.text = "Sem cliente cadastrado";
            return;
        }

        txtClientName.text = "Cliente: " + data.clientName;
    }

    /// <summary>
    /// Checks only that the file exists, so a file with an empty clientName still counts as
    /// registered while the name text shows the placeholder.
    /// </summary>
    private bool HasClientData()
    {
        string path = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            projectData.folderName,
            "clientData.json"
        );

        return File.Exists(path);
    }

    private bool HasSave()
    {
        // Saves live under a separate "saves" folder, not under "Projects", and only slot 0 is
        // checked.
        string path = Path.Combine(
            Application.persistentDataPath,
            "saves",
            projectData.folderName,
            "save_0.json"
        );

        return File.Exists(path);
    }

    private bool HasReport()
    {
        string path = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            projectData.folderName,
            "report.pdf"
        );

        return File.Exists(path);
    }

    private void LoadThumbnail()
    {
        string basePath = Path.Combine(
            Application.persistentDataPath,
            "Projects",
            projectData.folderName
        );

        // thumbnail is a file name relative to the project folder.
        string path = Path.Combine(basePath, projectData.thumbnail);

        if (!File.Exists(path))
        {
            Debug.LogWarning("Thumbnail não encontrada: " + path);
            return;
        }

        byte[] bytes = File.ReadAllBytes(path);

        // LoadImage resizes the 2x2 texture to the decoded image, and the sprite then covers the
        // whole texture with a centered pivot.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);

        Sprite sprite = Sprite.Create(
            tex,
            new Rect(0, 0, tex.width, tex.height),
            new Vector2(0.5f, 0.5f)
        );

        thumbnailImage.sprite = sprite;
    }
}
