/*
 * Loads the shared project database from projects.json in the streaming assets folder on Awake,
 * and writes it back through the static SaveDatabase.
 */
using System.IO;
using UnityEngine;

public class ProjectDatabaseManager : MonoBehaviour
{
    public static ProjectDatabase database;

    private string databasePath;

    private void Awake()
    {
        databasePath = Path.Combine(
            Application.streamingAssetsPath,
            "projects.json"
        );

        LoadDatabase();
    }

    private void LoadDatabase()
    {
        // A missing file becomes an empty database that is written out at once, so the file exists
        // afterwards.
        if (!File.Exists(databasePath))
        {
            Debug.LogWarning("projects.json não encontrado. Criando banco vazio.");

            database = new ProjectDatabase();
            SaveDatabase();
            return;
        }

        string json = File.ReadAllText(databasePath);

        database = JsonUtility.FromJson<ProjectDatabase>(json);

        // Empty or invalid JSON can yield null, and a file without a projects field leaves the
        // list null. Both cases are replaced so callers can always count projects.
        if (database == null)
        {
            database = new ProjectDatabase();
        }

        if (database.projects == null)
        {
            database.projects = new System.Collections.Generic.List<ProjectData>();
        }

        Debug.Log("Projetos carregados: " + database.projects.Count);
    }

    public static void SaveDatabase()
    {
        string path = Path.Combine(
            Application.streamingAssetsPath,
            "projects.json"
        );

        string json = JsonUtility.ToJson(database, true);
        File.WriteAllText(path, json);

        Debug.Log("Banco de projetos salvo.");
    }
}
