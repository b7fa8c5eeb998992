/*
 * Leaves the startup video for MainMenu when any input action fires, or when the video stops after
 * it has started.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class startupSceneManager : MonoBehaviour
{
    VideoPlayer videoplayer;
    bool videoStarted;
    private InputSystem_Actions inputs;

    private void Awake()
    {
        inputs = new InputSystem_Actions();

        inputs.Player.Any.performed += ctx => SceneManager.LoadScene("MainMenu");
    }

    private void OnEnable()
    {
        inputs.Player.Enable();
    }

    private void OnDisable()
    {
        inputs.Player.Disable();
    }

    void Start()
    {
        videoplayer = GetComponent<VideoPlayer>();
    }

    // Update is called once per frame
    void Update()
    {
        // videoStarted stops the scene from leaving in the frames before playback begins, when
        // isPlaying is still false.
        if (!videoplayer.isPlaying && videoStarted)
        {
            SceneManager.LoadScene("MainMenu");
        }
        if (videoplayer.isPlaying && !videoStarted)
        {
            videoStarted = true;
        }
    }
}
