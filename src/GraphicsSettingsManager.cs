/*
 * Cycles through Unity's quality levels with wraparound. Each choice is applied, its index is
 * stored in PlayerPrefs and its name is shown. Start reads the level that is currently active
 * rather than the value in PlayerPrefs.
 */
using UnityEngine;
using TMPro;

public class GraphicsSettingsManager : MonoBehaviour
{
    [Header("Texto Qualidade")]
    public TMP_Text qualityText;

    private int currentQuality;

    void Start()
    {
        currentQuality =
            QualitySettings.GetQualityLevel();

        UpdateUI();
    }

    public void NextQuality()
    {
        currentQuality++;

        // Wraps past the last level back to 0; with 6 levels, 5 goes to 0, and PreviousQuality
        // takes 0 back to 5.
        if (currentQuality >=
            QualitySettings.names.Length)
        {
            currentQuality = 0;
        }

        ApplyQuality();
    }

    public void PreviousQuality()
    {
        currentQuality--;

        if (currentQuality < 0)
        {
            currentQuality =
                QualitySettings.names.Length - 1;
        }

        ApplyQuality();
    }

    void ApplyQuality()
    {
        QualitySettings.SetQualityLevel(
            currentQuality
        );

        PlayerPrefs.SetInt(
            "QualityLevel",
            currentQuality
        );

        UpdateUI();

        Debug.Log(
            "Qualidade: " +
            QualitySettings.names[
                currentQuality
            ]
        );
    }

    void UpdateUI()
    {
        if (qualityText != null)
        {
            qualityText.text =
                QualitySettings.names[
                    currentQuality
                ];
        }
    }
}
