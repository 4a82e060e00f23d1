/*
 * Sets a UI element's width per language. Awake pairs the two serialized arrays by index into a
 * map and fills every remaining language with the element's starting width. ResizeElement applies
 * the current language's width whenever it differs from the last language applied. It runs on
 * enable and on each language-change notice.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguageDependentElementResizer : LanguageDependentBehaviour
{
    [SerializeField]
    private LanguageManager.LanguageType[] LanguageList;
    [SerializeField]
    private float[] WidthList;

    Dictionary<LanguageManager.LanguageType, Parameters> ParametersMap = new Dictionary<LanguageManager.LanguageType, Parameters>();
    /// <summary>
    /// Last language applied. It starts at the enum default None, so the first resize always
    /// applies.
    /// </summary>
    LanguageManager.LanguageType LanguageType;
    RectTransform RectTransform;
    internal class Parameters
    {
        internal float Width;
        internal Parameters(float Width)
        {
            this.Width = Width;
        }
    }

    /// <summary>
    /// Only the width changes; the height stays at the current rect height. For example,
    /// LanguageList {German} with WidthList {240} gives German a width of 240, and the other
    /// languages keep the original width.
    /// </summary>
    void ResizeElement()
    {
        if (RectTransform == null)
        {
            return;
        }
        if (LanguageManager.Instance.CurrentLanguage.LanguageType != LanguageType)
        {
            LanguageType = LanguageManager.Instance.CurrentLanguage.LanguageType;
            if (ParametersMap.ContainsKey(LanguageType))
            {
                var parameters = ParametersMap[LanguageType];
                RectTransform.sizeDelta = new Vector2(parameters.Width, RectTransform.rect.height);
            }
            else
            {
                Debug.LogError("No parameters for language " + LanguageType);
            }
        }
    }

    void Awake()
    {
        // If any check below fails, the map stays empty, and each later resize logs a
        // missing-parameters error.
        RectTransform = gameObject.GetComponent<RectTransform>();
        if (null == RectTransform)
        {
            Debug.LogError("Rect transform is null");
            return;
        }
        if (LanguageList == null)
        {
            Debug.LogError("Language list is null");
            return;
        }
        if (WidthList == null)
        {
            Debug.LogError("Width list is null");
            return;
        }
        if (LanguageList.Length != WidthList.Length)
        {
            Debug.LogError("Language list length and Width list length are not equal");
            return;
        }
        for (int i = 0; i != LanguageList.Length; ++i)
        {
            // A language listed twice makes Add throw.
            ParametersMap.Add(LanguageList[i], new Parameters(WidthList[i]));
        }

        // complete for all languages
        foreach (var lt in LanguageManager.Languages)
        {
            if (!ParametersMap.ContainsKey(lt))
            {
                // The fallback width is the rect's width at Awake time, so unlisted languages keep
                // the layout's original width.
                ParametersMap.Add(lt, new Parameters(RectTransform.rect.width));
            }
        }
    }

    public override void UpdateLanguageChanged()
    {
        ResizeElement();
    }

    void OnEnable()
    {
        ResizeElement();
    }
}
