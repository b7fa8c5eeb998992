/*
 * Status bar that persists across scenes and shows the latest Unity log message along with the
 * current project, client and version. HandleLog only records the message and raises a flag, and
 * Update copies it to the UI once per frame. Only the last message logged before a frame is shown,
 * because earlier ones in the same frame are overwritten. Project and client text come from
 * ProjectContext when it exists, otherwise from values set through SetProjectInfo.
 */
using UnityEngine;
using TMPro;

public class GlobalStatusBar : MonoBehaviour
{
    public static GlobalStatusBar Instance;

    /// <summary>
    /// Shared between HandleLog and Update; hasPendingMessage signals that a new message is
    /// waiting.
    /// </summary>
    private string pendingMessage;
    private LogType pendingType;
    private bool hasPendingMessage;

    [Header("UI")]
    public TMP_Text statusText;
    public TMP_Text projectText;
    public TMP_Text clientText;
    public TMP_Text versionText;
    public UnityEngine.UI.Image background;

    [Header("Project Info")]
    public string currentProject = "Nenhum projeto";
    public string currentClient = "Sem cliente";
    public string systemVersion = "v1.0.0";

    [Header("Colors")]
    public Color infoColor = new Color(0.15f, 0.2f, 0.3f);
    public Color warningColor = new Color(0.45f, 0.35f, 0.1f);
    public Color errorColor = new Color(0.45f, 0.15f, 0.15f);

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
        RefreshProjectInfo();
    }

    void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled or destroyed bar no longer receives
        // log callbacks.
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    void HandleLog(string condition, string stackTrace, LogType type)
    {
        pendingMessage = condition;
        pendingType = type;
        hasPendingMessage = true;
    }

    void Update()
    {
        if (!hasPendingMessage)
            return;

        // The flag is cleared even when statusText is missing, so the message is dropped rather
        // than kept for later.
        hasPendingMessage = false;

        if (statusText == null)
            return;

        statusText.text = pendingMessage;
        UpdateBackgroundColor();
    }

    void UpdateBackgroundColor()
    {
        if (background == null)
            return;

        switch (pendingType)
        {
            case LogType.Warning:
                Color warn = warningColor;
                // Each case swaps only the RGB and keeps the background's current alpha, so
                // transparency set in the editor survives; for example, Error with alpha 0.8 gives
                // (0.45, 0.15, 0.15, 0.8).
                warn.a = background.color.a;
                background.color = warn;
                break;

            case LogType.Error:
            case LogType.Exception:
                Color err = errorColor;
                err.a = background.color.a;
                background.color = err;
                break;

            // Log and Assert both land here and show the info colour.
            default:
                Color info = infoColor;
                info.a = background.color.a;
                background.color = info;
                break;
        }
    }
    public void SetProjectInfo(
        string projectName,
        string clientName
    )
    {
        currentProject = projectName;
        currentClient = clientName;

        // Values passed here are replaced by ProjectContext's whenever it exists, because
        // RefreshProjectInfo reads from it first.
        RefreshProjectInfo();
    }
    public void RefreshProjectInfo()
    {
        if (ProjectContext.Instance != null)
        {
            // Null or empty context values fall back to the placeholder labels.
            currentProject =
                string.IsNullOrEmpty(
                    ProjectContext.Instance.selectedProject
                )
                ? "Nenhum projeto"
                : ProjectContext.Instance.selectedProject;

            currentClient =
                string.IsNullOrEmpty(
                    ProjectContext.Instance.clientName
                )
                ? "Sem cliente"
                : ProjectContext.Instance.clientName;
        }

        if (projectText != null)
        {
            projectText.text =
                "Projeto: " + currentProject;
        }

        if (clientText != null)
        {
            clientText.text =
                "Cliente: " + currentClient;
        }

        if (versionText != null)
        {
            versionText.text =
                "ELLEVIK-View 3D " + systemVersion;
        }
    }
}
