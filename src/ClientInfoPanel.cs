/*
 * Form panel for client details. Enabling it fills the four inputs from ClientDataManager. Saving
 * builds a fresh ClientData from the inputs, stores it, applies it to ProjectContext, hides the
 * panel and asks each ProjectCardUI in the scene to refresh its status.
 */
using UnityEngine;
using TMPro;

public class ClientInfoPanel : MonoBehaviour
{
    [Header("Inputs")]
    public TMP_InputField clientInput;
    public TMP_InputField phoneInput;
    public TMP_InputField addressInput;
    public TMP_InputField projectInput;

    [Header("Painel")]
    public GameObject panelRoot;

    void OnEnable()
    {
        LoadUI();
    }

    public void SaveClientData()
    {
        ClientData data = new ClientData();

        data.clientName = clientInput.text;
        data.phoneNumber = phoneInput.text;
        data.address = addressInput.text;
        data.projectName = projectInput.text;

        ClientDataManager.Save(data);

        if (ProjectContext.Instance != null)
        {
            ProjectContext.Instance.ApplyClientData(data);
        }

        Debug.Log("Dados do cliente salvos.");

        // Fecha painel
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }

        // Cards are searched for at save time rather than held, so any active card present in the
        // scene picks up the new data; order does not matter, hence the unsorted search.
        ProjectCardUI[] cards =
            FindObjectsByType<ProjectCardUI>(
                FindObjectsSortMode.None
            );

        foreach (ProjectCardUI card in cards)
        {
            card.RefreshStatus();
        }
    }

    public void LoadUI()
    {
        ClientData data =
            ClientDataManager.Load();

        // With no stored data the inputs keep whatever text they already had.
        if (data == null)
            return;

        clientInput.text = data.clientName;
        phoneInput.text = data.phoneNumber;
        addressInput.text = data.address;
        projectInput.text = data.projectName;
    }
}
