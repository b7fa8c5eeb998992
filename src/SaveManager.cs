/*
 * Saves and restores the configured material and furniture choices as JSON in numbered slots, with
 * one folder per selected project under the persistent saves directory. Save walks
 * ProjectConfigurationManager's items, storing each material target under its object ID and module
 * tag and each furniture slot under its slot ID. Load matches those keys back to the scene and
 * reapplies the indices. The save, load and report buttons start disabled, and at start only the
 * load button is enabled, by a file check on slot 0. Short feedback messages are shown through a
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance;

    private string savesRootFolder;

    [Header("UI Feedback")]
    public Text feedbackText;
    public float feedbackTime = 2f;

    // Botão salvar
    [Header("Save Button")]
    public Button saveButton;

    // Botão carregar
    [Header("Load Button")]
    public Button loadButton;

    // Botão relatório
    [Header("Report Button")]
    public Button reportButton;

    private void Awake()
    {
        Instance = this;

        // Pasta principal dos saves.
        savesRootFolder = Application.persistentDataPath + "/saves/";

        if (!Directory.Exists(savesRootFolder))
        {
            Directory.CreateDirectory(savesRootFolder);
        }

        // Estado inicial.
        DisableSave();
        DisableLoad();
        DisableReport();
    }

    private void Start()
    {
        RefreshLoadButton();
    }

    // =========================
    // Helpers
    // =========================

    private string GetProjectSaveFolder()
    {
        // Without a selected project, saves go to a shared Projeto folder. For example, project
        // Casa with slot 0 gives saves/Casa/save_0.json.
        string projectFolder = "Projeto";

        if (ProjectContext.Instance != null &&
            !string.IsNullOrEmpty(ProjectContext.Instance.selectedProject))
        {
            projectFolder = ProjectContext.Instance.selectedProject;
        }

        string fullPath = Path.Combine(savesRootFolder, projectFolder);

        // The folder is created as a side effect, so even HasSave creates it.
        if (!Directory.Exists(fullPath))
        {
            Directory.CreateDirectory(fullPath);
        }

        return fullPath;
    }

    private string GetSavePath(int slot)
    {
        return Path.Combine(
            GetProjectSaveFolder(),
            "save_" + slot + ".json"
        );
    }

    // =========================
    // Botões
    // =========================

    public void EnableLoad()
    {
        if (loadButton != null)
        {
            loadButton.interactable = true;
        }
    }

    public void DisableLoad()
    {
        if (loadButton != null)
        {
            loadButton.interactable = false;
        }
    }

    public void EnableSave()
    {
        if (saveButton != null)
        {
            saveButton.interactable = true;
        }
    }

    public void DisableSave()
    {
        if (saveButton != null)
        {
            saveButton.interactable = false;
        }
    }

    public void EnableReport()
    {
        if (reportButton != null)
        {
            reportButton.interactable = true;
        }
    }

    public void DisableReport()
    {
        if (reportButton != null)
        {
            reportButton.interactable = false;
        }
    }

    // =========================
    // Classe de save
    // =========================

    [Serializable]
    public class SaveData
    {
        /// <summary>
        /// JsonUtility does not serialize dictionaries, so pairs are kept as parallel lists. Entry
        /// i of a keys list pairs with entry i of its values list, so both lists must keep the same
        /// length.
        /// </summary>
        public List<string> materialKeys = new List<string>();
        public List<int> materialValues = new List<int>();

        public List<string> furnitureKeys = new List<string>();
        public List<int> furnitureValues = new List<int>();
    }

    // =========================
    // Save
    // =========================

    public void Save(int slot)
    {
        SaveData data = new SaveData();

        foreach (var item in ProjectConfigurationManager.Instance.configuredItems)
        {
            // MATERIAL
            if (item.itemType == ItemType.Material)
            {
                if (item.targetRenderer == null)
                    continue;

                // usa o mesmo target que o Load usa
                MaterialTarget target =
                    ProjectConfigurationManager.Instance
                    .GetOrCreateConfiguredMaterialTarget(item.targetRenderer);

                if (target == null)
                    continue;

                // Targets without a module tag are left out, because Load needs the tag both in
                // the key and to find the module.
                if (string.IsNullOrEmpty(target.moduleTag))
                    continue;

                // The key format is objectID|moduleTag, for example House/Room/Wall|Parede, and
                // Load splits it on the bar.
                data.materialKeys.Add(
                    target.objectID + "|" + target.moduleTag
                );

                data.materialValues.Add(target.currentIndex);
            }

            // FURNITURE
            else if (item.itemType == ItemType.Furniture)
            {
                if (item.furnitureParent == null)
                    continue;

                FurnitureSlot furnitureSlot =
                    item.furnitureParent.GetComponent<FurnitureSlot>();

                if (furnitureSlot == null)
                    continue;

                // Furniture keys are slot IDs alone, so two slots with the same ID would both take
                // the first matching saved value on load.
                data.furnitureKeys.Add(
                    furnitureSlot.slotID
                );

                data.furnitureValues.Add(
                    furnitureSlot.GetCurrentIndex()
                );
            }
        }

        string json = JsonUtility.ToJson(data, true);
        string path = GetSavePath(slot);

        // This overwrites any earlier save in this slot.
        File.WriteAllText(path, json);

        Debug.Log("SAVE: " + path);

        ShowFeedback("Salvo no slot " + slot);

        // After saving, save and load stay disabled until other code enables them, and the report
        // becomes available.
        DisableSave();
        DisableLoad();
        EnableReport();
    }

    // =========================
    // Load
    // =========================

    public void Load(int slot)
    {
        string path = GetSavePath(slot);

        // A missing file is reported as an empty slot, and nothing in the scene changes.
        if (!File.Exists(path))
        {
            ShowFeedback("Slot vazio");
            return;
        }

        string json = File.ReadAllText(path);
        SaveData data = JsonUtility.FromJson<SaveData>(json);

        if (data == null)
        {
            ShowFeedback("Erro ao carregar");
            return;
        }

        // If no MaterialChanger exists, loading stops before anything is applied, furniture
        // included.
        MaterialChanger changer = FindAnyObjectByType<MaterialChanger>();

        if (changer == null)
        {
            Debug.LogWarning("MaterialChanger não encontrado.");
            return;
        }

        // MATERIAIS
        foreach (var item in ProjectConfigurationManager.Instance.configuredItems)
        {
            if (item.itemType != ItemType.Material)
                continue;

            if (item.targetRenderer == null)
                continue;

            MaterialTarget target =
                ProjectConfigurationManager.Instance
                .GetOrCreateConfiguredMaterialTarget(item.targetRenderer, changer);

            if (target == null)
                continue;

            // Every saved key is checked against this target without stopping at a match, so if a
            // key repeats, the later valid entry is applied last.
            for (int i = 0; i < data.materialKeys.Count; i++)
            {
                string[] parts = data.materialKeys[i].Split('|');

                // An ID or tag that contains the bar splits into more than two parts, and that
                // entry is skipped.
                if (parts.Length != 2)
                {
                    continue;
                }

                string savedObjectID = parts[0];
                string savedModuleTag = parts[1];

                if (target.objectID != savedObjectID ||
                    target.moduleTag != savedModuleTag)
                {
                    continue;
                }

                foreach (InteractionModule module in changer.modules)
                {
                    if (module.tag != target.moduleTag)
                    {
                        continue;
                    }

                    int savedIndex = data.materialValues[i];

                    // An index out of range for the module's current list leaves the material
                    // unchanged, for example index 5 when only 3 materials exist.
                    if (savedIndex < 0 ||
                        savedIndex >= module.materials.Length)
                    {
                        break;
                    }

                    target.ApplyMaterial(
                        module.materials[savedIndex].material,
                        savedIndex
                    );

                    break;
                }
            }
        }

        // MÓVEIS
        foreach (var item in ProjectConfigurationManager.Instance.configuredItems)
        {
            if (item.itemType != ItemType.Furniture)
                continue;

            if (item.furnitureParent == null)
                continue;

            FurnitureSlot slotObj = item.furnitureParent.GetComponent<FurnitureSlot>();

            if (slotObj == null)
                continue;

            // The first matching slot ID wins, and its index goes to ApplyFurniture without a
            // range check here.
            for (int i = 0; i < data.furnitureKeys.Count; i++)
            {
                if (slotObj.slotID == data.furnitureKeys[i])
                {
                    slotObj.ApplyFurniture(data.furnitureValues[i]);
                    break;
                }
            }
        }

        Debug.Log("LOAD: " + path);

        ShowFeedback("Carregado slot " + slot);

        DisableSave();
        DisableLoad();
        EnableReport();
    }

    // =========================
    // Feedback
    // =========================

    private void ShowFeedback(string message)
    {
        if (feedbackText == null)
            return;

        // Stopping the previous message's coroutine gives the new text its full display time. It
        // also stops any other coroutine running on this component.
        StopAllCoroutines();
        StartCoroutine(ShowMessage(message));
    }

    public void RefreshLoadButton()
    {
        // Only slot 0 decides whether loading is offered.
        int slot = 0;

        if (HasSave(slot))
        {
            EnableLoad();
        }
        else
        {
            DisableLoad();
        }
    }

    // =========================
    // Save existente
    // =========================

    public bool HasSave(int slot)
    {
        string path = GetSavePath(slot);

        return File.Exists(path);
    }

    private IEnumerator ShowMessage(string message)
    {
        feedbackText.text = message;
        feedbackText.gameObject.SetActive(true);

        // WaitForSeconds uses scaled time, so a zero timeScale keeps the message on screen.
        yield return new WaitForSeconds(feedbackTime);

        feedbackText.gameObject.SetActive(false);
    }
}
