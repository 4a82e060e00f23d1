/*
 * Checks route making and deletion on level 1 with a loop of track laid through the build UI.
 * LevelWithLoop builds the loop, ClickRoute clicks route points on it, and PlaceTrain adds a
 * locomotive and a passenger wagon at (12,19) through the train editor; tests call them in that
 * order. Results are read from the route manager, the train manager and the host's text dumps of
 * UI panels.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RouteTests
{
    /// Level 1 with a loop of track through Civic1 and Civic0 (as host/examples/routes.txt builds it).
    static HostSession LevelWithLoop()
    {
        var host = TestHost.Start();
        Run(host, "call MainMenuController.CampaignButtonPressed", "click LevelButton1", "key press Escape", "key press B");
        // Nine clicks make eight segments, each from the previous point, ending back at (4,19) so
        // the track closes into a loop.
        foreach (var p in new[] { "4 19", "22 19", "24 17", "24 16", "22 14", "4 14", "2 16", "2 17", "4 19" }) Run(host, "mouse grid " + p, "mouse click 0");
        // Leaves build mode so each test starts in the in-game mode.
        Run(host, "key press Escape");
        return host;
    }

    static void Run(HostSession host, params string[] lines)
    {
        foreach (var l in lines) host.Execute(l);
    }

    /// Clicks from Civic1 through Civic0 round the loop; the last click, back at the start, closes it.
    static void ClickRoute(HostSession host, bool close = true)
    {
        // Without close the last point is left out, leaving an open path rather than a route.
        foreach (var p in new[] { "8 19", "20 19", "12 14" }.Concat(close ? new[] { "8 19" } : new string[0])) Run(host, "mouse grid " + p, "mouse click 0");
    }

    static RouteManager Routes => Game.mGameRoot.mRouteManager;

    /// <summary>
    /// Key T opens the train editor; each button call picks a part, the click at (12,19) places it,
    /// and Escape follows each placement, with the last Escape leaving the editor.
    /// </summary>
    static void PlaceTrain(HostSession host) => Run(host, "key press T", "call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick", "mouse grid 12 19",
        "mouse click 0", "key press Escape", "call WagonPassengerButton:LocoWagonButtonController.OnButtonClick", "mouse grid 12 19", "mouse click 0",
        "key press Escape", "key press Escape");

    [Fact]
    public void KeyRMakesARouteAroundTheLoopAndRefusesClicksOffTheTrack()
    {
        var host = LevelWithLoop();
        // (10,30) is off the track, so the cursor marker shows as bad and a click only gives a
        // message.
        Run(host, "key press R", "mouse grid 10 30");
        Assert.NotNull(GameObject.Find("RouteMarkerBad"));
        Run(host, "mouse click 0");
        Assert.Contains("Click on the railway to start a route", host.Execute("texts InGameMessagePanel"));
        ClickRoute(host);
        Assert.Equal(1, Routes.RouteCount());
        // The route meets civic station 1 before station 0.
        Assert.Equal(new[] { 1, 0 }, Routes.GetRoute(0).CollectStations(Train.Type.Civic).Select(s => s.Index));
        Assert.Contains("MessageText: New route created", host.Execute("texts PopUpMessagePanel"));
        // In route mode a right click leaves the mode entirely and returns to InGame.
        Run(host, "mouse click 1");
        Assert.Equal(GameRoot.EditMode.InGame, Game.mGameRoot.GetEditMode());
    }

    [Fact]
    public void AnOpenPathIsNoRouteAndEscapeDropsIt()
    {
        var host = LevelWithLoop();
        Run(host, "click MakeRouteButton");
        ClickRoute(host, close: false);
        Assert.Equal(0, Routes.RouteCount());
        // The unfinished path already marks the track cells it covers; Escape clears it without
        // making a route.
        Assert.NotEmpty(Game.mGameRoot.mRailwayNetwork.GetUniqueRoutesInCoord(12, 19));
        Run(host, "key press Escape");
        Assert.Empty(Game.mGameRoot.mRailwayNetwork.GetUniqueRoutesInCoord(12, 19));
        Assert.Equal(GameRoot.EditMode.InGame, Game.mGameRoot.GetEditMode());
    }

    [Fact]
    public void DeleteModeHighlightsTheRouteUnderTheMouseAndAClickDeletesItSendingItsTrainToTheDepot()
    {
        var host = LevelWithLoop();
        Run(host, "key press R");
        ClickRoute(host);
        Run(host, "key press Escape");
        PlaceTrain(host);
        var route = Routes.GetRoute(0);
        var civic = route.CollectStations(Train.Type.Civic);
        // One train runs on the route, and the civic station map links the route's two civic
        // stations.
        Assert.Equal(1, Game.mTrainManager.GetTrainCount(route));
        Assert.True(Routes.GetStationMap(Train.Type.Civic).HasRoute(civic[0], civic[1]));
        // Hovering (16,19), on the route, shows its line before any click.
        Run(host, "click DeleteRouteButton", "mouse grid 16 19");
        Assert.True(route.LineRendererObject.activeSelf);
        Run(host, "mouse click 0");
        Assert.Equal(0, Routes.RouteCount());
        // Deleting the route removes its train from the game and unlinks the stations; the trains
        // listing then shows it as a depot train.
        Assert.Equal(0, Game.mTrainManager.GetTrainCount());
        Assert.False(Routes.GetStationMap(Train.Type.Civic).HasRoute(civic[0], civic[1]));
        Run(host, "key press Escape", "key press T");
        Assert.Contains("depot train", host.Execute("trains"));
    }

    [Fact]
    public void DeletingARouteTakesThePassengersOnBoardBackToAStation()
    {
        var host = LevelWithLoop();
        Run(host, "key press R");
        ClickRoute(host);
        Run(host, "key press Escape");
        PlaceTrain(host);
        // SkipButton closes the tutorial that level 1 opens after two seconds, and the game speed
        // is then raised six times.
        Run(host, "wait 2", "click SkipButton");
        for (int i = 0; i < 6; i++) Run(host, "call GameRoot.OnIncreaseGameSpeedButtonClick");
        var train = Game.mTrainManager.Trains.Single();
        var civic = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Civic);
        // Runs frames one at a time until some wagon carries cargo, for at most 3000 frames.
        for (int i = 0; i < 3000 && train.Wagons.Sum(w => w.CargoContainer.GetTotalCount()) == 0; i++) host.Frames(1);
        // the delete mode pauses the game, so no new passengers appear while the route goes
        Run(host, "click DeleteRouteButton", "mouse grid 16 19");
        // Counts are taken while paused so the later sums can be compared exactly: every passenger
        // on board must go back to a civic station and into the statistics' waiting count.
        int onBoard = train.Wagons.Sum(w => w.CargoContainer.GetTotalCount()), waiting = civic.Sum(s => s.CargoContainer.GetTotalCount());
        Assert.True(onBoard > 0);
        Run(host, "mouse click 0", "key press Escape");
        Assert.Equal(0, Game.mTrainManager.GetTrainCount());
        Assert.Equal(waiting + onBoard, civic.Sum(s => s.CargoContainer.GetTotalCount()));
        Assert.Equal(waiting + onBoard, Game.Statistics.GetCargoAwait(Cargo.Type.Passanger));
    }

    [Fact]
    public void TheRouteListDeleteButtonDeletesItsRoute()
    {
        var host = LevelWithLoop();
        Run(host, "key press R");
        ClickRoute(host);
        Run(host, "key press Escape", "click RouteListButton");
        // The route list shows the route with its two civic stations.
        Assert.Contains("CivicStationsCountText: 2", host.Execute("texts RouteListPanel"));
        Run(host, "click DeleteRoute");
        Assert.Equal(0, Routes.RouteCount());
    }

    [Fact]
    public void WhereRoutesOverlapTheWheelPicksTheOneAClickDeletes()
    {
        var host = LevelWithLoop();
        Run(host, "key press R");
        ClickRoute(host);
        // A second identical route lies on the same track, so both are under (16,19).
        ClickRoute(host);
        Run(host, "key press Escape", "click DeleteRouteButton", "mouse grid 16 19");
        Route first = Routes.GetRoute(0), second = Routes.GetRoute(1);
        Assert.True(GameObject.Find("RouteSelectPanel") != null);
        // Selection starts on the later route; one wheel step moves it to the first, and only the
        // selected route's line is shown, so the click deletes the first and the second moves to
        // index 0.
        Assert.Same(second, Game.mGameRoot.GetSelectedRoute());
        Run(host, "wheel 1", "frames 1");
        Assert.Same(first, Game.mGameRoot.GetSelectedRoute());
        Assert.True(first.LineRendererObject.activeSelf && !second.LineRendererObject.activeSelf);
        Run(host, "mouse click 0");
        Assert.Same(second, Routes.GetRoute(0));
        Assert.Equal(1, Routes.RouteCount());
    }
}
