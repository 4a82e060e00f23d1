/*
 * Drives one level-select button's hover panel, which fades in and out, and its game-mode choice.
 * The static SelectedLevelButton, shared by every instance, records which button the pointer is
 * over, so at most one panel fades in at a time. Start reads the level's unlock state and records
 * each panel graphic with its original colour. Each frame, Update moves Alpha toward 1 or 0, and
 * SetAlphaToPanel turns the panels on or off and applies that alpha. The mode toggles set
 * GameModeType, which drives the shown description and stats and is handed to LevelLoader when
 * play is pressed.
 */
using static GameDesign;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelSelectButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
    [SerializeField] private int LevelNumber = -1;
    [SerializeField] GameObject InfoPanel;
    [SerializeField] GameObject LevelLockedPanel;
    [SerializeField] GameObject BorderPanel;
    [SerializeField] MultiLanguageText GameModeDescription;
    [SerializeField] protected Text BestTimeLabel;
    [SerializeField] protected MultiLanguageText BestTimeText;
    [SerializeField] protected MultiLanguageText EvacuatedText;
    [SerializeField] protected Text EvacuatedLabel;
    [SerializeField] private Text CivicStationCountText;
    [SerializeField] private Text CargoStationCountText;
    [SerializeField] private Toggle DefaultModeToggle;
    [SerializeField] private Toggle EvacuationModeToggle;
    [SerializeField] private Toggle SurvivalModeToggle;
    [SerializeField] private Toggle RelaxModeToggle;

    /// <summary>
    /// Static, so hovering one button takes the selection away from whichever button had it before.
    /// </summary>
    private static GameObject SelectedLevelButton = null;
    private bool LevelEnabled = false;
    private float Alpha = 0;
    /// <summary>
    /// Alpha units per second; a full fade from 0 to 1 takes about a third of a second (at 60 fps,
    /// 3 × 0.0167 ≈ 0.05 per frame, about 20 frames).
    /// </summary>
    private float AlphaChangeSpeed = 3;
    private Type GameModeType = typeof(GameModeDefault);

    /// <summary>
    /// Each graphic paired with its colour as it was in Start; only the RGB part is reused when the
    /// alpha is overwritten.
    /// </summary>
    private List<Tuple<Image,Color>> InfoPanelImages = new List<Tuple<Image, Color>>();
    private List<Tuple<Text,Color>> InfoPanelTexts = new List<Tuple<Text, Color>>();

    public void OnPointerClick(PointerEventData eventData) {
    }

    public void OnPointerEnter(PointerEventData eventData) {
        SelectedLevelButton = gameObject;
        // Refreshes the description so the panel matches the mode currently chosen on this
        // button's toggles.
        UpdateGameModeDescription(GameModeType);
    }

    public void OnPointerExit(PointerEventData eventData) {
        // Clears the selection only if it still points here, so moving straight onto another
        // button, which has already claimed it, is not undone.
        if(SelectedLevelButton == gameObject) {
            SelectedLevelButton = null;
        }
    }

    void Start() {
        // All three panels start hidden; SetAlphaToPanel turns them on only once Alpha rises above
        // zero.
        InfoPanel.SetActive(false);
        LevelLockedPanel.SetActive(false);
        BorderPanel.SetActive(false);

        // For an invalid level number, the lists stay empty and LevelEnabled stays false, so
        // hovering only reveals the locked panel without changing any colours.
        if(!LevelLoader.CheckLevelNumber(LevelNumber, true)) {
            return;
        }

        LevelEnabled = PlayerData.GetLevelEnabled(LevelNumber);
        // A locked level's button is not interactable, and its hover shows LevelLockedPanel
        // instead of the info panel.
        gameObject.GetComponent<Button>().interactable = LevelEnabled;
        if(LevelEnabled) {
            InfoPanelImages.Add(new Tuple<Image, Color>(InfoPanel.GetComponent<Image>(), InfoPanel.GetComponent<Image>().color));

            CollectImagesAndTexts(InfoPanel);

            UpdateGameModeDescription(typeof(GameModeDefault));

            int civicStationCount = GameModes.GetStationCount(LevelNumber, Train.Type.Civic);
            int cargoStationCount = GameModes.GetStationCount(LevelNumber, Train.Type.Cargo);
            // A count of zero is shown as "-" rather than "0".
            CivicStationCountText.text = civicStationCount == 0 ? "-" : civicStationCount.ToString();
            CargoStationCountText.text = cargoStationCount == 0 ? "-" : cargoStationCount.ToString();

        } else {
            CollectImagesAndTexts(LevelLockedPanel);
        }
    }

    private void CollectImagesAndTexts(GameObject parent) {
        Image[] images = parent.GetComponentsInChildren<Image>();
        foreach(var image in images) {
            InfoPanelImages.Add(new Tuple<Image, Color>(image, image.color));
        }
        Text[] texts = parent.GetComponentsInChildren<Text>();
        foreach(var text in texts) {
            InfoPanelTexts.Add(new Tuple<Text, Color>(text, text.color));
        }
    }

    void Update() {
        if(SelectedLevelButton == gameObject) {
            // Hovered buttons fade toward 1 and all others toward 0; the clamp keeps Alpha within
            // 0 to 1.
            Alpha += Time.deltaTime * AlphaChangeSpeed;
        } else {
            Alpha -= Time.deltaTime * AlphaChangeSpeed;
        }
        Alpha = Mathf.Clamp01(Alpha);

        SetAlphaToPanel();
    }

    private void SetAlphaToPanel() {
        // Panels are switched only when their state changes, using BorderPanel's active flag to
        // tell whether they are currently shown.
        if(Alpha > 0) {
            if(!BorderPanel.activeSelf) {
                if(LevelEnabled) {
                    InfoPanel.SetActive(true);
                } else {
                    LevelLockedPanel.SetActive(true);
                }
                BorderPanel.SetActive(true);
            }
        } else {
            if(BorderPanel.activeSelf) {
                InfoPanel.SetActive(false);
                LevelLockedPanel.SetActive(false);
                BorderPanel.SetActive(false);
            }
        }
        // Every recorded graphic keeps its original RGB, but its alpha is replaced by Alpha, so
        // all panel parts fade together.
        foreach(var tuple in InfoPanelImages) {
            Color c = tuple.Second;
            tuple.First.color = new Color(c.r, c.g, c.b, Alpha);
        }
        foreach(var tuple in InfoPanelTexts) {
            Color c = tuple.Second;
            tuple.First.color = new Color(c.r, c.g, c.b, Alpha);
        }
    }

    public void OnPlayLevelButtonPressed() {
        LevelLoader.LoadLevel(LevelNumber, GameModeType);
    }

    public void OnToggleDefaultGameModeChanged() {
        // When a toggle turns off, its handler does nothing; the mode is set only by the toggle
        // that turns on.
        if(DefaultModeToggle.isOn) {
            GameModeType = typeof(GameModeDefault);
            UpdateGameModeDescription();
        }
    }

    public void OnToggleSurvivalGameModeChanged() {
        if(SurvivalModeToggle.isOn) {
            GameModeType = typeof(GameModeSurvival);
            UpdateGameModeDescription();
        }
    }

    public void OnToggleEvacuationGameModeChanged() {
        if(EvacuationModeToggle.isOn) {
            GameModeType = typeof(GameModeEvacuation);
            UpdateGameModeDescription();
        }
    }

    public void OnToggleRelaxGameModeChanged() {
        if(RelaxModeToggle.isOn) {
            GameModeType = typeof(GameModeRelax);
            UpdateGameModeDescription();
        }
    }

    internal void UpdateGameModeDescription() {
        UpdateGameModeDescription(GameModeType);
    }

    internal void UpdateGameModeDescription(System.Type gameModeType) {
        // The description key depends on both the level and the mode.
        GameModeDescription.SetKey(TextMessages.LevelDescription.GetKey(LevelNumber, gameModeType));

        // Default and Survival show best time only, Evacuation shows best time and evacuated
        // count, and Relax shows neither; an unknown type logs an error and leaves visibility as
        // it was.
        if(gameModeType == typeof(GameModeDefault)) {
            SetBestTimeActive(true, gameModeType);
            SetEvacuatedActive(false);
        } else if(gameModeType == typeof(GameModeSurvival)) {
            SetBestTimeActive(true, gameModeType);
            SetEvacuatedActive(false);
        } else if(gameModeType == typeof(GameModeEvacuation)) {
            SetBestTimeActive(true, gameModeType);
            SetEvacuatedActive(true);
        } else if(gameModeType == typeof(GameModeRelax)) {
            SetBestTimeActive(false, gameModeType);
            SetEvacuatedActive(false);
        } else {
            Debug.LogError("Unknown game mode: " + gameModeType);
        }
    }

    private void SetBestTimeActive(bool active, Type gameModeType) {
        BestTimeLabel.gameObject.SetActive(active);
        BestTimeText.gameObject.SetActive(active);
        // Shows the stored time formatted by GameUtil.FormatTime, or a "not set" message when this
        // level and mode have none.
        if(active) {
            if(PlayerData.HasBestTime(LevelNumber, gameModeType)) {
                BestTimeText.SetText(GameUtil.FormatTime(PlayerData.GetBestTime(LevelNumber, gameModeType)));
            } else {
                BestTimeText.SetKey(TextMessages.GameResult.BestTimeNotSet.Key);
            }
        }
    }

    private void SetEvacuatedActive(bool active) {
        EvacuatedLabel.gameObject.SetActive(active);
        EvacuatedText.gameObject.SetActive(active);
        if(active) {
            // Always reads the value stored under the Evacuation mode, whichever mode led here.
            if(PlayerData.HasValueForLevel("PassengersEvacuated", LevelNumber, typeof(GameModeEvacuation))) {
                EvacuatedText.SetText(PlayerData.GetIntValueForLevel("PassengersEvacuated", LevelNumber, typeof(GameModeEvacuation)).ToString());
            } else {
                EvacuatedText.SetKey(TextMessages.GameResult.ResultUnknown.Key);
            }
        }
    }
}
