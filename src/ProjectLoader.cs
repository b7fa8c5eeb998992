/*
 * On start, logs the selected project name, or a warning when there is no context. In either case
 * it then has ProjectConfigurationManager record the original state.
 */
using UnityEngine;

public class ProjectLoader : MonoBehaviour
{
    void Start()
    {
        if (ProjectContext.Instance != null)
        {
            string projectName =
            ProjectContext.Instance.selectedProject;

            Debug.Log(
                "Projeto carregado: " +
                projectName);
        }
        else
        {
            Debug.LogWarning(
                "ProjectContext não encontrado!");
        }

        ProjectConfigurationManager.Instance.SaveOriginalState();
    }
}
