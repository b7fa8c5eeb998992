/*
 * Builds one card per project folder under the persistent Projects directory and runs a two-step
 * removal flow. The first press of the remove button puts every card into selection mode. A second
 * press opens the confirmation panel when at least one card is selected, and confirming deletes
 * those folders and reloads the list. Selection and removal read the cards list, which mirrors the
 * loaded projects and is rebuilt on every load.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProjectListManager : MonoBehaviour
{
    [Header("UI")]
    public GameObject projectCardPrefab;
    public Transform content;

    [Header("Confirm Delete")]
    public GameObject confirmDeletePanel;

    [Header("Remove Button")]
    public Image removeButtonImage;
    public TMP_Text removeButtonText;

    [Header("Projects")]
    public List<ProjectData> projects = new List<ProjectData>();

    private string projectsPath;

    /// <summary>
    /// This is true between the first remove press and either confirmation or cancel, and it
    /// decides what ToggleRemoveMode and the button visual do.
    /// </summary>
    private bool selectionMode = false;

    // Guarda os cards atualmente carregados
    private List<ProjectCardUI> cards = new List<ProjectCardUI>();

    // Cores do botão de remover
    public Color normalColor = Color.blue;
    public Color selectedColor = Color.red;

    private void Start()
    {
        projectsPath = Path.Combine(
            Application.persistentDataPath,
            "Projects"
        );

        LoadProjects();
        UpdateRemoveButtonVisual();
    }

    // Carrega todos os projetos da pasta
    public void LoadProjects()
    {
        // Clearing the UI and both lists first means a reload never duplicates cards. Every child
        // of content is destroyed, not only cards.
        ClearCards();

        projects.Clear();
        cards.Clear();

        if (!Directory.Exists(projectsPath))
        {
            Directory.CreateDirectory(projectsPath);

            Debug.Log("Pasta Projects criada.");

            UpdateRemoveButtonVisual();

            return;
        }

        // Cards appear in the order the file system returns the subfolders, and .NET does not
        // guarantee that order.
        string[] folders = Directory.GetDirectories(projectsPath);

        foreach (string folder in folders)
        {
            string jsonPath = Path.Combine(
                folder,
                "projectData.json"
            );

            if (!File.Exists(jsonPath))
            {
                Debug.LogWarning(
                    "projectData.json não encontrado em: " + folder
                );

                continue;
            }

            string json = File.ReadAllText(jsonPath);

            ProjectData project = JsonUtility.FromJson<ProjectData>(json);

            if (project == null)
            {
                Debug.LogWarning(
                    "projectData.json inválido em: " + folder
                );

                continue;
            }

            // Guarda o nome real da pasta
            DirectoryInfo dirInfo = new DirectoryInfo(folder);

            // The real folder name overrides anything stored in the JSON, because deletion builds
            // its path from it.
            project.folderName = dirInfo.Name;

            projects.Add(project);

            CreateCard(project);
        }

        Debug.Log("Projetos carregados: " + projects.Count);

        UpdateRemoveButtonVisual();
    }

    // Cria o card de cada projeto
    private void CreateCard(ProjectData project)
    {
        GameObject cardObj = Instantiate(projectCardPrefab, content);

        ProjectCardUI card = cardObj.GetComponent<ProjectCardUI>();

        card.Setup(project);

        cards.Add(card);
    }

    // Remove os cards antigos da UI
    private void ClearCards()
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
    }

    // Ativa ou desativa o modo de seleção
    public void ToggleRemoveMode()
    {
        // On the second press while selecting, removal goes through the confirmation panel rather
        // than deleting directly.
        if (selectionMode)
        {
            OpenDeleteConfirmation();
            return;
        }

        selectionMode = true;

        foreach (var card in cards)
        {
            card.SetSelectionMode(true);
        }

        UpdateRemoveButtonVisual();

        Debug.Log("Modo remoção ativado.");
    }

    // Sai do modo de seleção sem remover
    public void CancelRemoveMode()
    {
        selectionMode = false;

        foreach (var card in cards)
        {
            card.SetSelectionMode(false);
        }

        UpdateRemoveButtonVisual();

        Debug.Log("Modo remoção cancelado.");
    }

    // Abre o popup de confirmação
    public void OpenDeleteConfirmation()
    {
        int selectedCount = 0;

        foreach (var card in cards)
        {
            if (card.IsSelected())
            {
                selectedCount++;
            }
        }

        // With nothing selected, the panel stays closed and selection mode stays on.
        if (selectedCount <= 0)
        {
            Debug.Log("Nenhum projeto selecionado.");
            return;
        }

        confirmDeletePanel.SetActive(true);
    }

    // Chamado pelo botão VOLTAR
    public void ConfirmDeleteProjects()
    {
        confirmDeletePanel.SetActive(false);

        RemoveSelectedProjects();
    }

    // Chamado pelo botão CANCELAR
    public void CancelDeleteProjects()
    {
        confirmDeletePanel.SetActive(false);
        // Cancelling the dialog also leaves selection mode and turns off selection on every card.
        CancelRemoveMode();
    }

    // Atualiza a cor e o texto do botão Remover
    public void UpdateRemoveButtonVisual()
    {
        // The selected colour and label show only when selection mode is on and at least one card
        // is selected; otherwise the normal look is used.
        if (!selectionMode)
        {
            removeButtonImage.color = normalColor;

            removeButtonText.text =
                "Remover\nProjetos";

            return;
        }

        bool hasSelection = false;

        foreach (var card in cards)
        {
            if (card.IsSelected())
            {
                hasSelection = true;
                break;
            }
        }

        if (hasSelection)
        {
            removeButtonImage.color = selectedColor;

            removeButtonText.text =
                "Remover\nSelecionados";
        }
        else
        {
            removeButtonImage.color = normalColor;

            removeButtonText.text =
                "Remover\nProjetos";
        }
    }

    // Remove os projetos selecionados
    private void RemoveSelectedProjects()
    {
        int removedCount = 0;

        foreach (var card in cards)
        {
            if (!card.IsSelected())
            {
                continue;
            }

            ProjectData project = card.GetProjectData();

            string projectFolder = Path.Combine(
                projectsPath,
                project.folderName
            );

            if (Directory.Exists(projectFolder))
            {
                // The recursive delete removes the whole project folder with its files.
                // removedCount counts only folders that still existed.
                Directory.Delete(projectFolder, true);

                Debug.Log(
                    "Projeto removido: " + project.projectName
                );

                removedCount++;
            }
        }

        Debug.Log(removedCount + " projeto(s) removido(s).");

        // Selection mode is reset before reloading, since the rebuilt cards are never switched
        // into selection mode.
        selectionMode = false;

        LoadProjects();
        UpdateRemoveButtonVisual();
    }
}
