/*
 * Holds the selected project and its client fields in one object kept across scene loads.
 * ApplyClientData copies loaded values in, turning nulls into empty strings.
 * LoadClientDataFromProject first fetches that data through ClientDataManager.
 */
using UnityEngine;

public class ProjectContext : MonoBehaviour
{
    public static ProjectContext Instance;

    [Header("Cliente")]
    public string clientName;
    public string phoneNumber;
    public string address;

    [Header("Projeto")]
    public string projectName;

    public string selectedProject;

    void Awake()
    {
        // The first instance survives scene changes, and later copies destroy their own object, so
        // Instance never changes.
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

    public void LoadClientDataFromProject()
    {
        ClientData data = ClientDataManager.Load();

        // On failure, the previous field values stay.
        if (data == null)
        {
            Debug.LogWarning("Falha ao carregar ClientData.");
            return;
        }

        ApplyClientData(data);
        Debug.Log("Dados do cliente carregados para o projeto atual.");
    }

    public void ApplyClientData(ClientData clientData)
    {
        if (clientData == null)
            return;

        clientName = clientData.clientName ?? "";
        phoneNumber = clientData.phoneNumber ?? "";
        address = clientData.address ?? "";
        projectName = clientData.projectName ?? "";
    }
}
