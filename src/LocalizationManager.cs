/*
 * Loads a CSV translation table, picks one language column, and serves lookups from a key-to-text
 * dictionary. A single instance persists across scenes, and any later copy destroys itself. Awake
 * builds the dictionary from RemoteFilesData. Calling GetDictionary again, for example with an
 * explicit language, rebuilds it and raises OnLanguageChange so subscribed texts refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}

public class LocalizationManager : MonoBehaviour
{
    public delegate void LanguageChangeHandler();
    public event LanguageChangeHandler OnLanguageChange;
    private string defaultLanguage = "English";
    private string defaultKey = "Key";
    public static LocalizationManager instance;
    private Dictionary<string, string> localizedText;
    private bool isReady = false;
    public List<string> supportedList;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            GetDictionary(RemoteFilesData.GetLanguageData());
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }
    public string GetLocalizedValue(string key)
    {
        // Returns the key itself before any table is loaded. A missing key comes back with its
        // underscores turned into spaces, so LOGIN_DESC would show as LOGIN DESC.
        string result = key;
        if (localizedText != null)
        {
            if (localizedText.ContainsKey(key))
            {
                result = localizedText[key];
            }
            else
            {
                result = key.Replace("_", " ");
            }
        }
        return result;
    }
    public bool GetIsReady()
    {
        return isReady;
    }
    public bool GetDictionary(string csvText, string langID = null)
    {
        string[,] grid = CSVReader.SplitCsvGrid(csvText, true);
        if (grid.Length > 0)
        {
            if (string.IsNullOrEmpty(langID))
            {
                langID = Configuration.GetLanguageID();
            }

            // Language order is the langID argument, then the saved setting, then the device
            // language, with plain Chinese mapped to ChineseSimplified.
            if (string.IsNullOrEmpty(langID))
            {
                if (Application.systemLanguage == SystemLanguage.Chinese)
                {
                    langID = SystemLanguage.ChineseSimplified.ToString();
                }
                else
                {
                    langID = Application.systemLanguage.ToString();
                }
            }

            string key_name = defaultKey;
            supportedList = new List<string>();
            int key_id = 0;
            int id = 0;
            // Header cells at [i, 0] list the languages. The one equal to Key sets the first index
            // of the key entries, and each nonempty header is recorded in supportedList.
            for (int i = 0; i < grid.GetUpperBound(0); i++)
            {
                string txtLang = grid[i, 0].Trim();
                if (txtLang != string.Empty)
                {
                    if (txtLang == key_name)
                    {
                        key_id = i;
                    }
                    supportedList.Add(txtLang);
                }
            }
            // An unknown language falls back to English. id is a position in supportedList and is
            // then used directly as the first grid index.
            id = supportedList.IndexOf(langID);
            if (id < 0)
            {
                id = supportedList.IndexOf(defaultLanguage);
            }
            if (key_id >= 0 && id >= 0)
            {
                localizedText = new Dictionary<string, string>();
                for (int i = 0; i < grid.GetUpperBound(1); i++)
                {
                    if (grid[key_id, i] != string.Empty)
                    {
                        // Literal backslash-n sequences in the table become real line breaks. A
                        // key repeated in the table makes Dictionary.Add throw.
                        localizedText.Add(grid[key_id, i], grid[id, i].Replace("\\n", "\n"));
                    }
                }
                isReady = true;
            }
            // Subscribers are notified whenever the grid has content, even if no dictionary was
            // built.
            if (OnLanguageChange != null)
            {
                OnLanguageChange();
            }
            return id >= 0;
        }
        return false;
    }
}
