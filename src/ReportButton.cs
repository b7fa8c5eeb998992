/*
 * Forwards a button press to ProjectConfigurationManager.GenerateReport, ignoring it when no
 * manager exists.
 */
using UnityEngine;

public class ReportButton : MonoBehaviour
{
    public void Generate()
    {
        if (ProjectConfigurationManager.Instance != null)
        {
            ProjectConfigurationManager.Instance.GenerateReport();
        }
    }
}
