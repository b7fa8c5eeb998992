using System.Collections;
using UnityEngine;

/// <summary>
/// Shows exactly one entry of furnitureOptions at a time. currentIndex starts at 0.
/// </summary>
public class FurnitureSlot : MonoBehaviour
{
    public GameObject[] furnitureOptions;
    public Sprite[] furnitureIcons;
    public UIPanelSlide panel;

    public InteractionModule module;

    private int currentIndex = 0;
    private bool isAnimating;

    public string slotID;

    // ===================== SAVE / RESET =====================

    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    // ========================================================

    void Start()
    {
        UpdateFurnitureInstant();
    }

    // chamado pelos botões da UI
    public void SetFurniture(int index)
    {
        // Clicks during an animation are dropped, not queued.
        if (isAnimating)
            return;

        if (index < 0 || index >= furnitureOptions.Length)
            return;

        // The sound and the save unlock happen at the click, before the animation finishes.
        StartCoroutine(SwitchFurniture(index));

        // ====== ÁUDIO DE CLIQUE ======
        // feedback sonoro ao aplicar peça
        UISoundManager.Instance?.PlayClick();

        // =============================

        // LIBERAÇÃO DE SAVE APÓS INTERAÇÃO REAL
        SaveManager.Instance?.EnableSave();
    }

    // APLICAÇÃO DIRETA DO ESTADO (SEM ANIMAÇÃO / SEM SOM / SEM SAVE)
    public void ApplyFurniture(int index)
    {
        // Restore path: no animation, no sound and no save unlock. Out-of-range indices are
        // ignored. A switch still running is stopped, so it cannot bring its piece back afterwards.
        if (index < 0 || index >= furnitureOptions.Length)
            return;

        StopAllCoroutines();
        isAnimating = false;
        currentIndex = index;
        UpdateFurnitureInstant();
    }

    /// <summary>
    /// Choosing the already active index still plays the full out-and-in animation.
    /// </summary>
    IEnumerator SwitchFurniture(int newIndex)
    {
        isAnimating = true;

        GameObject current = furnitureOptions[currentIndex];
        GameObject next = furnitureOptions[newIndex];

        // SAÍDA ÚNICA E SUAVE
        if (current != null)
        {
            yield return StartCoroutine(ScaleOut(current));
            current.SetActive(false);
        }

        next.SetActive(true);
        next.transform.localScale = Vector3.zero;

        // Updated only after the old piece has shrunk, so GetCurrentIndex reports the old choice
        // during scale-out.
        currentIndex = newIndex;

        // ENTRADA ÚNICA
        yield return StartCoroutine(ScaleIn(next));

        isAnimating = false;
    }

    IEnumerator ScaleOut(GameObject obj)
    {
        float duration = 0.4f;
        float time = 0f;
        Vector3 startScale = obj.transform.localScale;

        while (time < duration)
        {
            // Time is added after the lerp, so the first frame uses t = 0. The final assignment
            // snaps exactly to zero.
            float t = time / duration;
            obj.transform.localScale = Vector3.Lerp(
                startScale,
                Vector3.zero,
                t
            );
            time += Time.deltaTime;
            yield return null;
        }

        obj.transform.localScale = Vector3.zero;
    }

    IEnumerator ScaleIn(GameObject obj)
    {
        float duration = 0.45f;
        float time = 0f;

        while (time < duration)
        {
            float t = time / duration;
            obj.transform.localScale = Vector3.Lerp(
                Vector3.zero,
                Vector3.one,
                t
            );
            time += Time.deltaTime;
            yield return null;
        }

        // Always ends at unit scale, whatever scale the object was authored with.
        obj.transform.localScale = Vector3.one;
    }

    void UpdateFurnitureInstant()
    {
        // Null options are skipped. Every other option is reset to unit scale, which undoes any
        // half-finished animation.
        for (int i = 0; i < furnitureOptions.Length; i++)
        {
            if (furnitureOptions[i] == null)
                continue;

            furnitureOptions[i].SetActive(i == currentIndex);
            furnitureOptions[i].transform.localScale = Vector3.one;
        }
    }
}
