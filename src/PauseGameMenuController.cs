/*
 * Pause menu with resume, settings, reload and quit-to-menu buttons; reload and quit each open a
 * yes/no confirmation panel. While a confirmation panel is open, all four main buttons are
 * disabled. While settings are open, the other three are disabled but the settings button stays
 * usable so it can close them. Button labels are faded to match each button's normal or disabled
 * alpha, and OnEnable resets to no open panels and fully opaque labels each time the menu is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseGameMenuController : MonoBehaviour {

    [SerializeField]
    private GameObject ConfirmQuiteToMenuPanel;
    [SerializeField]
    private GameObject ConfirmReloadPanel;

    [SerializeField]
    private Button ReloadButton;
    [SerializeField]
    private Button ResumeButton, SettingsButton, QuiteToMenuButton;
    [SerializeField]
    private Text ReloadButtonText, ResumeButtonText, SettingsButtonText, QuiteToMenuButtonText;

    [SerializeField]
    private MultiLanguageText SettingsButtonMLText;
    [SerializeField]
    private SettingsPanelController SettingsPanelController;

    public void OnSettingsButtonClicked()
    {
        // Reads the state before toggling: if settings were open the buttons are enabled again,
        // and if they were closed the buttons are disabled. The settings button is excluded so it
        // can toggle settings back.
        SetButtonsInteractable(SettingsPanelController.gameObject.activeSelf, false);
        SettingsPanelController.gameObject.SetActive(!SettingsPanelController.gameObject.activeSelf);
        UpdateSettingsButtonText();
    }

    public void OnReloadButtonClicked()
    {
        ShowReloadPanel(true);
        // Settings are closed so that only the confirmation panel is visible.
        SettingsPanelController.gameObject.SetActive(false);
    }

    public void OnReloadYesButtonClicked()
    {
        Game.mGameRoot.OnReloadLevelButtonClick();
    }

    public void OnReloadNoButtonClicked()
    {
        ShowReloadPanel(false);
    }

    public void OnQuitToMenuButtonClicked()
    {
        ShowQuitToMenuPanel(true);
        SettingsPanelController.gameObject.SetActive(false);
    }

    public void OnQuitToMenuYesButtonClicked()
    {
        Game.mGameRoot.OnQuitToMainMenuButtonClick();
    }

    public void OnQuitToMenuNoButtonClicked()
    {
        ShowQuitToMenuPanel(false);
    }

    
    private void ShowReloadPanel(bool visible)
    {
        ConfirmReloadPanel.SetActive(visible);
        // Includes the settings button, so nothing on the main menu can be clicked behind the
        // confirmation.
        SetButtonsInteractable(!visible, true);
    }

    private void ShowQuitToMenuPanel(bool visible)
    {
        ConfirmQuiteToMenuPanel.SetActive(visible);
        SetButtonsInteractable(!visible, true);
    }

    private void SetButtonsInteractable(bool interactable, bool includeSettings)
    {
        SetButtonIntaractable(ResumeButton, ResumeButtonText, interactable);
        SetButtonIntaractable(QuiteToMenuButton, QuiteToMenuButtonText, interactable);
        SetButtonIntaractable(ReloadButton, ReloadButtonText, interactable);
        if (includeSettings)
        {
            SetButtonIntaractable(SettingsButton, SettingsButtonText, interactable);
        }
    }

    private void SetButtonIntaractable(Button button, Text text, bool interactable)
    {
        button.interactable = interactable;
        if (interactable)
        {
            // Matches the label's alpha to the button's tint alpha over the same fade duration.
            // The last argument makes the fade ignore the time scale, so it animates while the
            // game is paused.
            text.CrossFadeAlpha(button.colors.normalColor.a, button.colors.fadeDuration, true);
        }
        else
        {
            text.CrossFadeAlpha(button.colors.disabledColor.a, button.colors.fadeDuration, true);
        }
    }

    private void UpdateSettingsButtonText()
    {
        if (SettingsPanelController.gameObject.activeSelf)
        {
            SettingsButtonMLText.SetKey(TextMessages.Other.CloseSettings.Key);
        }
        else
        {
            SettingsButtonMLText.SetKey(TextMessages.Other.Settings.Key);
        }
    }

    private void OnEnable()
    {
        ShowReloadPanel(false);
        ShowQuitToMenuPanel(false);
        SettingsPanelController.gameObject.SetActive(false);
        SettingsPanelController.Reset();

        // A zero duration snaps the labels back to full opacity, undoing any fade left from the
        // previous showing.
        ReloadButtonText.CrossFadeAlpha(1.0f, 0.0f, true);
        ResumeButtonText.CrossFadeAlpha(1.0f, 0.0f, true);
        SettingsButtonText.CrossFadeAlpha(1.0f, 0.0f, true);
        QuiteToMenuButtonText.CrossFadeAlpha(1.0f, 0.0f, true);

        UpdateSettingsButtonText();
    }
}
