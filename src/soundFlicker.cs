/*
 * Makes a light flicker in step with an audio clip. Start saves the light's intensity and turns it
 * dark. After delay seconds the audio plays, and each frame the playback position picks the
 * volumeArray entry that scales the saved intensity. Once the position maps past the end of the
 * table, the full intensity comes back, menuObject is shown and the component removes itself.
 */
using UnityEngine;

public class soundFlicker : MonoBehaviour
{
    float[] volumeArray = new float[] { 
        0.032087907f, 0.02409717f, 0.017721947f, 0.011030478f, 0f, 0.00025162747f, 
        0.34276286f, 0.18772814f, 0.49965274f, 0.3653954f, 0.19711035f, 0.09778389f, 
        0.48869303f, 0.37001836f, 0.38121358f, 0.59183884f, 0.37174046f, 0.22669677f, 
        0.12907538f, 0.058690064f, 0.018390033f, 0.0015215223f, 0.044692677f, 
        0.544076f, 0.428188f, 0.24651565f, 0.54760015f, 0.39049742f, 0.31725636f, 
        0.45254803f, 0.49735153f, 0.41877347f, 0.41501895f, 1.0f, 0.60481215f, 
        0.34889105f, 0.19259293f, 0.10597153f, 0.04100862f, 0.013774838f, 0.034366854f, 
        0.024653487f, 0.030433375f, 0.02668343f, 0.04105189f, 0.026898379f, 
        0.123881884f, 0.1319876f, 0.18620779f, 0.5478549f, 0.6914111f, 0.43905315f, 
        0.4705506f, 0.5919486f, 0.40979865f, 0.23406936f, 0.12139057f, 0.051515523f, 
        0.10590657f, 0.5669365f, 0.53519624f, 0.4991208f, 0.5071198f, 0.4059415f, 
        0.40979853f, 0.38759992f, 0.3950521f, 0.37144327f, 0.45985138f, 0.35784f, 
        0.35534868f, 0.37711266f, 0.4693212f, 0.5086652f, 0.51261294f, 0.45240283f, 
        0.4479967f, 0.4327183f, 0.5566233f, 0.5371382f, 0.39151734f };
    float index;
    float tableDuration = 3.375f;
    float delay = 1f;
    Light lightSource;
    float intensity;
    AudioSource audioSource;
    public GameObject menuObject;
    private float timer;

    void Start()
    {
        lightSource = GetComponent<Light>();
        intensity = lightSource.intensity;
        lightSource.intensity = 0;
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;

        if (timer >= delay && !audioSource.isPlaying)
        {
            audioSource.Play();
        }
        // Maps playback time onto the table so that tableDuration seconds cover all of it. At
        // 1.6875 s the index is half the table length.
        index = audioSource.time / tableDuration * volumeArray.Length;

        if (index >= volumeArray.Length)
        {
            Debug.Log("End of volume array reached, destroying soundFlicker component.");
            lightSource.intensity = intensity;
            menuObject.SetActive(true);
            // The component is removed at the end of the frame, so the rest of this Update still
            // runs, and the bound check below skips the past-the-end index.
            Destroy(GetComponent< soundFlicker >());
        }

        // Before playback starts the index is 0, which leaves the light dark.
        if (index > 0f)
        {
            int idx = Mathf.FloorToInt(index);
            if (idx < volumeArray.Length)
            {
                lightSource.intensity = intensity * volumeArray[idx];
            }
        }

    }
}
