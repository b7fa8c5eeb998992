/*
 * Runs the startup splash. It sets a 960x540 window, plays the optional startup audio, fades in
 * each logo sprite in turn, then fills a loading bar over bootTime seconds, maximizes the window
 * and loads MainMenu. Start waits on each coroutine, so these steps run strictly one after
 * another. Separately, Update pulses the logo scale every frame. The pulse multiplies
 * originalScale, so the scale set in Start is the base it swings around.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class BootManager : MonoBehaviour
{
    [Header("UI")]
    public Image logoImage;
    public Slider loadingBar;
    public TMP_Text loadingText;

    [Header("Logos")]
    public Sprite[] logos;
    public float logoDuration = 1.8f;

    [Header("Settings")]
    public float bootTime = 4f;

    [Header("Logo Pulse")]
    public float pulseSpeed = 2f;
    public float pulseAmount = 0.05f;

    [Header("Audio")]
    public AudioSource startupAudio;

    private string[] loadingMessages = new string[]
    {
        "Inicializando sistemas...",
        "Carregando interface...",
        "Preparando renderização...",
        "Verificando módulos...",
        "Finalizando inicialização..."
    };

    // guarda o tamanho original do logo (importante no Canvas)
    private Vector3 originalScale;

    IEnumerator Start()
    {
        Screen.SetResolution(960, 540, false);
        // Waits one frame after the resolution request before going on with the setup.
        yield return null;

        originalScale = Vector3.one;
        logoImage.rectTransform.localScale = originalScale;

        if (startupAudio != null)
        {
            startupAudio.Play();
        }

        yield return StartCoroutine(ShowLogos());
        yield return StartCoroutine(BootSequence());

        Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
        yield return new WaitForSeconds(0.3f);

        SceneManager.LoadScene("MainMenu");
    }

    void Update()
    {
        AnimateLogo();
    }

    void AnimateLogo()
    {
        if (logoImage == null)
            return;

        // With pulseAmount 0.05, the logo scale swings between 0.95 and 1.05 of originalScale.
        float pulse = 1f + Mathf.Sin(Time.time * pulseSpeed) * pulseAmount;

        logoImage.rectTransform.localScale = originalScale * pulse;
    }

    // -------- LOGO SEQUENCE --------
    IEnumerator ShowLogos()
    {
        for (int i = 0; i < logos.Length; i++)
        {
            logoImage.sprite = logos[i];

            yield return StartCoroutine(FadeLogo(0f, 1f, 0.5f));
            yield return new WaitForSeconds(logoDuration);

            // The last logo is not faded out, so it stays on screen while the loading bar runs.
            if (i != logos.Length - 1)
            {
                yield return StartCoroutine(FadeLogo(1f, 0f, 0.5f));
            }
        }
    }

    IEnumerator FadeLogo(float start, float end, float duration)
    {
        Color c = logoImage.color;
        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            float a = Mathf.Lerp(start, end, timer / duration);
            logoImage.color = new Color(c.r, c.g, c.b, a);

            yield return null;
        }

        // Sets the end alpha even when the loop never runs, as happens when duration is zero or
        // less.
        logoImage.color = new Color(c.r, c.g, c.b, end);
    }

    // -------- LOADING --------
    IEnumerator BootSequence()
    {
        float timer = 0f;

        while (timer < bootTime)
        {
            timer += Time.deltaTime;
            float progress = timer / bootTime;

            loadingBar.value = progress;

            // Splits progress evenly among the messages: with five messages, progress 0.45 gives
            // 2.25, which floors to index 2. The clamp keeps progress of 1 or more on the last
            // message.
            int messageIndex = Mathf.FloorToInt(progress * loadingMessages.Length);
            messageIndex = Mathf.Clamp(messageIndex, 0, loadingMessages.Length - 1);

            loadingText.text = $"{loadingMessages[messageIndex]} {(int)(progress * 100)}%";

            yield return null;
        }

        loadingBar.value = 1f;
    }
}
