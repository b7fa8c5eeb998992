/*
 * Drives a sliding option panel from what the center raycaster aims at, polling its static fields
 * every frame. A plain interactable comes first and gets one interact button. A furniture slot
 * comes next, and its options become buttons. A tagged module found in the first MaterialChanger
 * comes last, and its materials become buttons. The remembered interactable and modules limit
 * rebuilds to changes of target, and ClosePanel resets them so the same target reopens later.
 * While enabled, MaterialChanger.OnModuleChanged also calls UpdateUI directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MaterialUIManager : MonoBehaviour
{
    public GameObject materialButtonPrefab;
    public GameObject interactButtonPrefab;

    public Transform contentParent;

    public TextMeshProUGUI titleText;
    public UIPanelSlide panelSlide;

    private IInteractable currentInteractableUI;
    private InteractionModule currentModuleUI;
    private InteractionModule currentModule;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the static event from calling a
        // disabled or destroyed manager.
        MaterialChanger.OnModuleChanged += UpdateUI;
    }

    private void OnDisable()
    {
        MaterialChanger.OnModuleChanged -= UpdateUI;
    }

    private void Update()
    {
        // With nothing aimed this runs every frame, so the panel is closed and the content cleared
        // repeatedly, not only once.
        if (CenterRaycaster.currentInteractable == null &&
            CenterRaycaster.currentSlot == null &&
            string.IsNullOrEmpty(CenterRaycaster.currentTag))
        {
            ClosePanel();
            return;
        }

        // Interagíveis comuns, como porta e painel.
        if (CenterRaycaster.currentInteractable != null)
        {
            // This is a reference comparison: the panel is rebuilt only when a different
            // interactable comes under the crosshair.
            if (currentInteractableUI != CenterRaycaster.currentInteractable)
            {
                currentInteractableUI = CenterRaycaster.currentInteractable;
                UpdateInteractableUI(currentInteractableUI);
            }

            return;
        }

        // This is reached only when no interactable is aimed but a slot or tag is. The interact
        // panel is closed first, and because that nulls the remembered modules, the branches below
        // rebuild module content.
        if (currentInteractableUI != null)
        {
            currentInteractableUI = null;
            ClosePanel();
        }

        // Slot de móvel.
        if (CenterRaycaster.currentSlot != null)
        {
            FurnitureSlot newSlot = CenterRaycaster.currentSlot;

            // Two slots that share one module trigger no rebuild, since only the module is
            // compared.
            if (newSlot.module != currentModule)
            {
                UpdateUI(newSlot.module);
            }

            return;
        }

        // Módulo por tag, como cabine, box e luz do teto.
        if (!string.IsNullOrEmpty(CenterRaycaster.currentTag))
        {
            // A scene search runs every frame while a tag is aimed. A tag with no matching module
            // leaves the panel as it is.
            InteractionModule module = FindModuleByTag(CenterRaycaster.currentTag);

            // Compares against currentModuleUI, which ClosePanel resets, so aiming again at the same
            // tagged module after the panel closed reopens it.
            if (module != null && module != currentModuleUI)
            {
                currentModuleUI = module;
                UpdateUI(module);
            }

            return;
        }
    }

    private void ClosePanel()
    {
        currentModule = null;
        currentModuleUI = null;
        currentInteractableUI = null;

        if (panelSlide != null)
        {
            panelSlide.Close();
        }

        if (titleText != null)
        {
            titleText.text = "";
        }

        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }
    }

    private void UpdateInteractableUI(IInteractable interactable)
    {
        // Clearing currentModule means a later slot aim compares against null and rebuilds module
        // content.
        currentModule = null;

        if (panelSlide != null)
        {
            panelSlide.Open();
        }

        if (titleText != null)
        {
            titleText.text = "Interagir";
        }

        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        GameObject buttonObj = Instantiate(interactButtonPrefab, contentParent);

        Button btn = buttonObj.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();

        // The click reads the raycaster's interactable at click time, not the one passed in, so it
        // acts on whatever is aimed when the button is pressed.
        btn.onClick.AddListener(() =>
        {
            if (CenterRaycaster.currentInteractable != null)
            {
                CenterRaycaster.currentInteractable.Interact();
            }
        });

        InteractUI ui = buttonObj.GetComponent<InteractUI>();

        if (ui != null)
        {
            ui.Setup(interactable);
        }
    }

    [System.Obsolete]
    private InteractionModule FindModuleByTag(string tag)
    {
        // Returns the first module in the first MaterialChanger found whose tag matches exactly,
        // or null if there is no changer or no match.
        MaterialChanger changer = FindObjectOfType<MaterialChanger>();

        if (changer == null)
        {
            return null;
        }

        foreach (InteractionModule module in changer.modules)
        {
            if (module.tag == tag)
            {
                return module;
            }
        }

        return null;
    }

    private void UpdateUI(InteractionModule module)
    {
        currentModule = module;

        if (panelSlide != null)
        {
            panelSlide.Open();
        }

        if (titleText != null)
        {
            titleText.text = module.moduleName;
        }

        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // Modo móvel.
        if (CenterRaycaster.currentSlot != null)
        {
            // While a slot is aimed, the buttons come from that slot's furniture options and the
            // module only supplies the title. This also holds for calls made from the event, and
            // each button gets its option index.
            FurnitureSlot slot = CenterRaycaster.currentSlot;

            for (int i = 0; i < slot.furnitureOptions.Length; i++)
            {
                GameObject obj = Instantiate(materialButtonPrefab, contentParent);
                MaterialButtonUI btnUI = obj.GetComponent<MaterialButtonUI>();

                if (btnUI != null)
                {
                    btnUI.SetupFurniture(slot, i);
                }
            }

            return;
        }

        // Modo material normal.
        for (int i = 0; i < module.materials.Length; i++)
        {
            MaterialItem item = module.materials[i];

            GameObject buttonObj = Instantiate(materialButtonPrefab, contentParent);
            MaterialButtonUI btnUI = buttonObj.GetComponent<MaterialButtonUI>();

            if (btnUI != null)
            {
                btnUI.SetupMaterial(item.material, i);
            }
        }
    }
}
