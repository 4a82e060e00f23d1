/*
 * Runs the game-mode information panel, which pauses the game while shown. It offers four views:
 * description, objectives, controls and a cycling list of tips. SetGameMode chooses localized name
 * and description keys for the mode type and loads the player's stored show-again flag into
 * NeedShow; the toggle writes that flag back and saves it. Two inspector arrays, paired by index,
 * map UI elements to overlay help objects. Each help object mirrors its element's active state,
 * and this sync runs whenever the panel is enabled. The Show…UI methods switch which group of
 * child views is visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameModeInfoPanelController : MonoBehaviour {

    [SerializeField]
    MultiLanguageText GameModeNameLabel;

    [SerializeField]
    MultiLanguageText GameModeDescriptionText;

    [SerializeField]
    Toggle DontShowAgainToggle;

    [SerializeField]
    GameObject TipsPanel;
    [SerializeField]
    MultiLanguageText TipText;
    [SerializeField]
    Text TipNumberText;

    [SerializeField]
    GameObject ControlsDescriptionsText;

    [SerializeField]
    GameObject ControlsKeysText;

    [SerializeField]
    GameObject[] UIElementsWithOverlayHelp;

    [SerializeField]
    GameObject[] OvelayHelpObjects;

    /// <summary>
    /// Filled by InitOverlayHelpObject. The key is a UI element and the value is the help object
    /// shown or hidden with it.
    /// </summary>
    IDictionary<GameObject, GameObject> OverlayHelpObjectMap = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Records that this panel did the pausing, so OnDisable undoes only that pause and leaves a
    /// pause set elsewhere in place.
    /// </summary>
    bool ResumeWhenDisabled;
    Type GameModeType;

    /// <summary>
    /// -1 means no tip has been shown yet; the first visit to the tips view then picks a random
    /// tip.
    /// </summary>
    int TipNumber = -1;

    private void InitOverlayHelpObject() {
        if (UIElementsWithOverlayHelp == null) {
            Debug.LogError("UIElementsWithOverlayHelp array is null");
            return;
        }
        if (OvelayHelpObjects == null) {
            Debug.LogError("OvelayHelpObjects array is null");
            return;
        }
        // The arrays are paired by index, so a length mismatch drops the whole mapping instead of
        // pairing the wrong elements.
        if (UIElementsWithOverlayHelp.Length != OvelayHelpObjects.Length) {
            Debug.LogError("UIElementsWithOverlayHelp.Length no equalt to OvelayHelpObjects.Length");
            return;
        }
        for (int i = 0; i != UIElementsWithOverlayHelp.Length; i++) {
            // A pair with a null entry is skipped, but the rest are still mapped. A repeated UI
            // element keeps its first help object.
            if (null == UIElementsWithOverlayHelp[i] || OvelayHelpObjects[i] == null) {
                Debug.LogError("UIElementsWithOverlayHelp or OvelayHelpObjects array contain null elements");
                continue;
            }

            if (!OverlayHelpObjectMap.ContainsKey(UIElementsWithOverlayHelp[i])) {
                OverlayHelpObjectMap.Add(UIElementsWithOverlayHelp[i], OvelayHelpObjects[i]);
            }
        }
        // Syncs right away so the help objects match their elements as soon as the map exists.
        UpdateOverlayHelpObjects();
    }

    private void UpdateOverlayHelpObjects() {
        // A help object is shown exactly when its own element is active; activeSelf ignores the
        // parents' state.
        foreach (GameObject uiElement in UIElementsWithOverlayHelp) {
            if (uiElement != null && OverlayHelpObjectMap.ContainsKey(uiElement)) {
                OverlayHelpObjectMap[uiElement].SetActive(uiElement.activeSelf);
            }
        }
    }

    internal bool NeedShow { get; private set; }

    void ShowNextTip() {
        // Wraps forward. With 10 tips, index 9 goes to 0, and the unset -1 also goes to 0.
        TipNumber = (TipNumber + 1) % TextMessages.Tips.Count();
        UpdateTipView();
    }

    void ShowPreviousTip() {
        // Wraps backward, so going back from index 0 of 10 tips lands on 9.
        TipNumber--;
        if (TipNumber < 0) {
            TipNumber = TextMessages.Tips.Count() - 1;
        }
        UpdateTipView();
    }

    void ShowRandomTip() {
        // Next(n) returns a value from 0 to n-1, so the index is always valid.
        TipNumber = MathUtil.Random.Next(TextMessages.Tips.Count());
        UpdateTipView();
    }

    void UpdateTipView() {
        // Nothing is shown until a tip index has been chosen.
        if (TipNumber == -1) {
            return;
        }

        TipText.SetKey(TextMessages.Tips.GetTipKey(TipNumber));
        // The label is 1-based. Index 2 of 10 tips reads as the localized "Tip 3 of 10".
        TipNumberText.text = TextMessages.Tips.Tip.Get() + ' ' + (TipNumber + 1) + ' ' + TextMessages.Tips.Of.Get() + ' ' + TextMessages.Tips.Count();
    }

    internal void SetGameMode(Type gameModeType) {
        GameModeType = gameModeType;
        // NeedShow comes from player data stored per mode type.
        NeedShow = PlayerData.GetNeedShowGameModeInfo(GameModeType);
        UpdateGameModeName();
        UpdateGameModeDescription();
    }

    void UpdateGameModeName() {
        // An unknown mode type leaves the name unchanged here; UpdateGameModeDescription clears
        // both texts in that case.
        if (GameModeType == typeof(GameModeDefault)) {
            GameModeNameLabel.SetKey(TextMessages.GameModes.CampaignName.Key);
        }
        else if (GameModeType == typeof(GameModeSurvival)) {
            GameModeNameLabel.SetKey(TextMessages.GameModes.SurvivalName.Key);
        }
        else if (GameModeType == typeof(GameModeEvacuation)) {
            GameModeNameLabel.SetKey(TextMessages.GameModes.EvacuationName.Key);
        }
        else if (GameModeType == typeof(GameModeRelax)) {
            GameModeNameLabel.SetKey(TextMessages.GameModes.RelaxName.Key);
        }
    }

    void UpdateGameModeDescription() {
        if (GameModeType == typeof(GameModeDefault)) {
            GameModeDescriptionText.SetKey(TextMessages.GameModes.CampaignDescription.Key);
        }
        else if (GameModeType == typeof(GameModeSurvival)) {
            GameModeDescriptionText.SetKey(TextMessages.GameModes.SurvivalDescription.Key);
        }
        else if (GameModeType == typeof(GameModeEvacuation)) {
            GameModeDescriptionText.SetKey(TextMessages.GameModes.EvacuationDescription.Key);
        }
        else if (GameModeType == typeof(GameModeRelax)) {
            GameModeDescriptionText.SetKey(TextMessages.GameModes.RelaxDescription.Key);
        }
        else {
            Debug.LogError("Failed to update game mode description. Unknown game mode: " + GameModeType);
            GameModeNameLabel.SetText(string.Empty);
            GameModeDescriptionText.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Builds the objectives from the running mode's parameters, writing into the same field as the
    /// description. If Game.CurrentGameMode is not of the expected class, the cast gives null and
    /// the text stays as it was.
    /// </summary>
    void UpdateGameModeObjectives() {
        if (GameModeType == typeof(GameModeDefault)) {
            GameModeDefault gm = Game.CurrentGameMode as GameModeDefault;
            if (null != gm) {
                GameModeDescriptionText.SetText(TextMessages.GameModes.CampaignObjectivesMain + "\n"
                    + TextMessages.GameModes.CampaignObjectivesPassengers + gm.Parameters.PassengerCount + "\n"
                    + TextMessages.GameModes.CampaignObjectivesCargo + gm.Parameters.TotalCargoCount + "\n"
                    + TextMessages.GameModes.CampaignObjectivesTime + gm.Parameters.MaxGameTime);
            }
        }
        else if (GameModeType == typeof(GameModeSurvival)) {
            GameModeSurvival gm = Game.CurrentGameMode as GameModeSurvival;
            if (null != gm) {
                GameModeDescriptionText.SetText(TextMessages.GameModes.SurvivalObjectives + "\n"
                                              + TextMessages.GameModes.SurvivalObjectivesMaxQueue + gm.Parameters.MaxQueueLength);
            }
        }
        else if (GameModeType == typeof(GameModeEvacuation)) {
            GameModeEvacuation gm = Game.CurrentGameMode as GameModeEvacuation;
            if (null != gm) {
                GameModeDescriptionText.SetText(TextMessages.GameModes.EvacuationObjectivesMain + "\n"
                                              + TextMessages.GameModes.EvacuationObjectivesPassengers + gm.Parameters.PassengersToEvacuate + "\n"
                                              + TextMessages.GameModes.EvacuationObjectivesTime + gm.Parameters.MaxEvacuationTimeMinutes);
            }
        }
        else if (GameModeType == typeof(GameModeRelax)) {
            // Relax mode has fixed localized objectives instead of parameter values.
            GameModeDescriptionText.SetKey(TextMessages.GameModes.RelaxObjectives.Key);
        }
    }

    void Start() {
        // Unity calls Start after the first OnEnable, so the map is still empty during that first
        // UpdateOverlayHelpObjects. The help objects are first synced when InitOverlayHelpObject
        // runs below.
        NeedShow = false;
        ShowInformationUI();
        InitOverlayHelpObject();
    }

    void Update() {
    }

    void OnEnable() {
        // Showing the panel clears NeedShow.
        NeedShow = false;
        // Pauses only if the game is not already paused, and remembers doing so for OnDisable.
        if (!Game.Paused) {
            ResumeWhenDisabled = true;
            Game.Paused = true;
        }
        // GameModeType stays null until SetGameMode is called.
        if (GameModeType != null) {
            // The toggle shows the inverse of the stored flag: checked means "don't show again".
            GameUtil.UI.SetToggleValueSilent(DontShowAgainToggle, !PlayerData.GetNeedShowGameModeInfo(GameModeType));
        }
        UpdateOverlayHelpObjects();
    }

    void OnDisable() {
        if (ResumeWhenDisabled) {
            ResumeWhenDisabled = false;
            Game.Paused = false;
        }
    }

    public void OnDescriptionButtonPressed() {
        // Switching views and re-applying the description key restores the description after
        // objectives text has overwritten the same field.
        ShowInformationUI();
        UpdateGameModeDescription();
    }

    public void OnObjectivesButtonPressed() {
        ShowInformationUI();
        UpdateGameModeObjectives();
    }

    public void OnControlsButtonPressed() {
        ShowControlsUI();
    }

    public void OnTipsButtonPressed() {
        ShowTipsUI();
        // The first visit shows a random tip; later visits show the last one viewed.
        if (TipNumber == -1) {
            ShowRandomTip();
        }
        else {
            UpdateTipView();
        }
    }

    public void OnRandomTipButtonPressed() {
        ShowRandomTip();
    }

    public void OnPreviousTipButtonPressed() {
        ShowPreviousTip();
    }

    public void OnNextTipButtonPressed() {
        ShowNextTip();
    }

    void ShowTipsUI() {
        TipsPanel.SetActive(true);
        GameModeDescriptionText.gameObject.SetActive(false);
        ControlsDescriptionsText.SetActive(false);
        ControlsKeysText.SetActive(false);
    }

    void ShowInformationUI() {
        TipsPanel.SetActive(false);
        GameModeDescriptionText.gameObject.SetActive(true);
        ControlsDescriptionsText.SetActive(false);
        ControlsKeysText.SetActive(false);
    }

    void ShowControlsUI() {
        TipsPanel.SetActive(false);
        GameModeDescriptionText.gameObject.SetActive(false);
        ControlsDescriptionsText.SetActive(true);
        ControlsKeysText.SetActive(true);
    }

    public void OnDontShowMessageForGameModeToggle() {
        // Stores the inverse of the toggle and saves at once, so the choice persists even if the
        // panel is closed right away.
        PlayerData.SetNeedShowGameModeInfo(GameModeType, !DontShowAgainToggle.isOn);
        PlayerData.Save();
    }
}
