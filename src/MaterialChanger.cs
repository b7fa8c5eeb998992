/*
 * Ties the object under the center ray to a module of materials and applies the chosen one. Update
 * watches CenterRaycaster.currentTag and raises the static OnModuleChanged when the first matching
 * module differs from the last one. ApplyMaterial resolves a module and checks the index and that
 * ProjectConfigurationManager lists the renderer. It then gets or creates the renderer's
 * MaterialTarget, applies the material and enables saving.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class MaterialChanger : MonoBehaviour
{
    public List<InteractionModule> modules =
    new List<InteractionModule>();

    private InteractionModule currentModule;

    private int currentIndex;

    public static Action<InteractionModule>
    OnModuleChanged;

    void Update()
    {
        // An empty tag leaves currentModule unchanged, so looking at nothing keeps the previous
        // module.
        if (string.IsNullOrEmpty(
            CenterRaycaster.currentTag))
            return;

        foreach (var module in modules)
        {
            if (module.tag ==
                CenterRaycaster.currentTag)
            {
                if (currentModule != module)
                {
                    currentModule = module;

                    // Fires only when the module changes, not every frame; the handler list is
                    // static and shared by all instances.
                    OnModuleChanged?.Invoke(
                        currentModule);
                }

                break;
            }
        }
    }

    public InteractionModule GetCurrentModule()
    {
        return currentModule;
    }

    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    /// <summary>
    /// Module choice from weakest to strongest: currentModule, then the module matching the ray
    /// tag, then the module named by a MaterialTarget already on the renderer. A configured object
    /// therefore keeps its module even when the ray tag differs.
    /// </summary>
    public void ApplyMaterial(int index)
    {
        if (CenterRaycaster.currentRenderer == null)
            return;

        InteractionModule targetModule = FindModuleByTag(
            CenterRaycaster.currentTag);

        if (targetModule == null)
        {
            targetModule = currentModule;
        }

        MaterialTarget existingTarget = MaterialTarget.FindForRenderer(
            CenterRaycaster.currentRenderer);
        if (existingTarget != null)
        {
            InteractionModule moduleFromTarget = FindModuleByTag(existingTarget.moduleTag);
            if (moduleFromTarget != null)
            {
                targetModule = moduleFromTarget;
            }
        }

        if (targetModule == null)
            return;

        // The index is checked against the chosen module's list; with 4 materials only 0 to 3
        // pass.
        if (index < 0 ||
            index >= targetModule.materials.Length)
            return;

        ProjectConfigurationManager config = ProjectConfigurationManager.Instance;
        if (config == null || !config.IsConfiguredMaterialRenderer(CenterRaycaster.currentRenderer))
        {
            Debug.LogWarning("Objeto selecionado nao esta listado para edicao de material.");
            return;
        }

        MaterialTarget materialTarget = config.GetOrCreateConfiguredMaterialTarget(
            CenterRaycaster.currentRenderer,
            this,
            targetModule.tag);
        if (materialTarget == null)
            return;

        // A target without a tag takes the resolved module's tag, which later calls use to find
        // the module again.
        if (string.IsNullOrEmpty(materialTarget.moduleTag))
        {
            materialTarget.moduleTag = targetModule.tag;
        }

        Material newMaterial =
        targetModule.materials[index].material;

        materialTarget.ApplyMaterial(newMaterial, index);

        // currentIndex changes only after all checks above have passed.
        currentIndex = index;

        // SOM
        UISoundManager.Instance?.PlayClick();

        Debug.Log(
            "Material aplicado: " +
            newMaterial.name);

        SaveManager.Instance.EnableSave();
    }

    /// <summary>
    /// Returns the first module whose tag equals moduleTag, or null for empty input or no match.
    /// </summary>
    private InteractionModule FindModuleByTag(string moduleTag)
    {
        if (string.IsNullOrEmpty(moduleTag))
            return null;

        foreach (var module in modules)
        {
            if (module.tag == moduleTag)
            {
                return module;
            }
        }

        return null;
    }
}
