/*
 * Keeps the Text on this object showing the localized string for key. It fills the text once in
 * Awake and again on each OnLanguageChange, and the stored delegate lets OnDestroy unsubscribe the
 * exact handler it added.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LocalizedText : MonoBehaviour
{
    public string key;
    Text text;
    LocalizationManager.LanguageChangeHandler handler;

    void Awake()
    {
        // Expects a Text component on the same GameObject.
        text = GetComponent<Text>();
        if (LocalizationManager.instance != null)
        {
            Subscribe(LocalizationManager.instance);
            LanguageHasChanged();
        }
    }

    void LanguageHasChanged()
    {
        text.text = LocalizationManager.instance.GetLocalizedValue(key);
    }

    public void Subscribe(LocalizationManager localizationManager)
    {
        handler = () => LanguageHasChanged();
        localizationManager.OnLanguageChange += handler;
    }

    void OnDestroy()
    {
        if (LocalizationManager.instance != null)
        {
            LocalizationManager.instance.OnLanguageChange -= handler;
        }
    }
}
