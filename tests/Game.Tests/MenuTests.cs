/*
 * Tests of the main menu, the level select and the player data file. Each test starts a host, some
 * on a fresh data folder, and drives it with commands. The "data KEY=VALUE" command sets a player
 * data entry, and "restart" starts the game again so saved entries are read back. Level cards and
 * saved values are read through the texts command, which returns object names with their texts,
 * and some tests read PlayerData.txt line by line.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstRunWritesDefaultsAndTheNextStartReadsTheFile()
    {
        // A new empty folder makes this a first run, so PlayerData.txt holds only the defaults
        // written at start.
        string dir = TestHost.NewDataFolder();
        var host = TestHost.Start(dir);
        var lines = File.ReadAllLines(Path.Combine(dir, "PlayerData.txt"));
        // Levels 1 to 3 are enabled by default, and level 4 has no line at all. Subset checks only
        // these lines, so other lines may exist.
        Assert.Subset(lines.ToHashSet(), new[] { "Levels.1.Enabled=True", "Levels.2.Enabled=True", "Levels.3.Enabled=True",
            "MusicVolume=1", "CameraSpeedFactor=1", "CameraZoomSpeedFactor=1" }.ToHashSet());
        Assert.DoesNotContain(lines, l => l.StartsWith("Levels.4."));
        Assert.Contains("CampaignButtonText: Campaign", host.Execute("texts"));

        // Values set through the host survive a restart, including level 6, which is not enabled
        // by default.
        host.Execute("data CameraSpeedFactor=2");
        host.Execute("data Levels.6.Enabled=True");
        host.Execute("restart");
        Assert.Equal(2f, PlayerData.GetCameraSpeedFactor());
        Assert.True(PlayerData.GetLevelEnabled(6));
        Assert.Contains("CampaignButtonText: Campaign", host.Execute("texts"));

        // A line that is no KEY=VALUE is logged and skipped; the rest of the file still loads.
        File.AppendAllText(Path.Combine(dir, "PlayerData.txt"), "not a key value line\n");
        host.Execute("restart");
        Assert.Equal(2f, PlayerData.GetCameraSpeedFactor());
        // Exactly one error is logged, and it names the bad line. The list is cleared once it has
        // been checked.
        Assert.Contains("Bad line 'not a key value line'", Assert.Single(host.Errors));
        host.Errors.Clear();
    }

    [Fact]
    public void MainMenuShowsOnePanelAtATimeAndQuitAsksFirst()
    {
        var host = TestHost.Start();
        // Clicks a button and requires an empty reply, which means the click went through. Returns
        // every text under Canvas, showing which panel is open.
        string Click(string button)
        {
            Assert.Equal("", host.Execute("click " + button));
            return host.Execute("texts Canvas");
        }
        var texts = Click("CampaignButton");
        Assert.Contains("SelectLevelTitle", texts);
        // Each menu button replaces the panel shown before it, so that panel's text disappears.
        texts = Click("SettingsButton");
        Assert.Contains("CloseSettingsButtonText", texts);
        Assert.DoesNotContain("SelectLevelTitle", texts);
        texts = Click("CreditsButton");
        Assert.Contains("CreditsText", texts);
        Assert.DoesNotContain("CloseSettingsButtonText", texts);
        texts = Click("QuitButton");
        Assert.Contains("QuitQuestion", texts);
        Assert.DoesNotContain("CreditsText", texts);
        // QuitNo only closes the question. The host ends only after QuitYes.
        Assert.DoesNotContain("QuitQuestion", Click("QuitNoButton"));
        Assert.False(host.Ended);
        Click("QuitButton");
        host.Execute("click QuitYesButton");
        Assert.True(host.Ended);
    }

    [Fact]
    public void LevelSelectLocksLevelsFourToSevenAndModeTogglesChangeTheCard()
    {
        var host = TestHost.Start();
        // A Survival best time of 75 seconds must show as 1:15, and 40 evacuated must show on the
        // Evacuation card.
        host.Execute("data Levels.2.GameModeSurvival.BestTime=75");
        host.Execute("data Levels.2.GameModeEvacuation.PassengersEvacuated=40");
        host.Execute("data Levels.4.Enabled=True");
        host.Execute("restart");
        host.Execute("call MainMenuController.CampaignButtonPressed");
        // With only level 4 enabled beyond the defaults, level 5 stays locked. The click is
        // refused and no game root is created.
        Assert.Equal("button LevelButton5 is not interactable", host.Execute("click LevelButton5"));
        Assert.Null(Game.mGameRoot);

        // Hovering a level button shows its info panel, and the half-second wait lets it appear.
        host.Execute("call LevelButton2:LevelSelectButtonController.OnPointerEnter");
        host.Execute("wait 0.5");
        // Switches the card's mode and checks that the toggles act as a group: only the chosen
        // mode's toggle is left on.
        string Toggle(string mode)
        {
            host.Execute("toggle " + mode + "Mode2 on");
            var on = new[] { "Default", "Survival", "Evacuation", "Relax" }
                .Where(m => Engine.AllGameObjects().Single(go => go.name == m + "Mode2").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.Equal(new[] { mode }, on);
            return host.Execute("texts InfoPanel2");
        }
        // The card opens in Default mode. It shows a best time, not yet set, and the level's
        // station counts, but no evacuated count.
        var campaign = host.Execute("texts InfoPanel2");
        Assert.Contains("BestTime2: not set", campaign);
        Assert.DoesNotContain("Evacuated2", campaign);
        Assert.Contains("CivicStations2: " + GameDesign.GameModes.GetStationCount(2, Train.Type.Civic), campaign);
        Assert.Contains("CargoStations2: " + GameDesign.GameModes.GetStationCount(2, Train.Type.Cargo), campaign);
        var survival = Toggle("Survival");
        Assert.Contains("BestTime2: 1:15", survival);
        // The first line of the card changes with the mode.
        Assert.NotEqual(campaign.Split('\n')[0], survival.Split('\n')[0]);
        var evacuation = Toggle("Evacuation");
        Assert.Contains("BestTime2: not set", evacuation);
        Assert.Contains("Evacuated2: 40", evacuation);
        var relax = Toggle("Relax");
        Assert.DoesNotContain("BestTime2", relax);
        Assert.DoesNotContain("Evacuated2", relax);

        // Level 4, enabled through the data entry, starts when its button is clicked.
        Assert.Equal("", host.Execute("click LevelButton4"));
        Assert.Equal(4, LevelLoader.LevelNumber);
    }

    [Fact]
    public void TheMainMenuShowsARandomImageAtItsSpritesSize()
    {
        TestHost.Start();
        var image = Engine.AllGameObjects().Single(go => go.name == "RandomImage").GetComponent<UnityEngine.UI.Image>();
        Assert.NotNull(image.sprite);
        // The image's size is set to its sprite's pixel rectangle.
        Assert.Equal(new Vector2(image.sprite.rect.width, image.sprite.rect.height), image.rectTransform.sizeDelta);
    }

    [Fact]
    public void ABestTimeOfAnHourOrMoreShowsTwoDigitMinutes()
    {
        var host = TestHost.Start();
        // 3725.9 seconds is 1 hour, 2 minutes and 5.9 seconds. It must show as 1:02:05, with the
        // fraction dropped and the minutes padded to two digits.
        host.Execute("data Levels.1.GameModeDefault.BestTime=3725.9");
        host.Execute("restart");
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("call LevelButton1:LevelSelectButtonController.OnPointerEnter");
        Assert.Contains("BestTime1: 1:02:05", host.Execute("texts InfoPanel1"));
    }

    [Theory]
    [InlineData(typeof(GameModeDefault))]
    [InlineData(typeof(GameModeSurvival))]
    [InlineData(typeof(GameModeEvacuation))]
    [InlineData(typeof(GameModeRelax))]
    public void EveryLevelStartsFromItsCardWithTheModesMoneyAndStations(Type mode)
    {
        var host = TestHost.Start();
        // Levels 4 to LevelCount are enabled in code, because only levels 1 to 3 are enabled by
        // default.
        for (int level = 4; level <= LevelLoader.LevelCount; level++) PlayerData.SetLevelEnabled(level, true);
        for (int level = 1; level <= LevelLoader.LevelCount; level++)
        {
            host.Execute("call MainMenuController.CampaignButtonPressed");
            // The toggle name is the mode type's name without its GameMode prefix. For example,
            // GameModeSurvival on level 2 gives SurvivalMode2.
            host.Execute("toggle " + mode.Name.Substring("GameMode".Length) + "Mode" + level + " on");
            host.Execute("click LevelButton" + level);
            Assert.IsType(mode, Game.CurrentGameMode);
            var parameters = GameDesign.GameModes.GetGameModeParameters(level, mode);
            Assert.Equal(parameters.InitialMoneyCount, Game.Statistics.MoneyCount);
            // When the parameters are not GameModeBaseParameters, the as cast gives null. The
            // expected counts then fall back to all of the level's stations.
            var opening = parameters as GameModeBase.GameModeBaseParameters;
            int Enabled(Train.Type type) => Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(type).Count(s => s.Enabled);
            Assert.Equal(opening?.InitialCivicStationCount ?? GameDesign.GameModes.GetStationCount(level, Train.Type.Civic), Enabled(Train.Type.Civic));
            Assert.Equal(opening?.InitialCargoStationCount ?? GameDesign.GameModes.GetStationCount(level, Train.Type.Cargo), Enabled(Train.Type.Cargo));
            // Quitting returns to the menu, so the next level starts from its card.
            host.Execute("call GameRoot.OnQuitToMainMenuButtonClick");
        }
    }

    [Fact]
    public void LeavingOrReloadingALevelSavesItsPlayedTimeForTheNextStart()
    {
        string dir = TestHost.NewDataFolder();
        var host = TestHost.Start(dir);
        // Reads one saved value: the single line that starts with the key and "=", parsed as a
        // float after the "=".
        float Saved(string key) => float.Parse(File.ReadAllLines(Path.Combine(dir, "PlayerData.txt")).Single(l => l.StartsWith(key + "=")).Split('=')[1]);
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("click LevelButton1");
        host.Execute("wait 2");
        host.Execute("call GameRoot.OnQuitToMainMenuButtonClick");
        float played = Saved("Levels.1.GameModeDefault.PlayedTime");
        // Two seconds of play are saved on quitting. The range allows for how the wait advances in
        // frames.
        Assert.InRange(played, 2f, 2.5f);

        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("toggle SurvivalMode2 on");
        host.Execute("click LevelButton2");
        host.Execute("wait 1");
        // Reloading saves the played time in the same way as quitting.
        host.Execute("call GameRoot.OnReloadLevelButtonClick");
        Assert.InRange(Saved("Levels.2.GameModeSurvival.PlayedTime"), 1f, 1.5f);

        host.Execute("restart");
        // After the restart, the loaded value equals the value written earlier, and Survival on
        // level 2 counts as played before.
        Assert.Equal(played, PlayerData.GetFloatValueForLevel("PlayedTime", 1, typeof(GameModeDefault)));
        Assert.False(PlayerData.IsFirstTimePlayed(2, typeof(GameModeSurvival)));
    }
}
