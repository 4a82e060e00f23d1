/// <summary>
/// Settings the camera reads every frame; the settings panel sets them from the saved player data.
/// </summary>
internal static class GameGlobals
{
    internal static float CameraSpeedFactor = 1.0f;
    internal static float CameraZoomSpeedFactor = 1.0f;
}
