/*
 * Shows the translation of a key in the sibling Text component and retranslates when the language
 * changes. SetKey swaps the key and forces a refresh. SetText writes literal text and disables the
 * component, which stays disabled until SetKey enables it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiLanguageText : LanguageDependentBehaviour
{
    [SerializeField]
    string Key;

    /// <summary>
    /// Language of the text now shown. None, the default, forces a translation on the next update.
    /// </summary>
    LanguageManager.LanguageType LanguageType;
    Text Text;

    internal void UpdateTranslation(bool forceUpdate)
    {        
        if (Text != null)
        {
            // forceUpdate covers a new key while the language is unchanged.
            if (LanguageManager.Instance.CurrentLanguage.LanguageType != LanguageType || forceUpdate)
            {
                Text.text = LanguageManager.Translate(Key);
                LanguageType = LanguageManager.Instance.CurrentLanguage.LanguageType;
            }
        }
    }

    internal void SetKey(string key)
    {
        Key = key;
        UpdateTranslation(true);
        // Enabling runs OnEnable, which finds the Text if it was not yet fetched and translates
        // once it has it.
        if (!enabled)
        {
            enabled = true;
        }
    }
    internal void SetText(string text)
    {
        if (Text != null)
        {
            Text.text = text;
        }
        else
        {
            Debug.LogError("No Text component in gameObject " + gameObject.name);
        }
        // Resetting to None makes the next update retranslate whatever the current language is.
        LanguageType = LanguageManager.LanguageType.None;
        // we don't want to update text 
        enabled = false;
    }

    void OnEnable()
    {
        if (Text == null)
        {
            // The Text component is looked up lazily, on the first enable.
            Text = gameObject.GetComponent<Text>();
            if (Text == null)
            {
                Debug.LogError("Failed to get Text component from gameObject " + gameObject.name);
                return;
            }
        }

        UpdateTranslation(false);
    }

    public override void UpdateLanguageChanged()
    {   
        UpdateTranslation(false);
    }
}
