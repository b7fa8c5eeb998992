/*
 * On first launch, shows a tutorial panel of image steps, one visible at a time, and pauses the
 * game by setting Time.timeScale to 0. CloseTutorial stores the "tutorial_shown" flag in
 * PlayerPrefs and restores normal time.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    [Header("Painel")]
    public GameObject tutorialPanel;

    [Header("Conteudo")]
    public GameObject[] tutorialImages;

    private int currentStep = 0;

    private void Awake()
    {
        // Awake shows only the first image even before Start decides whether the panel appears.
        currentStep = 0;
        ShowStep();
    }

    private void Start()
    {
        if (PlayerPrefs.GetInt("tutorial_shown", 0) == 0)
        {
            ShowTutorial();
        }
        else
        {
            tutorialPanel.SetActive(false);
        }
    }

    public void ShowTutorial()
    {
        currentStep = 0;
        ShowStep();
        tutorialPanel.SetActive(true);
        Time.timeScale = 0f; // pausa o jogo
    }

    public void CloseTutorial()
    {
        currentStep = 0;
        ShowStep();
        tutorialPanel.SetActive(false);
        PlayerPrefs.SetInt("tutorial_shown", 1);
        PlayerPrefs.Save();
        Time.timeScale = 1f; // continua o jogo
    }

    public void NextStep()
    {
        if (tutorialImages == null || tutorialImages.Length == 0)
            return;

        // Moving forward wraps from the last step to the first, so with 3 images step 2 goes to 0;
        // PreviousStep stops at 0 instead.
        currentStep++;

        if (currentStep >= tutorialImages.Length)
            currentStep = 0;

        ShowStep();
    }

    public void PreviousStep()
    {
        currentStep--;

        if (currentStep < 0)
            currentStep = 0;

        ShowStep();
    }

    private void ShowStep()
    {
        if (tutorialImages == null || tutorialImages.Length == 0)
            return;

        // Null entries are skipped, and every other image is hidden except the current step.
        for (int i = 0; i < tutorialImages.Length; i++)
        {
            if (tutorialImages[i] != null)
                tutorialImages[i].SetActive(i == currentStep);
        }
    }
}
