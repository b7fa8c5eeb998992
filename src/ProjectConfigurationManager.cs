/*
 * Keeps the inspector list of items whose material or furniture choice is tracked, and serves as a
 * scene singleton for the save, report and original-state code. Material items are tied to a
 * MaterialTarget on their renderer. That target is created on demand, but only for listed
 * renderers, with an ID built from the hierarchy path and a module tag taken from the GameObject
 * tag. Original indices are captured for materials in Awake, and again, together with furniture,
 * in SaveOriginalState. GenerateReport writes a text summary of the current choices.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ProjectConfigurationManager : MonoBehaviour
{
    public static ProjectConfigurationManager Instance;

    [Header("Itens monitorados")]
    public List<ConfiguredItem> configuredItems = new List<ConfiguredItem>();

    private void Awake()
    {
        // The first instance to wake becomes Instance. Any later instance destroys its own
        // GameObject, so the first instance's list is the one in use.
        if (Instance == null)
        {
            Instance = this;
            // Only material items get an original index here; SaveOriginalState fills in the
            // furniture originals.
            CaptureOriginalMaterialStates();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void CaptureOriginalMaterialStates()
    {
        MaterialChanger changer = FindAnyObjectByType<MaterialChanger>();

        foreach (var item in configuredItems)
        {
            if (item.itemType != ItemType.Material || item.targetRenderer == null)
            {
                continue;
            }

            MaterialTarget target = GetOrCreateConfiguredMaterialTarget(item.targetRenderer, changer);

            if (target == null)
            {
                continue;
            }

            item.originalMaterialIndex = target.currentIndex;
        }
    }

    public void SaveOriginalState()
    {
        MaterialChanger changer = FindAnyObjectByType<MaterialChanger>();

        foreach (var item in configuredItems)
        {
            if (item.itemType == ItemType.Material)
            {
                if (item.targetRenderer == null)
                {
                    continue;
                }

                MaterialTarget target = GetOrCreateConfiguredMaterialTarget(item.targetRenderer, changer);

                if (target == null)
                {
                    continue;
                }

                // This overwrites the index captured in Awake, so the last call to this method
                // defines the originals.
                item.originalMaterialIndex = target.currentIndex;
                Debug.Log($"ORIGINAL MATERIAL: {item.itemName} = {target.currentIndex}");
            }
            else if (item.itemType == ItemType.Furniture)
            {
                if (item.furnitureParent == null)
                {
                    continue;
                }

                FurnitureSlot slot = item.furnitureParent.GetComponent<FurnitureSlot>();

                if (slot == null)
                {
                    continue;
                }

                item.originalFurnitureIndex = slot.GetCurrentIndex();
                Debug.Log($"ORIGINAL FURNITURE: {item.itemName} = {slot.GetCurrentIndex()}");
            }
        }

        Debug.Log("ESTADO ORIGINAL SALVO!");
    }

    public bool IsConfiguredMaterialRenderer(Renderer renderer)
    {
        if (renderer == null)
        {
            return false;
        }

        foreach (var item in configuredItems)
        {
            if (item.itemType == ItemType.Material && item.targetRenderer == renderer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every non-null path yields the renderer GameObject's tag, since a matching module's tag
    /// equals it. An empty string comes back only for a null renderer.
    /// </summary>
    public string FindModuleTagForRenderer(Renderer renderer)
    {
        if (renderer == null)
        {
            return "";
        }

        MaterialChanger changer = FindAnyObjectByType<MaterialChanger>();

        if (changer == null)
        {
            return renderer.gameObject.tag;
        }

        foreach (InteractionModule module in changer.modules)
        {
            if (module == null)
            {
                continue;
            }

            if (module.tag == renderer.gameObject.tag)
            {
                return module.tag;
            }
        }

        return renderer.gameObject.tag;
    }

    public MaterialTarget GetOrCreateConfiguredMaterialTarget(
        Renderer renderer,
        MaterialChanger changer = null,
        string moduleTag = ""
    )
    {
        // Renderers missing from configuredItems never get a target, so nothing outside the
        // project list is tracked or saved.
        if (!IsConfiguredMaterialRenderer(renderer))
        {
            return null;
        }

        MaterialTarget target = MaterialTarget.FindForRenderer(renderer);

        // Cria só no item do projeto.
        if (target == null)
        {
            target = renderer.gameObject.AddComponent<MaterialTarget>();
            // The hierarchy path is the first half of the save key, so it has to match between
            // save and load.
            target.objectID = BuildObjectID(renderer.transform);
            target.materialSlotIndex = 0;
            target.moduleTag = string.IsNullOrEmpty(moduleTag)
                ? FindModuleTagForRenderer(renderer)
                : moduleTag;
            // Its Awake captured the state before the tag was set, so no module matched: capture
            // again now that the tag names the module.
            target.CaptureOriginalState(changer);
        }

        // A target that already existed may carry an empty tag. It gets one here because Save
        // skips targets whose moduleTag is empty.
        if (string.IsNullOrEmpty(target.moduleTag))
        {
            target.moduleTag = FindModuleTagForRenderer(renderer);
        }

        // A target found in place keeps the original state it captured first.
        if (!target.HasOriginalState)
        {
            target.CaptureOriginalState(changer);
        }

        return target;
    }

    /// <summary>
    /// Joins names from the root down: Wall under Room under House gives House/Room/Wall. Renderers
    /// with identical name paths therefore get the same ID.
    /// </summary>
    private string BuildObjectID(Transform transform)
    {
        if (transform == null)
        {
            return "";
        }

        string id = transform.name;
        Transform current = transform.parent;

        while (current != null)
        {
            id = $"{current.name}/{id}";
            current = current.parent;
        }

        return id;
    }

    public void GenerateReport()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("===== RELATÓRIO DO PROJETO =====");
        sb.AppendLine("");

        foreach (var item in configuredItems)
        {
            /* =========================
             * MATERIAL (Parede, Teto, etc)
             * ========================= */
            if (item.itemType == ItemType.Material)
            {
                // The report uses the name of the shared material the renderer currently holds,
                // not a stored index.
                if (item.targetRenderer == null ||
                    item.targetRenderer.sharedMaterial == null)
                    continue;

                string materialName = item.targetRenderer.sharedMaterial.name;

                sb.AppendLine($"{item.itemName}: {materialName}");
            }

            /* =========================
             * MÓVEIS
             * ========================= */
            else if (item.itemType == ItemType.Furniture)
            {
                if (item.furnitureParent == null)
                    continue;

                // Lists the first child whose own active flag is set, regardless of its parents'
                // state. A parent with no active child adds no line.
                foreach (Transform child in item.furnitureParent.transform)
                {
                    if (!child.gameObject.activeSelf)
                        continue;

                    string activeName = child.name;

                    sb.AppendLine($"{item.itemName}: {activeName}");
                    break;
                }
            }
        }

        // caminho
        string path = System.IO.Path.Combine(
            Application.persistentDataPath,
            "RelatorioProjeto.txt"
        );

        // Each call overwrites the file in the persistent data folder.
        System.IO.File.WriteAllText(path, sb.ToString());

        Debug.Log("RELATÓRIO SALVO EM: " + path);
        Debug.Log(sb.ToString());
    }

    [Serializable]
    public class ConfiguredItem
    {
        [Header("Informações")]
        public string itemName;
        public ItemType itemType;
        public ReportCategory category;

        [Header("Material")]
        public Renderer targetRenderer;

        [Header("Móvel")]
        public GameObject furnitureParent;

        /// <summary>
        /// These are hidden from the inspector because they are filled at runtime from the scene's
        /// current state.
        /// </summary>
        [HideInInspector]
        public int originalMaterialIndex;

        [HideInInspector]
        public int originalFurnitureIndex;
    }
}
