/*
 * Keeps one ClientData per project as clientData.json inside persistentDataPath/Projects/<project
 * folder>. Each call works out the path again from ProjectContext, so the file used follows the
 * currently selected project. It falls back to DefaultProject when there is no context. Load never
 * hands back null: a missing file or a null parse result gives an empty ClientData.
 */
using System.IO;
using UnityEngine;

public static class ClientDataManager
{
    static string FileName = "clientData.json";

    static string GetProjectFolder()
    {
        string folder = "DefaultProject";

        if (ProjectContext.Instance != null)
        {
            folder = ProjectContext.Instance.selectedProject;
        }

        return Path.Combine(
            Application.persistentDataPath,
            "Projects",
            folder
        );
    }

    static string GetFilePath()
    {
        return Path.Combine(
            GetProjectFolder(),
            FileName
        );
    }

    // ================= SAVE =================
    public static void Save(ClientData data)
    {
        if (data == null)
        {
            Debug.LogWarning("ClientData nulo.");
            return;
        }

        string folder = GetProjectFolder();

        // Creates the project folder on the first save so that WriteAllText has a directory to
        // write into.
        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        // Passing true pretty-prints the JSON.
        string json = JsonUtility.ToJson(data, true);

        File.WriteAllText(GetFilePath(), json);

        Debug.Log("ClientData salvo em: " + GetFilePath());
    }

    // ================= LOAD =================
    public static ClientData Load()
    {
        string filePath = GetFilePath();

        if (!File.Exists(filePath))
        {
            Debug.LogWarning("clientData.json nao encontrado.");
            // Callers get a fresh default record instead of null, so they can fill its fields
            // directly.
            return new ClientData();
        }

        string json = File.ReadAllText(filePath);

        ClientData data = JsonUtility.FromJson<ClientData>(json);

        if (data == null)
            return new ClientData();

        return data;
    }

    // ================= CHECK =================
    public static bool HasClientData()
    {
        return File.Exists(GetFilePath());
    }

    // ================= DELETE =================
    public static void Delete()
    {
        string filePath = GetFilePath();

        if (File.Exists(filePath))
        {
            File.Delete(filePath);

            Debug.Log("ClientData removido.");
        }
    }
}
