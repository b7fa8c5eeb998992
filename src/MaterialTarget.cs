/*
 * Binds one renderer slot to a module tag and remembers the materials the renderer started with.
 * The renderer is found lazily and cached. The original materials, and the starting material's
 * index within the matching module, are captured once in Awake, in Start or on first use.
 * ApplyMaterial replaces one slot and records the chosen index, and ResetToOriginal restores the
 * snapshot and that index.
 */
using System;
using UnityEngine;

public class MaterialTarget : MonoBehaviour
{
    public string objectID;

    // Tag de interacao do objeto (Wall, Floor, Ceiling...).
    [Tooltip("Tag do modulo (Wall, Floor, Ceiling...).")]
    public string moduleTag;

    // Indice do material dentro do array de materiais do Renderer.
    [Tooltip("Indice do material dentro do Renderer que sera trocado.")]
    public int materialSlotIndex;

    /// <summary>
    /// Position of the applied material in its module's list, not a renderer slot.
    /// </summary>
    [HideInInspector]
    public int currentIndex;

    private Renderer cachedRenderer;
    private Material[] originalMaterials;
    private int originalIndex;

    public Renderer TargetRenderer
    {
        get
        {
            ResolveRenderer();
            return cachedRenderer;
        }
    }

    /// <summary>
    /// Stays false after capturing a renderer that has no materials, so each later
    /// EnsureInitialized captures again.
    /// </summary>
    public bool HasOriginalState
    {
        get { return originalMaterials != null && originalMaterials.Length > 0; }
    }

    void Awake()
    {
        if (!HasOriginalState)
        {
            CaptureOriginalState();
        }
    }

    void Start()
    {
        EnsureInitialized();
    }

    /// <summary>
    /// Searches the renderer's own object, then its parents, then its children; the first hit wins.
    /// </summary>
    public static MaterialTarget FindForRenderer(Renderer renderer)
    {
        if (renderer == null)
            return null;

        MaterialTarget target = renderer.GetComponent<MaterialTarget>();
        if (target == null)
        {
            target = renderer.GetComponentInParent<MaterialTarget>();
        }
        if (target == null)
        {
            target = renderer.GetComponentInChildren<MaterialTarget>();
        }

        return target;
    }

    public void EnsureInitialized()
    {
        ResolveRenderer();
        if (!HasOriginalState)
        {
            CaptureOriginalState();
        }
    }

    /// <summary>
    /// Passing a changer skips the scene search in FindCurrentMaterialIndex; otherwise the first
    /// MaterialChanger found is used.
    /// </summary>
    public void CaptureOriginalState(MaterialChanger changer = null)
    {
        ResolveRenderer();
        if (cachedRenderer == null)
            return;

        // Copies the array so that later slot changes on the renderer do not alter the snapshot.
        originalMaterials = CloneMaterials(cachedRenderer.sharedMaterials);
        originalIndex = FindCurrentMaterialIndex(changer);
        currentIndex = originalIndex;
    }

    public void ApplyMaterial(Material material, int index)
    {
        EnsureInitialized();
        if (cachedRenderer == null || material == null)
            return;

        // The getter returns a copy of the array, so the change takes effect only once the array
        // is assigned back below.
        Material[] materials = cachedRenderer.sharedMaterials;
        if (materials == null || materials.Length == 0)
        {
            cachedRenderer.sharedMaterial = material;
        }
        else
        {
            // Out-of-range slots are clamped: with 3 slots, 5 becomes 2 and -1 becomes 0.
            int slotIndex = Mathf.Clamp(materialSlotIndex, 0, materials.Length - 1);
            materials[slotIndex] = material;
            cachedRenderer.sharedMaterials = materials;
        }

        currentIndex = index;
    }

    public void ResetToOriginal()
    {
        EnsureInitialized();
        if (cachedRenderer == null || originalMaterials == null || originalMaterials.Length == 0)
            return;

        cachedRenderer.sharedMaterials = CloneMaterials(originalMaterials);
        currentIndex = originalIndex;
    }

    /// <summary>
    /// Caches the first renderer found on this object, then its children, then its parents. While
    /// none is found, each call searches again.
    /// </summary>
    private void ResolveRenderer()
    {
        if (cachedRenderer != null)
            return;

        cachedRenderer = GetComponent<Renderer>();
        if (cachedRenderer == null)
        {
            cachedRenderer = GetComponentInChildren<Renderer>();
        }
        if (cachedRenderer == null)
        {
            cachedRenderer = GetComponentInParent<Renderer>();
        }
    }

    /// <summary>
    /// Returns the position of the current slot material in the first module with this moduleTag
    /// that contains it. If no changer, material or match is found, the existing currentIndex is
    /// kept.
    /// </summary>
    private int FindCurrentMaterialIndex(MaterialChanger changer)
    {
        if (cachedRenderer == null)
            return currentIndex;

        if (changer == null)
        {
            changer = FindAnyObjectByType<MaterialChanger>();
        }

        if (changer == null)
            return currentIndex;

        Material currentSlotMaterial = GetCurrentSlotMaterial();
        if (currentSlotMaterial == null)
            return currentIndex;

        foreach (var module in changer.modules)
        {
            if (module.tag != moduleTag)
                continue;

            for (int i = 0; i < module.materials.Length; i++)
            {
                if (module.materials[i] != null &&
                    module.materials[i].material == currentSlotMaterial)
                {
                    return i;
                }
            }
        }

        return currentIndex;
    }

    private Material GetCurrentSlotMaterial()
    {
        Material[] materials = cachedRenderer.sharedMaterials;
        if (materials == null || materials.Length == 0)
        {
            return cachedRenderer.sharedMaterial;
        }

        int slotIndex = Mathf.Clamp(materialSlotIndex, 0, materials.Length - 1);
        return materials[slotIndex];
    }

    /// <summary>
    /// A null source yields an empty array, which HasOriginalState treats as having no snapshot.
    /// </summary>
    private Material[] CloneMaterials(Material[] source)
    {
        if (source == null)
            return new Material[0];

        Material[] clone = new Material[source.Length];
        Array.Copy(source, clone, source.Length);
        return clone;
    }
}
