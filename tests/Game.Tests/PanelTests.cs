/*
 * Tests of the in-game panels: statistics, the train, route and station lists, upgrades, game
 * speed, edit modes, the pause menu and hiding the interface. Helpers start a level in a chosen
 * mode and build a fixed loop with trains through key presses and grid clicks. Each test then
 * works panel buttons through host commands and checks texts, camera position and game state.
 * Active looks through every object, inactive ones included, and checks activeInHierarchy, so a
 * panel under a hidden parent counts as hidden.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PanelTests
{
    /// A level started from the main menu in that mode, its information panel closed.
    static HostSession Level(string mode = "Relax", int level = 1)
    {
        var host = TestHost.Start();
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute($"toggle {mode}Mode{level} on");
        host.Execute("click LevelButton" + level);
        host.Execute("key press Escape");
        return host;
    }

    /// <summary>
    /// Moves the mouse to a grid cell and left-clicks there. Buttons are clicked by name instead.
    /// </summary>
    static void Click(HostSession host, int x, int y)
    {
        host.Execute($"mouse grid {x} {y}");
        host.Execute("mouse click 0");
    }

    /// Level 1, speed paused: a loop through Civic0 and Civic2 (2040), its route, and a train of a locomotive and a
    /// passenger wagon (1500) placed at each grid point.
    static void LoopWithTrains(HostSession host, params (int X, int Y)[] trains)
    {
        // P pauses the game before anything is built.
        host.Execute("key press P");
        host.Execute("key press B");
        // Nine points go round the loop and back to 16 20, which closes it.
        foreach (var (x, y) in new[] { (16, 20), (34, 20), (36, 18), (36, 12), (34, 10), (16, 10), (14, 12), (14, 18), (16, 20) }) Click(host, x, y);
        host.Execute("key press R");
        // The route points lie on the loop and end where they start.
        foreach (var (x, y) in new[] { (16, 20), (34, 20), (36, 12), (16, 10), (16, 20) }) Click(host, x, y);
        host.Execute("key press T");
        foreach (var (x, y) in trains)
        {
            // For each given cell, a locomotive and then one passenger wagon are placed on that
            // cell.
            host.Execute("call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick");
            Click(host, x, y);
            host.Execute("call WagonPassengerButton:LocoWagonButtonController.OnButtonClick");
            Click(host, x, y);
        }
        // ReturnToGameButton leaves train placement and returns to play, still paused.
        host.Execute("click ReturnToGameButton");
    }

    static bool Active(string name) => Engine.AllGameObjects().Any(go => go.name == name && go.activeInHierarchy);

    [Fact]
    public void StatisticsPanelShowsTheMoneyAndItsButtonTheDetailedStatistics()
    {
        var host = Level();
        LoopWithTrains(host, (25, 20), (25, 10));
        host.Execute("wait 0.5");
        // The starting 10000, less 2040 for the loop and 1500 for each of the two trains, leaves
        // 4960.
        Assert.Contains("CurrentMoneyText: 4960", host.Execute("texts StatisticsPanel"));
        host.Execute("click DetailedStatisticsButton");
        // Nothing has been delivered yet, so the income is 0. The second click closes the panel
        // again.
        Assert.Contains("TotalIncomeText: 0", host.Execute("texts DetailedStatisticsPanel"));
        host.Execute("click DetailedStatisticsButton");
        Assert.False(Active("DetailedStatisticsPanel"));
    }

    [Fact]
    public void ListsSortFilterAndZoomAndTheStationButtonsPointAtTheirStations()
    {
        var host = Level();
        LoopWithTrains(host, (25, 20), (25, 10));
        var second = Game.mTrainManager.Trains.Single(t => t.Index == 1);
        // Giving train 1 some income makes the income order differ from the number order.
        second.TrainStatistics.TotalIncome = 500;
        host.Execute("click TrainListButton");
        var rows = Engine.AllGameObjects().Single(go => go.name == "TrainListViewContent").transform;
        Assert.Contains("PassengersCapacityText: 4", host.Execute("texts TrainListViewContent"));
        host.Execute("toggle OrderByIncomeToggle on");
        // Ordered by income, the second train comes first; ordered by number, index 0 comes first.
        Assert.Same(second, rows.GetChild(0).GetComponent<TrainListElementController>().Train);
        host.Execute("toggle OrderByNumberToggle on");
        Assert.Equal(0, rows.GetChild(0).GetComponent<TrainListElementController>().Train.Index);
        // Holding the pointer on a row makes the camera follow that train, and releasing the
        // pointer ends the press.
        host.Execute("call CivicTrainListElement(Clone):TrainListElementController.OnPointerDown");
        Assert.NotNull(Game.mGameRoot.CameraController.FollowedTrain);
        host.Execute("call CivicTrainListElement(Clone):TrainListElementController.OnPointerUp");
        host.Execute("toggle CivicTrainFilter off");
        Assert.Contains("NoTrainsLabel: No trains match the filter", host.Execute("texts TrainListPanel"));
        // With civic trains filtered out, the row object is not live, so the call fails and no
        // train is followed.
        Assert.Contains("is not live", host.Execute("call CivicTrainListElement(Clone):TrainListElementController.OnPointerDown"));
        Assert.Null(Game.mGameRoot.CameraController.FollowedTrain);

        host.Execute("click RouteListButton");
        Assert.False(Active("TrainListPanel"));
        Assert.Contains("TrainCountText: 2", host.Execute("texts RouteListPanel"));
        host.Execute("toggle CivicRouteFilter off");
        Assert.Contains("NoRoutesLabel: No routes match the filter", host.Execute("texts RouteListPanel"));
        host.Execute("toggle CivicRouteFilter on");
        host.Execute("click RouteListElement(Clone)");
        host.Execute("wait 2");
        // Clicking a route moves the camera to the route's start, checked on x within one unit
        // after two seconds.
        Assert.Equal(Game.mGameRoot.mRouteManager.Routes.First().GetStartPosition().x, Game.mGameRoot.CameraController.transform.position.x, 1);

        var stations = Game.mGameRoot.mRailwayNetwork.mStationManager;
        host.Execute("click StationListButton");
        var content = Engine.AllGameObjects().Single(go => go.name == "StationListContent").transform;
        // Returns the first active row in child order; rows that are filtered out stay as children
        // but are inactive.
        Station First() => Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<StationListElementController>())
            .First(c => c.gameObject.activeSelf).Station;
        Assert.Equal(0, First().Index);
        // cargo rows sit in the list as the civic ones do
        Assert.All(Enumerable.Range(0, content.childCount), i => Assert.Equal(content.GetChild(0).localPosition, content.GetChild(i).localPosition));
        host.Execute("toggle CivicStationFilter off");
        // With civic stations filtered out, the first row is a cargo station.
        Assert.Equal(Train.Type.Cargo, First().TrainType);
        host.Execute("click CargoStationListElement(Clone)");
        host.Execute("wait 2");
        Assert.Equal(First().Position3D.x, Game.mGameRoot.CameraController.transform.position.x, 1);
        var civic = stations.CollectStations(Train.Type.Civic);
        // Three passengers at civic station 2, bound for station 0, make it lead the order by
        // passengers.
        civic[2].CargoContainer.Add(Cargo.Type.Passanger, civic[0], 3);
        host.Execute("toggle CivicStationFilter on");
        host.Execute("toggle StationOrderByPassengersToggle on");
        Assert.Same(civic[2], First());
        Assert.Contains("PassengersCountText: " + civic[2].CargoContainer.GetCargoCount(Cargo.Type.Passanger), host.Execute("texts StationListContent"));

        // Two civic stations are not on the route. Each click of the no-route button moves the
        // camera to the next of them, in the order CollectStationsNoRoutes returns.
        var noRoutes = stations.CollectStationsNoRoutes(Train.Type.Civic);
        Assert.Equal(2, noRoutes.Count);
        foreach (var station in noRoutes)
        {
            host.Execute("click NoRouteCivicStationButton");
            host.Execute("wait 2");
            Assert.Equal(station.Position3D.x, Game.mGameRoot.CameraController.transform.position.x, 1);
            Assert.Equal(station.Position3D.z, Game.mGameRoot.CameraController.transform.position.z, 1);
        }

        // A second host, in Evacuation, checks that both evacuation station buttons center the
        // camera on their stations.
        host = Level("Evacuation");
        host.Execute("wait 1");
        foreach (var button in new[] { Game.mGameRoot.CivicEvacuationStationButtonController, Game.mGameRoot.CargoEvacuationStationButtonController })
        {
            host.Execute("click " + button.name);
            host.Execute("wait 2");
            Assert.Equal(button.Station.Position3D.x, Game.mGameRoot.CameraController.transform.position.x, 1);
        }
    }

    [Fact]
    public void UpgradeKeyPausesBuyingSpendsAndAppliesClosingResumes()
    {
        var host = Level();
        host.Execute("wait 1.1");
        // After 1.1 seconds, the upgrade button counts one upgrade that can be bought.
        Assert.Contains("CountText: 1", host.Execute("texts UpgradeButton"));
        host.Execute("key press U");
        Assert.True(Game.Paused);
        Assert.True(Active("UpgradePanel"));
        // Here the railway price upgrade costs all 10000 of the money, leaving 0. It lowers the
        // track price factor to 0.85, after which a horizontal line piece costs 26.
        host.Execute("click RailwayBuildPriceUpgradeButton");
        Assert.Equal(0, Game.Statistics.MoneyCount);
        Assert.Equal(0.85f, GameDesign.RailwaySamplePriceFactor.Value, 3);
        Assert.Equal(26, Game.mGameRoot.GetComponent<RailwaySamplePool>().GetSamplePrice(RailwaySamplePool.SampleType.LineH));
        host.Execute("click CloseUpgradesButton");
        Assert.False(Game.Paused);
        // With the only available upgrade bought, the count indicator is hidden.
        Assert.False(Active("CountIndicator"));
        host.Execute("call GameRoot.OnOpenUpgradesButtonClick");
        Assert.True(Game.Paused);
        // Escape closes the upgrade panel in the same way as the close button and resumes play.
        host.Execute("key press Escape");
        Assert.False(Game.Paused);
    }

    [Fact]
    public void UpgradesNeedTheirLevelAndPriceAndStepThroughTheirLevels()
    {
        var host = Level(level: 3);
        var upgrades = Game.mGameRoot.UpgradeManager;
        host.Execute("key press U");
        // On level 3, with 14000, both upgrades are locked. The clicks spend nothing and leave
        // both levels at 0.
        host.Execute("click Buy_CoalWagonUpgradeButton");
        host.Execute("click FullPriceLocoWagonCellUpgradeButton");
        Assert.Equal(14000, Game.Statistics.MoneyCount);
        Assert.Equal(0, upgrades.GetUpgrade(UpgradeManager.UpgradeType.Buy_CoalWagon).CurrentUpgradeLevel);
        Assert.Equal(0, upgrades.GetUpgrade(UpgradeManager.UpgradeType.FullPriceLocoWagonCell).CurrentUpgradeLevel);
        host.Execute("click CloseUpgradesButton");

        // Enabling level 6 and adding 60000, which makes 74000, opens more upgrades. The count
        // refreshes after a wait of over a second.
        PlayerData.SetLevelEnabled(6, true);
        Game.Statistics.AddMoney(60000);
        host.Execute("wait 1.1");
        // Levels 1-3 and 6 open: the railway and sell price upgrades, three wagons, two loading times, the two-level train.
        Assert.Contains("CountText: 8", host.Execute("texts UpgradeButton"));
        host.Execute("key press U");
        host.Execute("click Buy_CoalWagonUpgradeButton");
        // The coal wagon costs 15000 and can be bought once; a second click spends nothing.
        Assert.Equal(74000 - 15000, Game.Statistics.MoneyCount);
        host.Execute("click Buy_CoalWagonUpgradeButton");
        Assert.Equal(74000 - 15000, Game.Statistics.MoneyCount);
        var rail = upgrades.GetUpgrade(UpgradeManager.UpgradeType.RailwayBuildPrice);
        // The railway price upgrade has three levels at 10000 each, taking the factor to 0.85, 0.7
        // and 0.55. After that it is completely bought, so a fourth click spends nothing and 74000
        // - 15000 - 30000 = 29000 remains.
        foreach (float factor in new[] { 0.85f, 0.7f, 0.55f })
        {
            Assert.Equal(10000, rail.GetPrice());
            host.Execute("click RailwayBuildPriceUpgradeButton");
            Assert.Equal(factor, GameDesign.RailwaySamplePriceFactor.Value, 3);
        }
        Assert.True(rail.CompletelyBought());
        host.Execute("click RailwayBuildPriceUpgradeButton");
        Assert.Equal(74000 - 45000, Game.Statistics.MoneyCount);
        host.Execute("click CloseUpgradesButton");
        host.Execute("key press T");
        // The bought coal wagon's button now shows in train placement.
        Assert.True(Active("WagonCoalBigButton"));
    }

    /// An upgrade seen locked turns buyable when the victory opens its level: play goes on and its button shows the price.
    [Fact]
    public void AnUpgradeUnlockedByAVictoryShowsItsPriceWhenPlayGoesOn()
    {
        var host = TestHost.Start();
        foreach (var l in new[] { "call MainMenuController.CampaignButtonPressed", "click LevelButton3", "key press Escape", "key press U" }) host.Execute(l);
        // Before the victory, the level 3 upgrades show a locked image.
        Assert.True(Active("UpgradeLockedImage"));
        host.Execute("click CloseUpgradesButton");
        var goals = ((GameModeDefault)Game.CurrentGameMode).Parameters;
        // Meeting both goals gives the victory, and ContinuePlayingButton keeps the same game
        // going.
        Game.Statistics.AddCargoDelivered(Cargo.Type.Passanger, goals.PassengerCount);
        Game.Statistics.AddCargoDelivered(Cargo.Type.Oil, goals.TotalCargoCount);
        host.Execute("frames 2");
        host.Execute("click ContinuePlayingButton");
        host.Execute("key press U");
        // The simple locomotive upgrade now shows its price of 20000, and its lock image is
        // inactive.
        Assert.Equal("PriceText: 20000", host.Execute("texts Buy_SimpleLocoUpgradeButton"));
        var button = Engine.AllGameObjects().Single(go => go.name == "Buy_SimpleLocoUpgradeButton").transform;
        Assert.False(Enumerable.Range(0, button.childCount).Select(i => button.GetChild(i).gameObject).Single(go => go.name == "UpgradeLockedImage").activeSelf);
    }

    [Fact]
    public void SpeedKeysAndButtonsSetTheSpeedAndItsText()
    {
        var host = Level();
        string Speed(string command)
        {
            host.Execute(command);
            return host.Execute("texts GameSpeedText");
        }
        // P pauses: the text shows x0, the paused label is shown, and after a second the time
        // scale is 0.
        Assert.Equal("GameSpeedText: x0", Speed("key press P"));
        Assert.True(Active("GamePausedLabel"));
        host.Execute("wait 1");
        Assert.Equal(0f, Time.timeScale);
        // Space resumes at x1. Keys and buttons then step the speed x1.5, x2 and back down.
        Assert.Equal("GameSpeedText: x1", Speed("key press Space"));
        Assert.Equal("GameSpeedText: x1.5", Speed("key press Equals"));
        Assert.Equal("GameSpeedText: x2", Speed("key press KeypadPlus"));
        Assert.Equal("GameSpeedText: x1.5", Speed("key press KeypadMinus"));
        Assert.Equal("GameSpeedText: x2", Speed("click FasterGameSpeedButton"));
        Assert.Equal("GameSpeedText: x1.5", Speed("click SlowerGameSpeedButton"));
        // Pausing hides the pause button. Resuming brings back x1.5, the speed before the pause,
        // and sets the time scale to 1.5.
        Assert.Equal("GameSpeedText: x0", Speed("click PauseGameSpeedButton"));
        Assert.False(Active("PauseGameSpeedButton"));
        Assert.Equal("GameSpeedText: x1.5", Speed("click ResumeGameSpeedButton"));
        host.Execute("wait 1");
        Assert.Equal(1.5f, Time.timeScale, 3);
    }

    [Fact]
    public void SpeedKeysStopAtX8AndAtX0()
    {
        var host = Level();
        // Eight presses up stop at x8, and ten presses down stop at x0, which shows the resume
        // button and the paused label.
        for (int i = 0; i < 8; i++) host.Execute("key press Plus");
        Assert.Equal("GameSpeedText: x8", host.Execute("texts GameSpeedText"));
        for (int i = 0; i < 10; i++) host.Execute("key press Minus");
        Assert.Equal("GameSpeedText: x0", host.Execute("texts GameSpeedText"));
        Assert.True(Active("ResumeGameSpeedButton") && Active("GamePausedLabel"));
        host.Execute("key press Space");
        // Resuming from x0 reached by stepping down gives x0.5, the last step above zero, not x1.
        Assert.Equal("GameSpeedText: x0.5", host.Execute("texts GameSpeedText"));
    }

    [Fact]
    public void EditModesPauseTheGameAndLeavingThemResumesIt()
    {
        var host = Level();
        host.Execute("key press B");
        // Build mode sets the time scale to 0. A speed key changes the shown speed, but the game
        // clock stays stopped.
        Assert.Equal(0f, Time.timeScale);
        float time = Game.Statistics.GameTime;
        host.Execute("key press Plus");
        host.Execute("wait 1");
        Assert.Equal(time, Game.Statistics.GameTime);
        Assert.Equal("GameSpeedText: x1", host.Execute("texts GameSpeedText"));
        host.Execute("key press R");
        // Leaving the edit modes through ReturnToGameButton resumes at the shown x1.
        host.Execute("click ReturnToGameButton");
        host.Execute("wait 1");
        Assert.Equal(1f, Time.timeScale, 3);
        // When the game is paused by P before train placement, it stays paused after leaving
        // placement.
        host.Execute("key press P");
        host.Execute("key press T");
        host.Execute("click ReturnToGameButton");
        host.Execute("wait 1");
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void PauseMenuOpensFromItsButtonAndOnFocusLossAndAsksBeforeReloadAndQuit()
    {
        var host = Level();
        host.Execute("click MenuButton");
        // The pause menu pauses the game and makes the speed buttons refuse clicks.
        Assert.True(Game.Paused && Active("PauseGameMenuPanel"));
        Assert.Equal("button FasterGameSpeedButton is not interactable", host.Execute("click FasterGameSpeedButton"));
        host.Execute("click SettingsButton");
        Assert.Contains("SettingsButtonText: Close settings", host.Execute("texts PauseGameMenuPanel"));
        Assert.True(Active("MusicVolumeSlider"));
        // The settings button toggles the settings section, and its label switches to Close
        // settings.
        host.Execute("click SettingsButton");
        Assert.False(Active("MusicVolumeSlider"));
        var root = Game.mGameRoot;
        host.Execute("click ReloadButton");
        host.Execute("click ConfirmReloadPanelNo");
        host.Execute("click QuitToMenuButton");
        host.Execute("click ConfirmQuitToMenuPanelNo");
        // Answering No to both reload and quit keeps the same game root.
        Assert.Same(root, Game.mGameRoot);
        host.Execute("click ResumeButton");
        Assert.False(Game.Paused || Active("PauseGameMenuPanel"));
        // the cursor is free again: clicks on the map build where the mouse points
        host.Execute("key press B");
        // Track is laid from cell 4 10. The link to 5 10 shows the clicks reached the map, and the
        // second B leaves build mode.
        Click(host, 4, 10);
        Click(host, 14, 10);
        Assert.True(root.mRailwayNetwork.mPathGrid.HasLink(4, 10, 5, 10));
        host.Execute("key press B");

        host.Execute("key press B");
        // Losing focus while in build mode opens the pause menu and returns the edit mode to
        // InGame.
        host.Execute("focus off");
        Assert.True(Game.Paused && Active("PauseGameMenuPanel"));
        Assert.Equal(GameRoot.EditMode.InGame, root.GetEditMode());
        host.Execute("focus on");
        // Spending 1000 before the reload shows the reload starts fresh: there is a new root and
        // the money is 10000 again.
        Game.Statistics.AddMoney(-1000);
        host.Execute("click ReloadButton");
        host.Execute("click ConfirmReloadPanelYes");
        Assert.NotSame(root, Game.mGameRoot);
        Assert.Equal(10000, Game.Statistics.MoneyCount);
        // Escape closes the reloaded level's information panel, after which the game is not
        // paused.
        host.Execute("key press Escape");
        Assert.False(Game.Paused);
        host.Execute("click MenuButton");
        host.Execute("click QuitToMenuButton");
        host.Execute("click ConfirmQuitToMenuPanelYes");
        host.Execute("frames 3");
        Assert.Contains("CampaignButtonText: Campaign", host.Execute("texts"));
        // Quitting to the menu brings the time scale back to 1.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HideUIHidesTheInGamePanelsAndShowUIBringsThemBack()
    {
        var host = Level();
        host.Execute("click HideUIButton");
        // Hiding removes PanelInGame and its texts. Showing brings them back and swaps the two
        // buttons.
        Assert.False(Active("PanelInGame"));
        Assert.DoesNotContain("CurrentMoneyText", host.Execute("texts"));
        host.Execute("click ShowUIButton");
        Assert.True(Active("PanelInGame") && Active("HideUIButton"));
        Assert.False(Active("ShowUIButton"));
    }
}
