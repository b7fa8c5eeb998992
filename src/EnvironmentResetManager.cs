using UnityEngine;

/// <summary>
/// Gerencia o RESET do ambiente para o estado original do PROJETO.
/// BOTÃO: Reset
/// 
/// Reset usa:
/// - ProjectConfigurationManager.configuredItems
/// - MaterialTarget para materiais configurados
/// - FurnitureSlot.ApplyFurniture(index) para móveis configurados
/// </summary>
public class EnvironmentResetManager : MonoBehaviour
{
    /// <summary>
    /// Método principal chamado pelo botão RESET
    /// </summary>
    public void ResetEnvironment()
    {
        Debug.Log("Restaurando estado original...");

        // Materials and furniture are separate passes, each filtered by itemType, so their order
        // does not matter.
        ResetMaterials();
        ResetFurniture();

        Debug.Log("Estado original restaurado.");

        // ====== CONTROLE DO SAVE ======
        // Reset volta para o estado original
        SaveManager.Instance?.DisableSave(); 
        SaveManager.Instance?.EnableLoad();
        SaveManager.Instance?.DisableReport();
        // ==============================
    }

    /// <summary>
    /// Restaura materiais para o estado original.
    /// Usa ProjectConfigurationManager.configuredItems.
    /// </summary>
    void ResetMaterials()
    {
        if (ProjectConfigurationManager.Instance == null)
            return;

        foreach (ProjectConfigurationManager.ConfiguredItem item in
                 ProjectConfigurationManager.Instance.configuredItems)
        {
            if (item.itemType != ItemType.Material)
                continue;

            if (item.targetRenderer == null)
                continue;

            // Fetched with no module and an empty tag, since only ResetToOriginal is used. A null
            // result is skipped.
            MaterialTarget target =
                ProjectConfigurationManager.Instance
                    .GetOrCreateConfiguredMaterialTarget(item.targetRenderer, null, "");

            if (target == null)
                continue;

            target.ResetToOriginal();
        }
    }

    /// <summary>
    /// Restaura móveis para o estado original.
    /// Usa ProjectConfigurationManager.configuredItems + FurnitureSlot.ApplyFurniture.
    /// </summary>
    void ResetFurniture()
    {
        if (ProjectConfigurationManager.Instance == null)
            return;

        foreach (ProjectConfigurationManager.ConfiguredItem item in
                 ProjectConfigurationManager.Instance.configuredItems)
        {
            if (item.itemType != ItemType.Furniture)
                continue;

            if (item.furnitureParent == null)
                continue;

            // The FurnitureSlot must sit on furnitureParent itself; children are not searched.
            FurnitureSlot slot = item.furnitureParent.GetComponent<FurnitureSlot>();

            if (slot == null)
                continue;

            // Skips animation, sound and the save unlock. An out-of-range originalFurnitureIndex
            // leaves the slot unchanged.
            slot.ApplyFurniture(item.originalFurnitureIndex);
        }
    }
}
