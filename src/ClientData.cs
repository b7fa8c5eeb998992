/*
 * Client, project and architect details kept as one record, which ClientDataManager writes with
 * JsonUtility to clientData.json in the selected project's folder.
 */
using System;
using UnityEngine;

[Serializable]
public class ClientData
{
    // ================= CLIENTE =================
    [Header("Cliente")]
    public string clientName;
    public string phoneNumber;
    public string email;
    public string address;

    // ================= PROJETO =================
    [Header("Projeto")]
    public string projectName;

    // ================= PROFISSIONAL =================
    [Header("Profissional")]
    public string architectName;

    // ================= EXTRA =================
    [Header("Observações")]
    [TextArea]
    public string notes;
}
