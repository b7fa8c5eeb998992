/*
 * Deletes the Projects folder under persistentDataPath together with everything inside it, and
 * does nothing if the folder is absent.
 */
using UnityEngine;
using System.IO;

public class ClearProjectsTest : MonoBehaviour
{
    public void ClearProjects()
    {
        string folder = Path.Combine(
            Application.persistentDataPath, "Projects"
        );

        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
            Debug.Log("Projetos removidos!");
        }
    }
}
