/*
 * Picks a video clip for the current language. Awake pairs the language and clip arrays by index
 * into a map, then gives every unlisted language the first clip. GetVideoClip looks up the current
 * language each time it is called.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections.Generic;

public class LocalizedVideoClip : MonoBehaviour
{
    [SerializeField]
    private string LocalizedNameKey;
    
    [SerializeField]
    private LanguageManager.LanguageType[] LanguageArray;
    
    [SerializeField]
    private VideoClip[] VideoClipArray;

    Dictionary<LanguageManager.LanguageType, VideoClip>
        ClipMap = new Dictionary<LanguageManager.LanguageType, VideoClip>();

    internal string NameKey { get { return LocalizedNameKey; } }

    // Use this for initialization
    void Awake()
    {
        // If any check below fails, the map stays empty, and every lookup logs an error and
        // returns null.
        if (LanguageArray == null)
        {
            Debug.LogError("LanguageArray is null");
            return;
        }
        if (VideoClipArray == null)
        {
            Debug.LogError("VideoClipArray is null");
            return;
        }
        if (LanguageArray.Length != VideoClipArray.Length)
        {
            Debug.LogError("LanguageArray.Length != VideoClipArray.Length");
            return;
        }
        for (int i = 0; i != LanguageArray.Length; ++i)
        {
            // A language listed twice makes Add throw.
            ClipMap.Add(LanguageArray[i], VideoClipArray[i]);
        }

        // complete for all languages
        foreach (var lt in LanguageManager.Languages)
        {
            if (!ClipMap.ContainsKey(lt))
            {
                // For example, arrays {English} and {clipA} give clipA for Russian and German as
                // well.
                ClipMap.Add(lt, VideoClipArray[0]);
            }
        }
    }

    internal VideoClip GetVideoClip()
    {
        // Reading the language on each call means a language switch takes effect on the next call
        // without any notification.
        var languageType = LanguageManager.Instance.CurrentLanguage.LanguageType;
        if (!ClipMap.ContainsKey(languageType))
        {
            Debug.LogError("No VideoClip for language '" + languageType + "' in '" + gameObject.name + "'");
            return null;
        }
        return ClipMap[languageType];
    }
}
