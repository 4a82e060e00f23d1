/*
 * Loads per-language key=value text assets, keeps a current language and translates keys through
 * it. One instance persists across scenes, set up either in Awake or lazily through Instance. On
 * setup it registers the three languages, picks one from saved player data or the system language,
 * and saves that choice. Each Language parses its assets only on its first lookup. Switching
 * language saves the choice and notifies every LanguageDependentBehaviour found in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageManager : MonoBehaviour
{
    [SerializeField]
    TextAsset[] RussianTexts;
    [SerializeField]
    TextAsset[] EnglishTexts;
    [SerializeField]
    TextAsset[] GermanTexts;
        
    internal enum LanguageType
    {
        None,
        Russian,
        English,
        German   
    }

    /// <summary>
    /// The selectable languages, which exclude None. Other components loop over this list to fill
    /// defaults for every language.
    /// </summary>
    internal static LanguageType[] Languages = { LanguageType.Russian, LanguageType.English, LanguageType.German };

    internal Language CurrentLanguage
    {
        get;
        private set;
    }
    
    internal const string InvalidString = "";

    /// <summary>
    /// Lazy translation holder. Its cached language starts at None, so the first Get always
    /// translates, and later calls retranslate only after the current language changes.
    /// </summary>
    internal class String
    {
        string Translation;
        LanguageType LanguageType;

        internal String(string key)
        {
            Key = key;
        }

        internal string Key { get; private set; }

        internal string Get()
        {
            if (LanguageType != LanguageManager.Instance.CurrentLanguage.LanguageType)
            {
                Translation = LanguageManager.Translate(Key);
                LanguageType = LanguageManager.Instance.CurrentLanguage.LanguageType;
            }
            return Translation;
        }

        public override string ToString()
        {
            return Get();
        }
    }

    internal class Language
    {
        TextAsset[] TextAssets;
        bool Loaded;
        Dictionary<string, string> Dictionary = new Dictionary<string, string>();

        internal Language(TextAsset[] textAssets, LanguageType lt)
        {
            TextAssets = textAssets;
            LanguageType = lt;
        }

        internal LanguageType LanguageType { get; private set; }

        /// <summary>
        /// Each non-empty line must contain exactly one '='. For example, "title=Hello" maps
        /// "title" to the processed "Hello", while "a=b=c" or a line with no '=' is logged and
        /// skipped.
        /// </summary>
        void Load(TextAsset asset)
        {
            string[] lines = asset.text.Split('\n');
            foreach (var l in lines)
            {
                if (l.Length < 1)
                {
                    continue;
                }
                string[] key_value = l.Split('=');
                if (key_value.Length == 2)
                {
                    // A key repeated across assets takes the later value.
                    Dictionary[key_value[0]] = Algorithms.MakeStringMultiLine(key_value[1]);
                }
                else
                {
                    Debug.LogError("Error while parsing file '" + asset.name + "'. Bad line'" + l + "'");
                }
            }
        }

        /// <summary>
        /// Assets load in array order, so a key in a later asset overrides the same key in an
        /// earlier one.
        /// </summary>
        void Load()
        {
            foreach (var asset in TextAssets)
            {
                Load(asset);
            }
            Loaded = true;
        }

        /// <summary>
        /// A missing key logs an error and yields an empty string rather than the key itself.
        /// </summary>
        internal string Translate(string key)
        {
            if (!Loaded)
            {
                Load();
            }
            if (Dictionary.ContainsKey(key))
            {
                return Dictionary[key];
            }

            Debug.LogError("Failed to translate key '" + key + "'. For language " + LanguageType);
            return string.Empty;
        }

        internal int KeyCount()
        {
            if (!Loaded)
            {
                Load();
            }
            return Dictionary.Count;
        }
    }

    Dictionary<LanguageType, Language> LanguageBase = new Dictionary<LanguageType, Language>();
    static LanguageManager _instance;
    /// <summary>
    /// Lazy path for callers that run before any Awake. It needs a LanguageManager in a loaded
    /// scene, makes that object persist, and registers the languages.
    /// </summary>
    public static LanguageManager Instance { get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LanguageManager>();
                DontDestroyOnLoad(_instance.gameObject);
                _instance.LoadLanguages();
            }
            return _instance;
        } }

    /// <summary>
    /// If Instance ran first, _instance already equals this, so neither branch runs and languages
    /// are not registered twice. Any other copy, such as one in a newly loaded scene, destroys its
    /// own game object.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
            LoadLanguages();
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    internal static string Translate(string key)
    {
        return Instance.CurrentLanguage.Translate(key);
    }

    void UpdateVisibleMultiLanguageTexts()
    {        
        LanguageDependentBehaviour[] objectsToUpdate = FindObjectsOfType<LanguageDependentBehaviour>();
        foreach (var obj in objectsToUpdate)
        {
            obj.UpdateLanguageChanged();
        }
    }
    
    /// <summary>
    /// Rejects None and repeats, so each language is registered at most once per instance.
    /// </summary>
    void LoadLanaguage(LanguageType lt, TextAsset[] assets)
    {
        if (lt == LanguageType.None)
        {
            Debug.LogError("Impossible to load text for language " + lt);
            return;
        }
        if (LanguageBase.ContainsKey(lt))
        {
            Debug.LogError("Failed to load language " + lt + ". Language already loaded");
            return;
        }
        LanguageBase.Add(lt, new Language(assets, lt));
    }

    /// <summary>
    /// The current language is switched and saved before dependents refresh, so their Translate
    /// calls read the new language. Choosing the language already in use returns early without
    /// notifying anyone.
    /// </summary>
    internal void SetCurrentLanguage(LanguageType lt)
    {
        if (lt == CurrentLanguage.LanguageType)
        {
            return;
        }
        if (lt == LanguageType.None)
        {
            Debug.LogError("Failed to set language to " + lt);
            return;
        }
        if (!LanguageBase.ContainsKey(lt))
        {
            Debug.LogError("Trying to set language " + lt + " but it is not in language base");
            return;
        }

        CurrentLanguage = LanguageBase[lt];
        SaveCurrentLanguage();

        UpdateVisibleMultiLanguageTexts();
    }

    void SaveCurrentLanguage()
    {
        PlayerData.Set("Language", CurrentLanguage.LanguageType.ToString());
        PlayerData.Save();
    }

    /// <summary>
    /// Must run before any Translate call, because CurrentLanguage stays null until
    /// SelectSuitableLanguage sets it.
    /// </summary>
    internal void LoadLanguages()
    {
        LoadLanaguage(LanguageType.Russian, RussianTexts);
        LoadLanaguage(LanguageType.English, EnglishTexts);
        LoadLanaguage(LanguageType.German, GermanTexts);
        SelectSuitableLanguage();
        SaveCurrentLanguage();
    }

    /// <summary>
    /// Compares the saved string with enum names. For example, "German" returns German, and an
    /// absent or unknown value returns None.
    /// </summary>
    LanguageType GetPlayerDataLanguage()
    {
        if (PlayerData.HasKey("Language"))
        {
            var savedLanguage = PlayerData.GetString("Language", string.Empty);
            foreach (var l in Languages)
            {
                if (savedLanguage == l.ToString())
                {
                    return l;
                }
            }
        }
        return LanguageType.None;
    }

    /// <summary>
    /// Any system language other than these three falls back to English.
    /// </summary>
    LanguageType GetSystemLanguage()
    {
        if (Application.systemLanguage == SystemLanguage.English)
        {
            return LanguageType.English;
        }
        else if (Application.systemLanguage == SystemLanguage.Russian)
        {
            return LanguageType.Russian;
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            return LanguageType.German;
        }
        return LanguageType.English;
    }

    void SelectSuitableLanguage()
    {
        // A saved choice takes priority over the system language.
        var l = GetPlayerDataLanguage();
        if (l == LanguageType.None)
        {
            l = GetSystemLanguage();
        }
        if (l == LanguageType.None)
        {
            CurrentLanguage = LanguageBase[LanguageType.English];
        }
        else
        {
            CurrentLanguage = LanguageBase[l];
        }
    }

    void Update()
    {
        Platform.ChangeLanguage();
    }
}
