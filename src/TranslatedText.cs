using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TranslatedText : MonoBehaviour
{
    public string key;
    /// <summary>
    /// Static registry so a language change can refresh every label, including inactive ones.
    /// </summary>
    private static List<TranslatedText> instances;
    
    TMP_Text text;
    
    bool isInitialized;

    private void Start()
    {
        // Both Start and OnEnable may run first; the flag makes sure registration happens once.
        if (!isInitialized) init();
    }
    
    void init()
    {
        isInitialized = true;
        if (instances == null) instances = new List<TranslatedText>();
        instances.Add(this);
        
        text = GetComponent<TMP_Text>();
        if (text == null)
        {
            Debug.LogError("TranslatedText component requires a TextMeshProUGUI component.");
            return;
        }

        // An empty key falls back to the label's editor text, which then serves as the key.
        if (key == null || key == "") key = text.text;
    }
    
    private void OnEnable()
    {
        if (!isInitialized) init();
        
        // A label enabled before the translation table has loaded gets its text from the refresh
        // that follows the loading.
        if (TranslationHelper.Instance != null) setText();
    }

    // A destroyed label, for example with its scene, leaves the registry.
    private void OnDestroy() => instances?.Remove(this);

    public static void RefreshAll()
    {
        if (instances == null || instances.Count == 0) return;

        foreach (var instance in instances)
        {
            instance.setText();
        }
    }
    
    private void setText()
    {
        // Missing keys appear as "[missing:key]" instead of throwing.
        text.text = TranslationHelper.Instance.Get(key);
    }
}
