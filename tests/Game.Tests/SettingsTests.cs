/*
 * Checks settings and help behaviour: slider and toggle values saved to PlayerData.txt and loaded
 * back on restart, language switching, quality levels, music crossfades, tutorial, help videos,
 * the info panel, pop-ups, edit-mode hints, tooltips, the menu planet and that every text key is
 * translated. Each test drives the game through host commands, then reads values straight from
 * game objects, some of them private through Find and Field. Tests that check saved data use a
 * folder from TestHost.NewDataFolder and read the file there.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

/// Issue 12 (settings, language, graphics quality, music, tutorial and help, messages) and issue 5's language data.
public class SettingsTests
{
    /// <summary>
    /// Covers public and non-public, static and instance members, so private fields can be read.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Searches all game objects, inactive ones included, and prefers an active one: ordering by
    /// !activeInHierarchy puts active objects first. First throws if no object has the name.
    /// </summary>
    static T Find<T>(string name) where T : Component =>
        Engine.AllGameObjects().Where(g => g.name == name).OrderBy(g => !g.activeInHierarchy).First().GetComponent<T>();

    /// <summary>
    /// Tries the field on the object's own type; when that type has no such field, or its value is
    /// null, the direct base type is tried instead, and no further base class is searched.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, Any)?.GetValue(o) ?? o.GetType().BaseType.GetField(name, Any).GetValue(o);

    static string Tr(string key) => LanguageManager.Translate(key);

    /// A text as the host's `texts` prints it (line breaks as \n).
    static string Flat(LanguageManager.String s) => s.Get().Replace("\r", "").Replace("\n", "\\n");

    /// <summary>
    /// Opens the campaign level by number; callers passing a folder from NewDataFolder read the
    /// saved file from it afterwards.
    /// </summary>
    static HostSession StartLevel(int level, string data = null)
    {
        var host = TestHost.Start(data);
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("click LevelButton" + level);
        return host;
    }

    [Fact]
    public void SlidersActAtOnceAndAreSavedWhenThePanelClosesForTheNextStart()
    {
        string dir = TestHost.NewDataFolder();
        var host = TestHost.Start(dir);
        // Reads the whole file on each call, so each assert sees the file as it is at that moment.
        string Saved() => File.ReadAllText(Path.Combine(dir, "PlayerData.txt"));
        host.Execute("call MainMenuController.SettingsButtonPressed");
        host.Execute("slider MusicVolumeSlider 0.5");
        host.Execute("slider CameraSpeedSlider 2");
        host.Execute("slider CameraZoomSpeedSlider 1.5");
        Assert.Equal((0.5f, 2f, 1.5f), (MusicManager.Instance.MaxMusicVolume, GameGlobals.CameraSpeedFactor, GameGlobals.CameraZoomSpeedFactor));
        // The file still holds MusicVolume=1 while the panel is open; the new values are written
        // when the settings button is pressed again.
        Assert.Contains("MusicVolume=1\n", Saved());
        host.Execute("call MainMenuController.SettingsButtonPressed");
        Assert.Contains("MusicVolume=0.5\nCameraSpeedFactor=2\nCameraZoomSpeedFactor=1.5\n", Saved());
        // With the panel reopened, the toggle is written to the file at once, without closing the
        // panel.
        host.Execute("call MainMenuController.SettingsButtonPressed");
        host.Execute("toggle EnablePostEffectsToggle off");
        Assert.Contains("PostEffectsEnabled=False", Saved());

        // After restart the values come back from the file, in the game settings as well as in the
        // slider and toggle widgets.
        host.Execute("restart");
        Assert.Equal((0.5f, 2f, 1.5f), (MusicManager.Instance.MaxMusicVolume, GameGlobals.CameraSpeedFactor, GameGlobals.CameraZoomSpeedFactor));
        Assert.Equal(2f, Find<Slider>("CameraSpeedSlider").value);
        Assert.False(Find<Toggle>("EnablePostEffectsToggle").isOn);
    }

    [Fact]
    public void LanguageToggleSwitchesEveryVisibleTextAndTheChoiceIsKept()
    {
        var host = TestHost.Start();
        host.Execute("call MainMenuController.SettingsButtonPressed");
        // Every text under Canvas in English, compared whole after switching back.
        string english = host.Execute("texts Canvas");
        host.Execute("toggle RussianLanguageToggle on");
        Assert.Equal(LanguageManager.LanguageType.Russian, LanguageManager.Instance.CurrentLanguage.LanguageType);
        Assert.NotEqual(english, host.Execute("texts Canvas"));
        // Every active MultiLanguageText must show the translation of its private Key field;
        // requiring more than five keeps the loop from passing on an empty or tiny list.
        var labels = Engine.AllGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<MultiLanguageText>()).Where(m => m != null).ToList();
        Assert.True(labels.Count > 5);
        foreach (var label in labels) Assert.Equal(Tr((string)Field(label, "Key")), label.GetComponent<Text>().text);
        host.Execute("toggle EnglishLanguageToggle on");
        Assert.Equal(english, host.Execute("texts Canvas"));
        // Turning English on turns Russian off.
        Assert.False(Find<Toggle>("RussianLanguageToggle").isOn);
        // Russian is chosen again so the restart checks that the choice is loaded back.
        host.Execute("toggle RussianLanguageToggle on");

        host.Execute("restart");
        // Tr now translates into Russian, so the campaign button must show the Russian text.
        Assert.Contains("CampaignButtonText: " + Tr("Campaign"), host.Execute("texts"));
        Assert.Equal(LanguageManager.LanguageType.Russian, LanguageManager.Instance.CurrentLanguage.LanguageType);
    }

    [Fact]
    public void QualityLevelOneTurnsPostEffectsOffAndGivesTheWaterItsLowMaterialWhileLevelTwoKeepsThem()
    {
        try
        {
            foreach (int quality in new[] { 1, 2 })
            {
                QualitySettings.SetQualityLevel(quality);
                var host = StartLevel(2);
                // Quality 1 turns off the post-process volume and camera layer and uses the
                // low-quality water material; quality 2 keeps both effects and the normal water.
                bool high = quality > 1;
                Assert.Equal(high, Find<PostProcessVolume>("PostProcessVolume").enabled);
                Assert.Equal(high, Find<PostProcessLayer>("MainCamera").enabled);
                Assert.Equal(high ? "Water" : "LowQualityWater", Find<Renderer>("Water").material.name);
            }
        }
        finally
        {
            // QualitySettings is global, so the level is set back for the tests that follow.
            QualitySettings.SetQualityLevel(3);
        }
    }

    [Fact]
    public void MusicPlaysTheStartClipThenShuffledClipsCrossfadingAtClipVolumeTimesMusicVolume()
    {
        var host = TestHost.Start();
        host.Execute("call MainMenuController.SettingsButtonPressed");
        host.Execute("slider MusicVolumeSlider 0.5");
        host.Execute("wait 2");
        var music = MusicManager.Instance;
        var sources = music.gameObject.GetComponents<AudioSource>();
        // Two private arrays pair each clip with its gain by index; Gain finds a clip's index in
        // the first and returns the value at that index in the second.
        var clips = (AudioClip[])Field(music, "AudioVolumeClips");
        var gains = (float[])Field(music, "AudioVolumeValues");
        float Gain(AudioClip clip) => gains[System.Array.IndexOf(clips, clip)];
        Assert.Equal("StartGame", sources[0].clip.name);
        // The start clip plays on the first source at the music volume while the second source is
        // silent.
        Assert.Equal(0.5f, sources[0].volume, 3);
        Assert.False(sources[1].isPlaying);
        var played = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            // Each round jumps the playing source to 1.5 seconds before its clip ends; two frames
            // later the other source has started below full volume so both play, and after 2.5
            // seconds more the old one has stopped and the new one is at 0.5 times its clip's
            // gain.
            var ending = sources.Single(s => s.isPlaying);
            ending.time = ending.clip.length - 1.5f;
            host.Execute("frames 2");
            var next = sources.Single(s => s != ending);
            Assert.True(ending.isPlaying && next.isPlaying && next.volume < 0.5f * Gain(next.clip));
            host.Execute("wait 2.5");
            Assert.False(ending.isPlaying);
            Assert.Equal(0.5f * Gain(next.clip), next.volume, 3);
            played.Add(next.clip.name);
        }
        // The three clips after the start clip alternate long, short, long, and the two long clips
        // differ.
        Assert.Matches("^Long[12] Short[12] Long[12]$", string.Join(" ", played));
        Assert.NotEqual(played[0], played[2]);
    }

    [Fact]
    public void TutorialOpensOnTheFirstPlayOfLevelOneAndItsButtonsMoveThroughTheSlides()
    {
        // A new data folder means level 1 has not been played yet, so after two seconds the
        // tutorial opens and pauses the game.
        string dir = TestHost.NewDataFolder();
        var host = StartLevel(1, dir);
        host.Execute("key press Escape");
        host.Execute("wait 2");
        string Slide() => host.Execute("texts TutorialPanelRoot");
        Assert.Contains("SlideText: " + Flat(TextMessages.Tutorial.Introduction), Slide());
        Assert.True(Game.Paused);
        host.Execute("click ContinueButton");
        Assert.Contains("SlideText: " + Flat(TextMessages.Tutorial.MainControlButton), Slide());
        Assert.Contains("SlideNumberText: 2", Slide());
        host.Execute("click SlideNumberButton(Clone)");
        Assert.Contains("SlideText: " + Flat(TextMessages.Tutorial.Introduction), Slide());
        host.Execute("click SkipButton");
        // Skip closes the panel, leaving no texts, and resumes the game.
        Assert.Equal("", Slide());
        Assert.False(Game.Paused);
        host.Execute("click OpenTutorialButton");
        Assert.Contains("SlideText: " + Flat(TextMessages.Tutorial.Introduction), Slide());

        // On a second play with the same data the tutorial does not open by itself, while its
        // button still answers a click with no error text.
        host.Execute("call GameRoot.OnQuitToMainMenuButtonClick");
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("click LevelButton1");
        host.Execute("key press Escape");
        host.Execute("wait 2");
        Assert.Equal("", Slide());
        Assert.Equal("", host.Execute("click OpenTutorialButton"));
    }

    [Fact]
    public void LeavingAnEditModeBeforeTheTutorialStartsKeepsItsButtonHidden()
    {
        var host = StartLevel(1);
        host.Execute("key press Escape");
        // Entering and leaving build mode before the two-second start keeps the tutorial button
        // hidden; it appears once the wait passes.
        host.Execute("key press B");
        host.Execute("key press Escape");
        Assert.DoesNotContain(Engine.AllGameObjects(), g => g.name == "OpenTutorialButton" && g.activeInHierarchy);
        host.Execute("wait 2");
        Assert.Contains(Engine.AllGameObjects(), g => g.name == "OpenTutorialButton" && g.activeInHierarchy);
    }

    [Fact]
    public void HelpButtonAppearsAfterIdleTimeAndOpensItsVideo()
    {
        var host = StartLevel(2);
        host.Execute("key press Escape");
        host.Execute("wait 4");
        // After 4 idle seconds the help button is still inactive and the host returns an error
        // text; after 5.5 in all it can be clicked.
        Assert.Equal("button BuildRailwayHelpButton is not active", host.Execute("click BuildRailwayHelpButton"));
        host.Execute("wait 1.5");
        Assert.Equal("", host.Execute("click BuildRailwayHelpButton"));
        // The video panel shows the translated build video name and pauses the game until it is
        // closed.
        Assert.Contains("MovieNameText: " + Tr("VideoBuildRailway"), host.Execute("texts VideoPlayerPanel"));
        Assert.True(Find<UnityEngine.Video.VideoPlayer>("VideoPlayer").enabled);
        Assert.True(Game.Paused);
        host.Execute("click CloseVideoButton");
        Assert.False(Game.Paused);
    }

    [Fact]
    public void GameModeInfoPanelOpensByF1AndItsButtonSwitchesTabsAndRemembersDontShowAgain()
    {
        string dir = TestHost.NewDataFolder();
        var host = StartLevel(2, dir);
        // With a new data folder the info panel opens when level 2 starts; Escape closes it.
        Assert.Contains("GameModeDescriptionText", host.Execute("texts GameModeInfoPanel"));
        host.Execute("key press Escape");
        Assert.Equal("", host.Execute("texts GameModeInfoPanel"));
        host.Execute("key press F1");
        Assert.Contains("GameModeDescriptionText: " + TextMessages.GameModes.CampaignDescription, host.Execute("texts GameModeInfoPanel"));
        host.Execute("click ObjectivesButton");
        Assert.Contains("GameModeDescriptionText: " + TextMessages.GameModes.CampaignObjectivesMain, host.Execute("texts GameModeInfoPanel"));
        host.Execute("click ControlsButton");
        var controls = host.Execute("texts GameModeInfoPanel");
        Assert.Contains("ControlsKeysText", controls);
        Assert.DoesNotContain("GameModeDescriptionText", controls);
        host.Execute("click TipsButton");
        host.Execute("click NextTipButton");
        // After one Next the counter text holds a number followed by the total count of tips.
        Assert.Matches("TipNumberText: .* [0-9]+ .* " + TextMessages.Tips.Count(), host.Execute("texts TipsPanel"));
        // Closing the panel resumes the game; its button opens it again and pauses.
        host.Execute("click CloseGameModeInfoButton");
        Assert.False(Game.Paused);
        host.Execute("click GameModeInfoButton");
        Assert.True(Game.Paused);
        host.Execute("toggle DontShowAgainToggle on");
        // The toggle is saved at once under the default game mode's key, so after restart level 2
        // opens without the info panel.
        Assert.Contains("GameModes.GameModeDefault.ShowInformation=False", File.ReadAllText(Path.Combine(dir, "PlayerData.txt")));

        host.Execute("restart");
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("click LevelButton2");
        Assert.Equal("", host.Execute("texts GameModeInfoPanel"));
    }

    /// Both panels paused the running game once (and resumed it on closing); opened again under the pause menu,
    /// closing them leaves the game paused.
    [Fact]
    public void InfoAndTutorialPanelsOpenedUnderThePauseMenuKeepTheGamePaused()
    {
        var host = StartLevel(1);
        host.Execute("key press Escape");
        host.Execute("wait 2");
        host.Execute("click SkipButton");
        host.Execute("click MenuButton");
        // The game time shown under the pause menu must not change after both panels close and two
        // seconds pass.
        string time = host.Execute("texts CurrentGameTimeText");
        host.Execute("click GameModeInfoButton");
        host.Execute("click CloseGameModeInfoButton");
        Assert.True(Game.Paused);
        host.Execute("click OpenTutorialButton");
        host.Execute("click SkipButton");
        Assert.True(Game.Paused);
        host.Execute("wait 2");
        Assert.Equal(time, host.Execute("texts CurrentGameTimeText"));
    }

    [Fact]
    public void PopUpsQueueAndShowInTurnAndAClickRunsItsAction()
    {
        var host = StartLevel(2);
        host.Execute("key press Escape");
        host.Execute("call GameModeDefault.OpenNextCivicStation true");
        // Two pop-ups are queued; the civic one shows first and is still shown after two seconds,
        // with the colour checked here, while the cargo one waits.
        host.Execute("call GameModeDefault.OpenNextCargoStation true");
        Assert.Contains(TextMessages.PopUp.NewCivicStationOpened.Get(), host.Execute("texts PopUpMessagePanel"));
        string camera = host.Execute("camera");
        host.Execute("wait 2");
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), GameObject.Find("PopUpMessagePanel").GetComponent<UnityEngine.UI.Image>().color);
        Assert.Contains(TextMessages.PopUp.NewCivicStationOpened.Get(), host.Execute("texts PopUpMessagePanel"));
        // Clicking the pop-up runs its action, which moves the camera, and the queued cargo pop-up
        // is shown next; five seconds later no pop-up remains.
        host.Execute("call PopUpMessagePanelController.OnPointerClick");
        host.Execute("wait 2");
        Assert.NotEqual(camera, host.Execute("camera"));
        Assert.Contains(TextMessages.PopUp.NewCargoStationOpened.Get(), host.Execute("texts PopUpMessagePanel"));
        host.Execute("wait 5");
        Assert.Equal("", host.Execute("texts PopUpMessagePanel"));
    }

    [Fact]
    public void EachEditModeShowsItsHintLines()
    {
        var host = StartLevel(2);
        host.Execute("key press Escape");
        // Each entry pairs the command that enters a mode with that mode's title and hint lines.
        var modes = new (string Command, LanguageManager.String Name, LanguageManager.String[] Lines)[]
        {
            ("key press B", TextMessages.EditMode.BuildRailway, TextMessages.EditMode.BuildRailway_M1),
            ("click DeleteRailwayButton", TextMessages.EditMode.DeleteRailway, TextMessages.EditMode.DeleteRailway_M1),
            ("key press R", TextMessages.EditMode.MakeRoutes, TextMessages.EditMode.MakeRoutes_M1),
            ("click DeleteRouteButton", TextMessages.EditMode.DeleteRoutes, TextMessages.EditMode.DeleteRoutes_M1),
            ("key press T", TextMessages.EditMode.TrainEditor, TextMessages.EditMode.TrainEditor_M1),
        };
        foreach (var mode in modes)
        {
            host.Execute(mode.Command);
            // The panel must hold exactly the title and the hint lines numbered from 0, joined by
            // the platform newline, and must be empty after Escape.
            var expected = new[] { "EditModeNameText: " + mode.Name }.Concat(mode.Lines.Select((l, i) => "MessageText" + i + ": " + Flat(l)));
            Assert.Equal(string.Join(System.Environment.NewLine, expected), host.Execute("texts InGameMessagePanel"));
            host.Execute("key press Escape");
            Assert.Equal("", host.Execute("texts InGameMessagePanel"));
        }
    }

    [Fact]
    public void HoveringAControlShowsItsTooltipAfterTheDelay()
    {
        var host = StartLevel(2);
        host.Execute("key press Escape");
        // The tooltip is not shown after 0.3 seconds of hovering but is after 0.6, and it is gone
        // 0.5 seconds after the pointer leaves.
        host.Execute("call BuildRailwayButton:TooltipController.OnPointerEnter");
        host.Execute("wait 0.3");
        Assert.Equal("", host.Execute("texts TooltipMessagePanel"));
        host.Execute("wait 0.3");
        Assert.Contains("MessageText: " + TextMessages.Tooltips.GetMessage("BuildRailway"), host.Execute("texts TooltipMessagePanel"));
        host.Execute("call BuildRailwayButton:TooltipController.OnPointerExit");
        host.Execute("wait 0.5");
        Assert.Equal("", host.Execute("texts TooltipMessagePanel"));
    }

    [Fact]
    public void LeftButtonDragOnTheMainMenuSpinsThePlanet()
    {
        var host = TestHost.Start();
        var planet = GameObject.Find("PlanetModel").transform;
        // a button clicked before the drag does not hold the planet
        host.Execute("click CreditsButton");
        // Moving the mouse with no button held leaves the planet unrotated.
        host.Execute("mouse screen 400 300");
        host.Execute("mouse screen 460 320");
        Assert.Equal(Quaternion.identity, planet.rotation);
        host.Execute("mouse down 0");
        host.Execute("mouse screen 400 300");
        host.Execute("mouse up 0");
        Assert.NotEqual(Quaternion.identity, planet.rotation);
        // a sideways drag spins the planet about its vertical axis only
        planet.rotation = Quaternion.identity;
        host.Execute("mouse down 0");
        host.Execute("mouse screen 460 300");
        host.Execute("mouse up 0");
        Assert.Equal(0f, planet.rotation.eulerAngles.x, 3);
        Assert.True(planet.rotation.eulerAngles.y > 1f);
    }

    /// Issue 5: every key TextMessages names (its nested classes' static texts, tips, level descriptions, tooltips) and
    /// every key the scenes and prefabs give to MultiLanguageText / LocalizedVideoClip is in all three languages.
    [Fact]
    public void EveryKeyTheCodeAndTheScenesNameIsInAllThreeLanguages()
    {
        var host = TestHost.Start();
        var keys = new HashSet<string>();
        // Dictionaries give only their values and strings count as whole keys; both checks come
        // before IEnumerable, since a string would otherwise be walked as characters and a
        // dictionary as key-value pairs.
        void Collect(object o)
        {
            if (o is LanguageManager.String s) keys.Add(s.Key);
            else if (o is string k) keys.Add(k);
            else if (o is IDictionary d) foreach (var v in d.Values) Collect(v);
            else if (o is IEnumerable e) foreach (var v in e) Collect(v);
        }
        foreach (var type in typeof(TextMessages).GetNestedTypes(Any))
        {
            // Runs each nested class's static constructor so its static fields are set before they
            // are read.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) Collect(f.GetValue(null));
        }
        Assert.Contains("CampaignDescriptionLevel7", keys);
        var tooltips = (IDictionary)typeof(TextMessages.Tooltips).GetField("Messages", Any).GetValue(null);
        var components = new List<Component>();
        void CollectScene(IEnumerable<GameObject> objects)
        {
            foreach (var go in objects.Where(g => g != null))
            {
                // Passing true includes inactive children; the one shared list is refilled on each
                // call.
                go.transform.GetComponentsInChildren(true, components);
                foreach (var c in components)
                {
                    if (c is MultiLanguageText m) keys.Add((string)Field(m, "Key"));
                    if (c is LocalizedVideoClip v) keys.Add(v.NameKey);
                    // Every tooltip component's value must be a key of the Messages dictionary.
                    if (c is TooltipControllerBase tip) Assert.True(tooltips.Contains(Field(tip, "TooltipValue")), "tooltip " + Field(tip, "TooltipValue"));
                }
            }
        }
        CollectScene(Engine.AllGameObjects());
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("click LevelButton1");
        // The second scan covers level 1 together with every Prefabs field holding a GameObject, a
        // component or a GameObject array; other values become an empty array, and nulls are
        // skipped by the filter above.
        CollectScene(Engine.AllGameObjects().Concat(typeof(Prefabs).GetFields(Any).Select(f => f.GetValue(null))
            .SelectMany(v => v is GameObject g ? new[] { g } : v is Component c ? new[] { c.gameObject } : (v as GameObject[]) ?? new GameObject[0])));
        var missing = new List<string>();
        // Each key is looked up in every language; an empty translation counts as missing and is
        // reported as language: key.
        foreach (var language in LanguageManager.Languages)
        {
            LanguageManager.Instance.SetCurrentLanguage(language);
            missing.AddRange(keys.Where(k => Tr(k) == "").Select(k => language + ": " + k));
        }
        Assert.Empty(missing);
    }
}
