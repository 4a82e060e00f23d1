/*
 * Base class for components that LanguageManager finds and calls UpdateLanguageChanged on after a
 * language switch.
 */
using UnityEngine;

public abstract class LanguageDependentBehaviour : MonoBehaviour
{
    public abstract void UpdateLanguageChanged();
}
