/*
 * Generates a PDF report for a given project, first making it the selected project in
 * ProjectContext.
 */
using UnityEngine;

public class ReportManager : MonoBehaviour
{
    public static ReportManager Instance;

    [Header("Report")]
    public PDFReportGenerator reportGenerator;

    private void Awake()
    {
        Instance = this;
    }

    public void Generate(ProjectData project)
    {
        if (project == null)
        {
            Debug.LogError("Projeto nulo.");
            return;
        }

        if (ProjectContext.Instance != null)
        {
            // The project is identified by its folder name, not its display name, and this has to
            // be set before client data is loaded.
            ProjectContext.Instance.selectedProject = project.folderName;
            ProjectContext.Instance.LoadClientDataFromProject();
        }

        if (reportGenerator != null)
        {
            reportGenerator.GeneratePDF();
            return;
        }

        Debug.LogError("PDFReportGenerator não configurado.");
    }
}
