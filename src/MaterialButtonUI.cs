using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button type serves materials, furniture and interactables; the last Setup call decides what
/// OnClick does.
/// </summary>
public class MaterialButtonUI : MonoBehaviour
{
    public Image image;

    // Estado para saber o que este botão faz
    private enum ButtonType { Material, Furniture, Interactable }
    private ButtonType currentType;

    // Referências para cada tipo de ação (cada um com seus parâmetros próprios)
    private int index;
    private MaterialChanger materialChanger;
    private FurnitureSlot furnitureSlot;
    private IInteractable interactable;

    // =========================
    // CONFIGURAÇÃO BASEADA EM MATERIAL (Paredes/Destaques)
    // =========================
    public void SetupMaterial(Material mat, int idx)
    {
        index = idx;
        currentType = ButtonType.Material;
        // Searched for at setup time and again on click, in case the changer only appears after a
        // scene load.
        materialChanger = Object.FindAnyObjectByType<MaterialChanger>();

        if (mat == null || image == null)
            return;

        // Se o material tem textura principal, coloca como ícone no botão
        if (mat.mainTexture != null)
        {
            Texture2D tex = mat.mainTexture as Texture2D;
            if (tex != null)
            {
                // Cria um sprite temporário para exibir a imagem da textura
                image.sprite = Sprite.Create(
                    tex,
                    new Rect(0, 0, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f)
                );
            }
        }
        else
        {
            // Para cores sólidas, apenas muda a tinta do botão
            image.color = mat.color;
        }
    }

    // =========================
    // CONFIGURAÇÃO BASEADA EM MÓVEL (Sofás/Mesas)
    // =========================
    public void SetupFurniture(FurnitureSlot slot, int idx)
    {
        index = idx;
        currentType = ButtonType.Furniture;
        furnitureSlot = slot;

        if (slot == null || image == null)
            return;

        // Coloca o ícone configurado no Editor
        if (slot.furnitureIcons != null && idx < slot.furnitureIcons.Length)
        {
            image.sprite = slot.furnitureIcons[idx];
            image.color = Color.white;
        }
        else
        {
            image.color = Color.gray;
        }
    }

    // =========================
    // CONFIGURAÇÃO BASEADA EM CLIQUE DIRETO (Luzes, Portas e Inspeção de Corte)
    // =========================
    public void SetupInteractable(IInteractable obj)
    {
        interactable = obj;
        currentType = ButtonType.Interactable;

        if (image != null)
        {
            image.color = Color.green;
        }
    }

    // =========================
    // AÇÃO UNIFICADA NO CLIQUE
    // =========================
    public void OnClick()
    {
        switch (currentType)
        {
            case ButtonType.Material:
                if (materialChanger == null)
                    materialChanger = Object.FindAnyObjectByType<MaterialChanger>();

                // If no MaterialChanger exists, the click does nothing.
                materialChanger?.ApplyMaterial(index);
                break;

            case ButtonType.Furniture:
                if (furnitureSlot != null)
                {
                    furnitureSlot.SetFurniture(index);
                }
                break;

            case ButtonType.Interactable:
                interactable?.Interact();
                break;
        }
    }
}
