using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Casts a ray from the camera centre every frame and publishes the result through static fields
/// read by buttons and other scripts. With several instances, the last one to update wins.
/// </summary>
public class CenterRaycaster : MonoBehaviour
{
    public Camera cam;
    public float distance = 5f;
    [Header("Raycast")]
    [Tooltip("Layers que o CenterRaycaster pode detectar. Desmarque a layer Lumi.")]
    [SerializeField] private LayerMask raycastMask = ~0;

    // Propriedades estáticas globais
    public static Renderer currentRenderer;
    public static string currentTag;
    public static FurnitureSlot currentSlot;

    public Color highlightColor = Color.yellow;

    [Tooltip("Painéis que devem ser fechados automaticamente")]
    public List<GameObject> panels = new List<GameObject>();

    private Renderer lastRenderer;
    private MaterialPropertyBlock propBlock;
    public static IInteractable currentInteractable;

    [Header("UI")]
    public GameObject actionButton;

    void Start()
    {
        propBlock = new MaterialPropertyBlock();
    }

    void Update()
    {
        if (cam == null)
            return;

        // Dispara o raio da câmera (filtrado pela layer mask)
        Ray ray = new Ray(cam.transform.position, cam.transform.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, distance, raycastMask))
        {
            // -------- PECA (slot) - PRIORIDADE SOBRE MATERIAL --------
            FurnitureSlot slot = hit.collider.GetComponentInParent<FurnitureSlot>();

            Renderer rend = null;

            if (slot != null)
            {
                // Se é uma peça, usa o slot
                currentSlot = slot;
                currentTag = slot.gameObject.tag;
                rend = slot.GetComponentInChildren<Renderer>();
            }
            else
            {
                // Não é peça, procura MaterialTarget
                currentSlot = null;
                // Searches parents first, then children, so colliders on objects without their own
                // renderer still resolve to one.
                rend = hit.collider.GetComponentInParent<Renderer>();

                if (rend == null)
                {
                    rend = hit.collider.GetComponentInChildren<Renderer>();
                }

                // Só atribui módulo se o renderer pertence a um item
                // configurado no ProjectConfigurationManager.
                if (rend != null)
                {
                    ProjectConfigurationManager config = ProjectConfigurationManager.Instance;

                    // Only renderers registered with ProjectConfigurationManager get a tag. Other
                    // renderers get an empty tag but are still highlighted and still show the
                    // button.
                    bool isConfiguredItem =
                        config != null &&
                        config.IsConfiguredMaterialRenderer(rend);

                    if (isConfiguredItem)
                    {
                        MaterialTarget target = MaterialTarget.FindForRenderer(rend);

                        if (target != null && !string.IsNullOrEmpty(target.moduleTag))
                        {
                            // Usa o tag do módulo (ex: "Walls")
                            currentTag = target.moduleTag;
                        }
                        else
                        {
                            // Usa o tag do GameObject (ex: "Walls")
                            currentTag = rend.gameObject.tag;
                        }
                    }
                    else
                    {
                        // Renderer não pertence a item editável
                        currentTag = "";
                    }
                }
            }

            // Verificar se o objeto implementa IInteractable
            currentInteractable = hit.collider.GetComponentInParent<IInteractable>();

            // A hit with no renderer falls through to the same cleanup as a miss.
            if (rend != null)
            {
                currentRenderer = rend;

                // Ativa o botão apenas se há renderer (material ou peça)
                if (actionButton != null && !actionButton.activeSelf)
                {
                    actionButton.SetActive(true);
                }

                // Highlight
                if (rend != lastRenderer)
                {
                    if (lastRenderer != null)
                    {
                        RemoveHighlight(lastRenderer);
                    }

                    lastRenderer = rend;
                    ApplyHighlight(rend);
                }

                return; // Sai aqui para não executar a limpeza abaixo
            }
        }

        // -------- ERASE (nada encontrado) --------
        currentSlot = null;
        currentRenderer = null;
        currentTag = "";
        currentInteractable = null;

        // Desativa o botão se não há renderer
        if (actionButton != null && actionButton.activeSelf)
        {
            actionButton.SetActive(false);
        }

        if (lastRenderer != null)
        {
            RemoveHighlight(lastRenderer);
            lastRenderer = null;
        }
    }

    /// <summary>
    /// Hides every listed panel that is active; null entries are skipped.
    /// </summary>
    void CloseAllPanels()
    {
        foreach (GameObject panel in panels)
        {
            if (panel != null && panel.activeSelf)
            {
                panel.SetActive(false);
            }
        }
    }

    void ApplyHighlight(Renderer rend)
    {
        // Reads the existing block first so other per-renderer overrides are kept. Doubling the
        // colour brightens the glow, which shows only on shaders that read _EmissionColor.
        rend.GetPropertyBlock(propBlock);
        propBlock.SetColor("_EmissionColor", highlightColor * 2.0f);
        rend.SetPropertyBlock(propBlock);
    }

    void RemoveHighlight(Renderer rend)
    {
        rend.GetPropertyBlock(propBlock);
        // Sets emission to black instead of restoring an earlier value.
        propBlock.SetColor("_EmissionColor", Color.black);
        rend.SetPropertyBlock(propBlock);
    }
}
