/*
 * Shows the player's current task line and monologues that are typed out letter by letter.
 * DisplayMonologue starts a coroutine that types the text with a talk sound. Text over 100
 * characters is split at a sentence end, a clause mark or a space, and the next part waits for the
 * Interact input; the callback runs after the last part. Interact also skips to the full part
 * while typing, and hides the box once nothing is typing. Unimportant monologues never replace a
 * running one and close themselves after their duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

public class TaskDisplayer : MonoBehaviour
{
    public GameObject taskObject;
    public TMPro.TextMeshProUGUI monologueText;
    public TMPro.TextMeshProUGUI taskText;
    public Animator taskTextAnimator;
    public float charsPerSecond = 4f;
    public float displayDuration = 8;
    public List<AudioClip> talkClips;
    
    private Coroutine currentTaskCoroutine;
    private float lastDisplayTime;
    private AudioSource audioSource;
    private int maxChars = 100;
    private string queue;
    private Action callback;
    private bool skipRequested;
    private InputSystem_Actions inputs;
    private bool isUnimportant;

    private void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.Interact.performed += ctx => skipRequested = true;
    }

    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();
    
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // A skip request while no monologue is typing or waiting closes the box, which is how a
        // finished important monologue is dismissed.
        if (skipRequested && currentTaskCoroutine == null)
        {
            skipRequested = false;
            taskObject.SetActive(false);
        }

        // Unimportant monologues close themselves once duration seconds pass after the last typed
        // letter; parts still waiting for Interact end with the box, and the callback runs.
        if (isUnimportant && Time.time - lastDisplayTime > displayDuration)
        {
            taskObject.SetActive(false);
            if (currentTaskCoroutine != null)
            {
                StopCoroutine(currentTaskCoroutine);
                currentTaskCoroutine = null;
                callback?.Invoke();
            }
        }
    }

    public void DisplayMonologue(string task, float duration = 8, System.Action callback = null, bool unImportant = false)
    {
        if (currentTaskCoroutine != null)
        {
            // A running monologue gives way to an important one but not to an unimportant one. The
            // old callback still runs, so the task line it would have shown is not lost.
            if (unImportant) return;
            
            this.callback?.Invoke();
            
            StopCoroutine(currentTaskCoroutine);
        }

        this.callback = callback;
        isUnimportant = unImportant;
        displayDuration = duration;
        taskObject.SetActive(true);
        monologueText.text = "";
        queue = "";
        // The callback is passed along so that every later part of a split text carries it.
        currentTaskCoroutine = StartCoroutine(AnimateText(task,callback));
    }

    public void DisplayTask(string task)
    {
        taskText.text = task;
        taskText.gameObject.SetActive(true);
        taskTextAnimator.SetTrigger("Slide");
    }

    public void ClearTask()
    {
        taskText.text = "";
        taskText.gameObject.SetActive(false);
    }
    

    private IEnumerator AnimateText(string text, System.Action callback = null)
    {
        if (text.Length > maxChars) 
        {
            (string currentChunk, string nextChunk) = SplitText(text, maxChars);
            queue = nextChunk;
            text = currentChunk;
        }
        
        foreach (char letter in text)
        {
            if (letter != ' ')
            {
                audioSource.pitch = Random.Range(0.8f, 1.2f);
                audioSource.PlayOneShot(talkClips[Random.Range(0, talkClips.Count)], 0.5f);
            }
            monologueText.text += letter;
            lastDisplayTime = Time.time;
            
            // The skip is checked after the letter has been added; the whole part is then shown
            // and the loop ends.
            if (skipRequested)
            {
                skipRequested = false;
                monologueText.text = text;
                break;
            }
            
            yield return new WaitForSeconds(1f / charsPerSecond);
        }

        if (!string.IsNullOrEmpty(queue))
        {
            // Waits for Interact before the next part. The flag is cleared first so that the same
            // press does not also skip the typing of that part.
            while(skipRequested == false) { yield return null; }
            skipRequested = false;
            monologueText.text = "";
            string nextChunk = queue;
            queue = "";
            // The new coroutine replaces the handle, so Update and DisplayMonologue stop the part
            // that is running, not this finished one.
            currentTaskCoroutine = StartCoroutine(AnimateText(nextChunk,callback));
        }
        else
        {
            callback?.Invoke();
            
            currentTaskCoroutine = null;
        }
    }

    private (string, string) SplitText(string text, int maxChars)
    {
        char[] endingPoints = { '.', '!', '?' };
        char[] connectionPoints = { ',', ';', ':', '-' };
        
        if (text.Length <= maxChars)
        {
            return (text, string.Empty);
        }

        int splitIndex = FindSuitableSplitIndex(text, maxChars, endingPoints);

        if (splitIndex == -1)
            splitIndex = FindSuitableSplitIndex(text, maxChars, connectionPoints);
        
        // Before a hard cut, the last resort is the last space within the first maxChars
        // characters.
        if (splitIndex == -1)
            splitIndex = text.LastIndexOf(' ', maxChars - 1);

        if (splitIndex == -1)
            splitIndex = maxChars;

        // Example: with maxChars 100 and a full stop at index 62, the first part is characters 0
        // to 62 including the stop, and the rest starts after it; both parts are trimmed.
        string firstPart = text.Substring(0, splitIndex + 1).Trim();
        string remainingPart = text.Substring(splitIndex + 1).Trim();

        return (firstPart, remainingPart);
    }
        
    private int FindSuitableSplitIndex(string text, int maxChars, char[] delimiters)
    {
        // The search runs backwards from the last character that fits, so the latest delimiter
        // wins and parts are as long as possible.
        for (int i = maxChars - 1; i >= 0; i--)
        {
            if (Array.Exists(delimiters, delimiter => text[i] == delimiter))
            {
                return i;
            }
        }
        return -1;
    }
}
