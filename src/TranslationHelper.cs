/*
 * Keeps one persistent instance that loads a semicolon-separated table from Resources at startup
 * and returns texts by key and language. The first row lists language codes after a key column,
 * and each later row gives a key and its text for each language. Get looks in the current
 * language, falls back to the German column, and otherwise returns a marker text naming the key.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TranslationHelper : MonoBehaviour
{
    public static TranslationHelper Instance;

    private Dictionary<string, Dictionary<string, string>> _localizedTexts = new Dictionary<string, Dictionary<string, string>>();
    private string _currentLanguage = "en";

    [SerializeField] private string csvFileName = "localization";

    private void Awake()
    {
        // A later copy, for example from reloading a scene that holds one, destroys itself, so
        // Instance and the loaded table stay those of the first copy.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadCSV();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetLanguage(string languageCode)
    {
        // Codes are lower-cased like the headers, so "EN" matches a column headed "en".
        _currentLanguage = languageCode.ToLower();
    }

    public string Get(string key)
    {
        if (_localizedTexts.TryGetValue(key, out var translations))
        {
            if (translations.TryGetValue(_currentLanguage, out var translation))
                return translation;

            if (translations.TryGetValue("de", out var fallback))
                return fallback;
        }

        return "[missing:" + key + "]";
    }
    
    private void LoadCSV()
    {
        _localizedTexts.Clear();

        TextAsset file = Resources.Load<TextAsset>(csvFileName);
        if (file == null)
        {
            Debug.LogError("Localization CSV '" + csvFileName + "' not found in Resources.");
            return;
        }

        using (StringReader reader = new StringReader(file.text))
        {
            char[] delimiter = new[] { ';' };

            string headerLine = reader.ReadLine();
            if (headerLine == null) return;

            // The range [1..] drops the key column's header, so a header "key;en;de" gives en and
            // de.
            List<string> languageHeaders = new List<string>(headerLine.Split(delimiter)[1..]);

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                string[] columns = line.Split(delimiter);
                if (columns.Length < 2) continue;

                string key = columns[0];
                var langDict = new Dictionary<string, string>();

                // Example: the row "hello;Hello;Hallo" maps en to Hello and de to Hallo. Columns
                // beyond the headers are ignored, and a short row leaves out the languages it
                // lacks.
                for (int i = 1; i < columns.Length && i <= languageHeaders.Count; i++)
                {
                    langDict[languageHeaders[i - 1].ToLower()] = columns[i];
                }

                _localizedTexts[key] = langDict;
            }
        }

        Debug.Log("Localization loaded. Entries: " + _localizedTexts.Count);
        // Labels enabled before loading finished get their text here.
        TranslatedText.RefreshAll();
        
        foreach (var dic in _localizedTexts)
        {
            Debug.Log(dic.Key);
            foreach (var kv in dic.Value)
            {
                Debug.Log(kv.Key + ": " + kv.Value);
            }
        }
    }
}
