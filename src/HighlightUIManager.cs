/*
 * Maps UI elements to highlight prefabs. On request, it instantiates the prefab as a child of the
 * element, unless a UIHighlight is already among the element's children.
 */
using System.Collections.Generic;
using UnityEngine;

class HighlightUIManager
{
    Dictionary<GameObject, GameObject> UIElementHighlightDictionary = new Dictionary<GameObject, GameObject>();

    internal void Add(GameObject element, GameObject prefab)
    {
        // Dictionary.Add throws if the same element is registered twice.
        UIElementHighlightDictionary.Add(element, prefab);
    }

    internal void Highlight(GameObject element)
    {
        if (!UIElementHighlightDictionary.ContainsKey(element))
        {
            Debug.LogError("Failed to highlight object: '" + element + "'. No prefab is found.");
            return;
        }
        UIHighlight highlightObject = element.GetComponentInChildren<UIHighlight>();
        // This check keeps repeated Highlight calls from stacking duplicate highlight objects.
        if (null == highlightObject)
        {
            Object.Instantiate(UIElementHighlightDictionary[element], element.transform);
        }
    }
}
