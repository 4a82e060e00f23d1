/*
 * Binds three sliders to the music volume and camera speed settings. Each slider callback applies
 * its value at once and stores it in PlayerData, and the data is saved only when the panel is
 * disabled after a change. Reset loads the stored values back into the sliders and sets the camera
 * globals from them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelController : MonoBehaviour
{
    // Defined in Unity Editor
    [SerializeField] private Slider MusicVolumeSlider = null;
    [SerializeField] private Slider CameraSpeedSlider = null;
    [SerializeField] private Slider CameraZoomSpeedSlider = null;

    private bool HasUnsavedChanges = false;

    internal void Reset()
    {
        MusicVolumeSlider.value = PlayerData.GetMusicVolume();
        CameraSpeedSlider.value = PlayerData.GetCameraSpeedFactor();
        GameGlobals.CameraSpeedFactor = CameraSpeedSlider.value;
        CameraZoomSpeedSlider.value = PlayerData.GetCameraZoomSpeedFactor();
        GameGlobals.CameraZoomSpeedFactor = CameraZoomSpeedSlider.value;
    }

    void Update()
    {

    }

    private void OnDisable()
    {
        if (HasUnsavedChanges)
        {
            // Is disabled and has unsaved changes. Save.
            PlayerData.Save();
            // Cleared after saving, so a later disable with no new slider change does not save
            // again.
            HasUnsavedChanges = false;
        }
    }

    public void OnSettingsMusicVolumeChanged()
    {
        MusicManager.Instance.MaxMusicVolume = MusicVolumeSlider.value;
        PlayerData.SetMusicVolume(MusicManager.Instance.MaxMusicVolume);
        HasUnsavedChanges = true;
    }

    public void OnSettingsCameraSpeedChanged()
    {
        GameGlobals.CameraSpeedFactor = CameraSpeedSlider.value;
        PlayerData.SetCameraSpeedFactor(GameGlobals.CameraSpeedFactor);
        HasUnsavedChanges = true;
    }

    public void OnSettingsCameraZoomSpeedChanged()
    {
        GameGlobals.CameraZoomSpeedFactor = CameraZoomSpeedSlider.value;
        PlayerData.SetCameraZoomSpeedFactor(GameGlobals.CameraZoomSpeedFactor);
        HasUnsavedChanges = true;
    }
}
