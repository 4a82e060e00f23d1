/*
 * Runs the main menu: it shows at most one of four panels at a time, and it restores the
 * post-effects and language toggles from stored settings. The level-select scroll position is kept
 * in a static property, saved when the controller is disabled and restored when it is enabled.
 * This lets the position outlast a scene reload.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour {
    [SerializeField] private GameObject LevelSelectPanel;
    [SerializeField] private GameObject SettingsPanel;
    [SerializeField] private GameObject QuitPanel;
    [SerializeField] private GameObject CreditsPanel;
    [SerializeField] private SettingsPanelController SettingsPanelController;
    [SerializeField] private Scrollbar LevelSelectScrollbar;
    [SerializeField] private Toggle EnablePostEffectsToggle;
    [SerializeField] private GameObject EnablePostEffectsTogglePlacement;
    [SerializeField] private Toggle RussianLanguageToggle;
    [SerializeField] private Toggle EnglishLanguageToggle;
    [SerializeField] private Toggle GermanLanguageToggle;

    /// <summary>
    /// Starts at 1 until the menu has been disabled at least once.
    /// </summary>
    internal static float LevelSelectScrollPosition { get; private set; } = 1;

    private void ShowOrHidePanel(GameObject panel) {
        // Pressing a panel's button again hides that panel; otherwise ShowPanel opens it and
        // closes the other three. For example, Settings pressed while Level Select is open swaps
        // the two.
        if(panel.activeSelf) {
            panel.SetActive(false);
        } else {
            ShowPanel(panel);
        }
    }

    private void ShowPanel(GameObject panel) {
        LevelSelectPanel.SetActive(panel == LevelSelectPanel);
        SettingsPanel.SetActive(panel == SettingsPanel);
        QuitPanel.SetActive(panel == QuitPanel);
        CreditsPanel.SetActive(panel == CreditsPanel);
    }

    private void SetCurrentLanguageToggle() {
        // Turns on the toggle that matches the current language and turns the others off, using
        // SetToggleValueSilent.
        LanguageManager.LanguageType currentLanguageType = LanguageManager.Instance.CurrentLanguage.LanguageType;
        GameUtil.UI.SetToggleValueSilent(RussianLanguageToggle, currentLanguageType == LanguageManager.LanguageType.Russian);
        GameUtil.UI.SetToggleValueSilent(EnglishLanguageToggle, currentLanguageType == LanguageManager.LanguageType.English);
        GameUtil.UI.SetToggleValueSilent(GermanLanguageToggle, currentLanguageType == LanguageManager.LanguageType.German);
    }

    void Awake() {
        // Runs before Start, so Start's reads from PlayerData see loaded data.
        PlayerData.Load();
    }

    void Start() {
        // Restores normal time speed for the menu.
        Time.timeScale = 1;
        LevelSelectPanel.SetActive(false);
        SettingsPanel.SetActive(false);
        QuitPanel.SetActive(false);
        CreditsPanel.SetActive(false);
        SettingsPanelController.Reset();
        // When post effects are unavailable, the whole toggle placement is hidden instead of
        // showing a setting with no effect.
        if(GraphicsQualityController.PostEffectsEnabled) {
            GameUtil.UI.SetToggleValueSilent(EnablePostEffectsToggle, PlayerData.GetPostEffectsEnabled());
        } else {
            EnablePostEffectsTogglePlacement.SetActive(false);
        }
        SetCurrentLanguageToggle();
        StartCoroutine(ConfineMouseCursor());
    }

    System.Collections.IEnumerator ConfineMouseCursor() {
        // Waits half a second in real game time before confining the cursor to the window.
        yield return new WaitForSeconds(0.5f);
        Cursor.lockState = CursorLockMode.Confined;
    }

    private void OnEnable() {
        LevelSelectScrollbar.value = LevelSelectScrollPosition;
    }

    private void OnDisable() {
        // Stores the scroll position statically, so it can be restored when the menu is shown
        // again.
        LevelSelectScrollPosition = LevelSelectScrollbar.value;
    }

    public void CampaignButtonPressed() {
        ShowOrHidePanel(LevelSelectPanel);
        // Forces a layout rebuild so the newly shown panel's contents are positioned at once.
        Canvas.ForceUpdateCanvases();
    }

    public void SettingsButtonPressed() {
        ShowOrHidePanel(SettingsPanel);
    }

    public void CreditsButtonPressed() {
        ShowOrHidePanel(CreditsPanel);
    }

    public void QuitButtonPressed() {
        ShowOrHidePanel(QuitPanel);
    }

    public void QuitConfirmYesPressed() {
        Application.Quit();
    }

    public void QuitConfirmNoPressed() {
        QuitPanel.SetActive(false);
    }

    public void OnEnablePostEffectToggle() {
        PlayerData.SetPostEffectsEnabled(EnablePostEffectsToggle.isOn);
        // The setting is saved at once, not deferred.
        PlayerData.Save();
    }

    public void OnSelectRussianLanguageToggle() {
        if(RussianLanguageToggle.isOn) {
            LanguageManager.Instance.SetCurrentLanguage(LanguageManager.LanguageType.Russian);
        }
    }

    public void OnSelectEnglishLanguageToggle() {
        if(EnglishLanguageToggle.isOn) {
            LanguageManager.Instance.SetCurrentLanguage(LanguageManager.LanguageType.English);
        }
    }

    public void OnSelectGermanLanguageToggle() {
        if(GermanLanguageToggle.isOn) {
            LanguageManager.Instance.SetCurrentLanguage(LanguageManager.LanguageType.German);
        }
    }
}
