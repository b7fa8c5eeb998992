/*
 * Persists one ClientData record as indented JSON in the app's persistent data folder and pushes
 * it into ProjectContext after each successful load and each save. Awake makes the first instance
 * a singleton that survives scene loads, sets the file path and loads at once; later duplicates
 * destroy themselves before touching the file. Loading always leaves currentClientData non-null,
 * falling back to an empty record when the file is missing, unreadable or parses to null.
 */
using UnityEngine;
using System.IO;

public class ClientDatabaseManager : MonoBehaviour
{
    public static ClientDatabaseManager Instance;

    public ClientData currentClientData;
    private string filePath;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // filePath is set only here, so SaveClientData and LoadClientData depend on Awake
            // having run on the surviving instance.
            filePath = Path.Combine(
                Application.persistentDataPath,
                "clientData.json"
            );

            LoadClientData();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SaveClientData()
    {
        if (currentClientData == null)
        {
            currentClientData = new ClientData();
        }

        string json = JsonUtility.ToJson(
            currentClientData,
            true
        );

        File.WriteAllText(filePath, json);
        ApplyCurrentClientDataToProjectContext();

        Debug.Log("Cliente salvo em: " + filePath);
    }

    public void LoadClientData()
    {
        if (File.Exists(filePath))
        {
            try
            {
                string json = File.ReadAllText(filePath);

                currentClientData =
                    JsonUtility.FromJson<ClientData>(json);

                if (currentClientData == null)
                {
                    currentClientData = new ClientData();
                }

                ApplyCurrentClientDataToProjectContext();

                Debug.Log("Dados do cliente carregados.");
            }
            catch (System.Exception ex)
            {
                // On a read or parse failure the record is reset but, unlike the success path, it
                // is not applied to ProjectContext.
                currentClientData = new ClientData();

                Debug.LogWarning(
                    "Erro ao carregar dados do cliente: " +
                    ex.Message
                );
            }
        }
        else
        {
            currentClientData = new ClientData();

            Debug.Log("Nenhum cliente salvo ainda.");
        }
    }

    public void ApplyCurrentClientDataToProjectContext()
    {
        if (ProjectContext.Instance == null ||
            currentClientData == null)
        {
            return;
        }

        ProjectContext.Instance.ApplyClientData(
            currentClientData
        );
    }
}
