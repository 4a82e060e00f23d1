// Part of the host, the stand-in for the Unity player and its scenes: the first scene and the main menu scene.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the first scene and the main menu scene as code, and hands level and shared scene
/// registration to their own classes. Each builder makes GameObjects through Kit, adds the game's
/// components, and then fills their fields one by one with Kit.Set, using the field name as a
/// string. The compiler does not check these strings against the components.
/// </summary>
internal static class Scenes
{
    /// <summary>
    /// Only registers the builders with Engine; none of them runs here. Each scene must be
    /// registered before anything loads it by name.
    /// </summary>
    internal static void RegisterAll()
    {
        // The first scene is keyed by HostSession.FirstScene rather than by a literal, so the name
        // the session starts with and the registered name cannot drift apart.
        Engine.RegisterScene(HostSession.FirstScene, BuildInitialScene);
        Engine.RegisterScene("MainMenuScene", BuildMainMenuScene);
        LevelScenes.Register();
        SharedScene.Register();
    }

    /// The language's text files, Data/Languages/<Language>*.txt, as text assets.
    internal static TextAsset[] LanguageTexts(string language) =>
        Directory.GetFiles(Kit.DataPath("Languages"), language + "*.txt").OrderBy(f => f, StringComparer.Ordinal)
            .Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();

    /// A Text that MultiLanguageText fills with the translation of key.
    internal static Text Loc(string name, Transform parent, string key)
    {
        // The Text and its MultiLanguageText share one GameObject. The translator's Key field is
        // set by name. The Text is returned so callers can parent or wire it, and callers that
        // need the translator fetch it with GetComponent<MultiLanguageText>, as LevelCard does.
        var text = Kit.Text(name, parent);
        Kit.Set(Kit.Add<MultiLanguageText>(text.gameObject), "Key", key);
        return text;
    }

    /// The first scene: loads the player data, then the main menu. LanguageManager and MusicManager keep themselves across scenes.
    static void BuildInitialScene()
    {
        Kit.Obj<InitialSceneController>("InitialSceneController");
        var languages = Kit.Obj<LanguageManager>("LanguageManager");
        // Each language field gets the files whose names start with that language, sorted by
        // ordinal name order. Directory.GetFiles gives no fixed order, so without the sort the
        // order of the text assets could change from run to run.
        Kit.Set(languages, "RussianTexts", LanguageTexts("Russian"));
        Kit.Set(languages, "EnglishTexts", LanguageTexts("English"));
        Kit.Set(languages, "GermanTexts", LanguageTexts("German"));

        var musicObject = Kit.Obj("MusicManager");
        // Both AudioSources are added to the same MusicManager object, as two separate components
        // in two separate fields.
        var music = Kit.Add<MusicManager>(musicObject);
        Kit.Set(music, "MusicSource1", Kit.Add<AudioSource>(musicObject));
        Kit.Set(music, "MusicSource2", Kit.Add<AudioSource>(musicObject));
        var start = Kit.Clip("StartGame", 30);
        var longClips = new[] { Kit.Clip("Long1", 120), Kit.Clip("Long2", 120) };
        var shortClips = new[] { Kit.Clip("Short1", 40), Kit.Clip("Short2", 40) };
        Kit.Set(music, "StartGameClip", start);
        Kit.Set(music, "AudioClips", longClips);
        Kit.Set(music, "ShortAudioClips", shortClips);
        // The volume clip list is built as start, Long1, Long2, Short1, Short2: five entries, the
        // same count as AudioVolumeValues. Matched by index, Long2 and Short2 get 0.8 and the
        // others get 1. Adding a clip to one array without a value in the other breaks this match.
        Kit.Set(music, "AudioVolumeClips", new[] { start }.Concat(longClips).Concat(shortClips).ToArray());
        Kit.Set(music, "AudioVolumeValues", new[] { 1f, 1f, 0.8f, 1f, 0.8f });
    }

    static void BuildMainMenuScene()
    {
        var camera = Kit.Obj<Camera>("Main Camera");
        // Unity's Camera.main finds the camera by the MainCamera tag. The camera sits 10 units
        // back on z and keeps its default forward direction (+z), toward the origin.
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        // Unity UI buttons, toggles and sliders receive pointer events only through an EventSystem
        // in the scene.
        Kit.Obj<EventSystem>("EventSystem");
        var planet = Kit.Obj<PlanetController>("Planet");
        Kit.Set(planet, "CameraPosition", camera.transform);
        // PlanetTransform is a separate child object under the planet controller, not the
        // controller's own transform.
        Kit.Set(planet, "PlanetTransform", Kit.Obj("PlanetModel", planet.transform).transform);

        var canvas = Kit.Obj<Canvas>("Canvas").transform;
        var randomImage = Kit.Obj<Image>("RandomImage", canvas);
        // The three sprites have different shapes: 320x180 (wide), 256x256 (square) and 180x320
        // (tall).
        Kit.Set(Kit.Add<RandomImageController>(randomImage.gameObject), "Sprites",
            new[] { Kit.Sprite("RandomImage1", 320, 180), Kit.Sprite("RandomImage2", 256, 256), Kit.Sprite("RandomImage3", 180, 320) });
        var menu = Kit.Obj<MainMenuController>("MainMenu", canvas);
        // Each button's click goes to the matching MainMenuController method. Its caption is a
        // translated Text under the button, and the key is the bare word, such as Campaign.
        Loc("CampaignButtonText", Kit.Button("CampaignButton", menu.transform, menu.CampaignButtonPressed).transform, "Campaign");
        Loc("SettingsButtonText", Kit.Button("SettingsButton", menu.transform, menu.SettingsButtonPressed).transform, "Settings");
        Loc("CreditsButtonText", Kit.Button("CreditsButton", menu.transform, menu.CreditsButtonPressed).transform, "Credits");
        Loc("QuitButtonText", Kit.Button("QuitButton", menu.transform, menu.QuitButtonPressed).transform, "Quit");

        // The level select panel is created inactive, like the settings, credits and quit panels
        // below. The menu receives references to all of them at the end.
        var levelSelect = Kit.Obj("LevelSelectPanel", canvas, false);
        Loc("SelectLevelTitle", levelSelect.transform, "SelectLevel");
        var scrollbar = Kit.Obj<Scrollbar>("LevelSelectScrollbar", levelSelect.transform);
        Kit.Set(Kit.Add<LevelSelectPanelController>(levelSelect), "LevelSelectScrollBar", scrollbar);
        // Builds one card per level, from 1 to LevelLoader.LevelCount inclusive. With a count of
        // 0, the panel holds only its title and scrollbar.
        for (int level = 1; level <= LevelLoader.LevelCount; level++) LevelCard(level, levelSelect.transform);

        var settings = Kit.Obj("SettingsPanel", canvas, false);
        var settingsController = Kit.Add<SettingsPanelController>(settings);
        // SettingsSlider makes each slider's change call a controller method that takes no
        // arguments, so the slider's value is not passed along.
        Kit.Set(settingsController, "MusicVolumeSlider", SettingsSlider("MusicVolume", settings.transform, settingsController.OnSettingsMusicVolumeChanged));
        Kit.Set(settingsController, "CameraSpeedSlider", SettingsSlider("CameraSpeed", settings.transform, settingsController.OnSettingsCameraSpeedChanged));
        Kit.Set(settingsController, "CameraZoomSpeedSlider", SettingsSlider("CameraZoomSpeed", settings.transform, settingsController.OnSettingsCameraZoomSpeedChanged));
        var postEffectsPlacement = Kit.Obj("EnablePostEffectsTogglePlacement", settings.transform);
        Loc("EnablePostEffectsLabel", postEffectsPlacement.transform, "PostEffects");
        // Only the post-effects toggle starts on (true). Its change handler ignores the new bool.
        var postEffects = Kit.Toggle("EnablePostEffectsToggle", postEffectsPlacement.transform, _ => menu.OnEnablePostEffectToggle(), true);
        var russian = Kit.Toggle("RussianLanguageToggle", settings.transform, _ => menu.OnSelectRussianLanguageToggle());
        // The language names are fixed native-language strings, made with Kit.Text rather than
        // Loc, so they stay the same whatever language is selected.
        Kit.Text("RussianLanguageLabel", russian.transform, "Русский");
        var english = Kit.Toggle("EnglishLanguageToggle", settings.transform, _ => menu.OnSelectEnglishLanguageToggle());
        Kit.Text("EnglishLanguageLabel", english.transform, "English");
        var german = Kit.Toggle("GermanLanguageToggle", settings.transform, _ => menu.OnSelectGermanLanguageToggle());
        Kit.Text("GermanLanguageLabel", german.transform, "Deutsch");
        // The three language toggles are handed to Kit.OneOn together, as the mode toggles are in
        // LevelCard.
        Kit.OneOn(russian, english, german);
        // The close button calls SettingsButtonPressed, the same handler as the menu's Settings
        // button.
        Loc("CloseSettingsButtonText", Kit.Button("CloseSettingsButton", settings.transform, menu.SettingsButtonPressed).transform, "CloseSettings");

        var credits = Kit.Obj("CreditsPanel", canvas, false);
        Loc("CreditsText", credits.transform, "CreditsText");

        var quit = Kit.Obj("QuitPanel", canvas, false);
        Loc("QuitQuestion", quit.transform, "QuitConfirmation");
        Loc("QuitYesButtonText", Kit.Button("QuitYesButton", quit.transform, menu.QuitConfirmYesPressed).transform, "Yes");
        Loc("QuitNoButtonText", Kit.Button("QuitNoButton", quit.transform, menu.QuitConfirmNoPressed).transform, "No");

        // The menu's fields are filled last, because they point at panels and controls that only
        // exist once everything above is built.
        Kit.Set(menu, "LevelSelectPanel", levelSelect);
        Kit.Set(menu, "SettingsPanel", settings);
        Kit.Set(menu, "QuitPanel", quit);
        Kit.Set(menu, "CreditsPanel", credits);
        Kit.Set(menu, "SettingsPanelController", settingsController);
        Kit.Set(menu, "LevelSelectScrollbar", scrollbar);
        Kit.Set(menu, "EnablePostEffectsToggle", postEffects);
        Kit.Set(menu, "EnablePostEffectsTogglePlacement", postEffectsPlacement);
        Kit.Set(menu, "RussianLanguageToggle", russian);
        Kit.Set(menu, "EnglishLanguageToggle", english);
        Kit.Set(menu, "GermanLanguageToggle", german);
    }

    /// <summary>
    /// One name supplies three strings. For example, MusicVolume gives a label object
    /// MusicVolumeLabel, translated with the key MusicVolume, and a slider object
    /// MusicVolumeSlider.
    /// </summary>
    static Slider SettingsSlider(string name, Transform parent, Action changed)
    {
        Loc(name + "Label", parent, name);
        return Kit.Slider(name + "Slider", parent, _ => changed(), 1);
    }

    /// One level card: the card's button plays the level; its info panel (shown while hovered) holds the mode toggles and results.
    static void LevelCard(int level, Transform parent)
    {
        // Every object name gets the level number as a suffix, so cards do not share names. For
        // level 3 the names are LevelButton3, InfoPanel3, SurvivalMode3 and so on.
        var card = Kit.Obj("LevelButton" + level, parent);
        Kit.Add<Image>(card);
        var controller = Kit.Add<LevelSelectButtonController>(card);
        // The click is added as a persistent listener on the card's own Button, and it goes to the
        // card's controller.
        Kit.Add<Button>(card).onClick.AddPersistentListener(controller.OnPlayLevelButtonPressed);
        Loc("LevelLabel" + level, card.transform, "Level");
        Kit.Text("LevelNumber" + level, card.transform, level.ToString());

        var info = Kit.Obj("InfoPanel" + level, card.transform); // active: its texts enable; the card hides it in Start
        Kit.Add<Image>(info);
        // The description key is built per level. For level 2 it is CampaignDescriptionLevel2.
        var description = Loc("Description" + level, info.transform, "CampaignDescriptionLevel" + level);
        var bestTimeLabel = Loc("BestTimeLabel" + level, info.transform, "BestTime");
        // The best time and evacuated values start with the keys NotSet and Unknown. The
        // controller gets their MultiLanguageText components, not the Texts, in the wiring at the
        // end.
        var bestTime = Loc("BestTime" + level, info.transform, "NotSet");
        var evacuatedLabel = Loc("EvacuatedLabel" + level, info.transform, "PassengersEvacuated");
        var evacuated = Loc("Evacuated" + level, info.transform, "Unknown");
        Loc("CivicStationsLabel" + level, info.transform, "CivicStations");
        // The station counts are plain Texts with no translation key.
        var civic = Kit.Text("CivicStations" + level, info.transform);
        Loc("CargoStationsLabel" + level, info.transform, "CargoStations");
        var cargo = Kit.Text("CargoStations" + level, info.transform);
        // For each mode: Name forms the object names and the controller's field name, Key is the
        // label's translation key, Changed is the card controller's handler, and Hover adds that
        // mode's own controller to the toggle object. Relax is labelled with the key Relaxation.
        var modes = new (string Name, string Key, Action Changed, Func<GameObject, Component> Hover)[]
        {
            ("Default", "Campaign", controller.OnToggleDefaultGameModeChanged, go => go.AddComponent<GameModeDefaultButtonController>()),
            ("Survival", "Survival", controller.OnToggleSurvivalGameModeChanged, go => go.AddComponent<GameModeSurvivalButtonController>()),
            ("Evacuation", "Evacuation", controller.OnToggleEvacuationGameModeChanged, go => go.AddComponent<GameModeEvacuationButtonController>()),
            ("Relax", "Relaxation", controller.OnToggleRelaxGameModeChanged, go => go.AddComponent<GameModeRelaxButtonController>()),
        };
        var toggles = new Toggle[modes.Length];
        for (int i = 0; i < modes.Length; i++)
        {
            // The element is copied into a variable declared inside the loop, so each lambda
            // captures its own mode. If the lambda used modes[i] instead, every toggle would see i
            // equal to 4 after the loop and fail with an index error.
            var mode = modes[i];
            // Only the Default toggle starts on. For level 3 the Survival toggle is named
            // SurvivalMode3.
            var toggle = toggles[i] = Kit.Toggle(mode.Name + "Mode" + level, info.transform, _ => mode.Changed(), mode.Name == "Default");
            Loc(mode.Name + "ModeLabel" + level, toggle.transform, mode.Key);
            // Each hover component gets a reference back to the card's controller, so the toggle
            // and the card are linked both ways.
            Kit.Set(mode.Hover(toggle.gameObject), "LevelSelectButtonController", controller);
            // The field name comes from the mode's Name: DefaultModeToggle, SurvivalModeToggle,
            // EvacuationModeToggle and RelaxModeToggle. Renaming a mode also changes which field
            // is set.
            Kit.Set(controller, mode.Name + "ModeToggle", toggle);
        }
        // The four mode toggles of this card are grouped on their own. Each card gets a separate
        // call, so toggles on different cards are not grouped together.
        Kit.OneOn(toggles);

        // The locked panel and the border are created inactive. The controller receives both in
        // the wiring below.
        var locked = Kit.Obj("LockedPanel" + level, card.transform, false);
        Kit.Add<Image>(locked);
        Loc("LevelLocked" + level, locked.transform, "LevelLocked");
        Loc("LevelLockedHint" + level, locked.transform, "CompletePreviousLevelToUnlock");
        var border = Kit.Obj("Border" + level, card.transform, false);
        Kit.Add<Image>(border);

        // The wiring comes after every child exists. LevelNumber is the same 1-based number used
        // in the object names.
        Kit.Set(controller, "LevelNumber", level);
        Kit.Set(controller, "InfoPanel", info);
        Kit.Set(controller, "LevelLockedPanel", locked);
        Kit.Set(controller, "BorderPanel", border);
        Kit.Set(controller, "GameModeDescription", description.GetComponent<MultiLanguageText>());
        Kit.Set(controller, "BestTimeLabel", bestTimeLabel);
        Kit.Set(controller, "BestTimeText", bestTime.GetComponent<MultiLanguageText>());
        Kit.Set(controller, "EvacuatedLabel", evacuatedLabel);
        Kit.Set(controller, "EvacuatedText", evacuated.GetComponent<MultiLanguageText>());
        Kit.Set(controller, "CivicStationCountText", civic);
        Kit.Set(controller, "CargoStationCountText", cargo);
    }
}
