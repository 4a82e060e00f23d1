/*
 * Compile-time build flags and two platform hooks whose bodies are empty.
 */
using UnityEngine;

internal static class Platform
{
    internal const bool DevelopmentVersion = false;
    internal const bool ReleaseVersion = true;

    internal static void ToggleCanvasVisibility(Canvas canvas)
    {
    }

    internal static void ChangeLanguage()
    {
    }
}
