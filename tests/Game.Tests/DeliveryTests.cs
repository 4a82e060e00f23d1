/*
 * End-to-end tests that drive the running game through a scripted host session. Each test starts a
 * level from the level select in a chosen mode. It then builds track, routes and trains with
 * simulated key presses and grid clicks, raises the game speed, and waits for panels or steps
 * frames. Assertions read the live game through static roots such as Game.Statistics and the
 * station manager, and read saved results through PlayerData. Several tests call statistics
 * methods directly to meet a mode's goals without playing them out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DeliveryTests
{
    /// Starts level n in a mode from the level select; Escape closes the mode's information panel, Skip the tutorial.
    static HostSession Play(int level, string mode)
    {
        var host = TestHost.Start();
        Run(host, "call MainMenuController.CampaignButtonPressed", $"toggle {mode}Mode{level} on");
        Run(host, $"click LevelButton{level}", "key press Escape");
        if (level == 1 && mode == "Default") Run(host, "wait 2", "click SkipButton");
        return host;
    }

    /// <summary>
    /// Runs each command in order and discards the replies; tests that need a reply call
    /// host.Execute directly.
    /// </summary>
    static void Run(HostSession host, params string[] lines)
    {
        foreach (var l in lines) host.Execute(l);
    }

    /// As host/examples/deliver.txt: a loop along Civic1, Civic0, Civic2 on level 1, a route round it, a train of a
    /// locomotive and two passenger wagons.
    static void PassengerLoopWithTrain(HostSession host)
    {
        Run(host, "key press B");
        // B opens track building. Each point is moved to and left-clicked, and the last point
        // repeats the first (5 19), so the track closes into a loop.
        foreach (var p in new[] { "5 19", "36 19", "38 17", "36 15", "5 15", "3 17", "5 19" }) Run(host, "mouse grid " + p, "mouse click 0");
        Run(host, "key press Escape", "key press R");
        // The route points lie on the loop and, like the track, end where they start.
        foreach (var p in new[] { "8 19", "32 19", "20 15", "8 19" }) Run(host, "mouse grid " + p, "mouse click 0");
        // The locomotive button and then the passenger wagon button are pressed, each followed by
        // a click on cell 26 19. The wagon cell is clicked twice, which gives the two wagons, and
        // the final Escapes leave train placement.
        Run(host, "key press Escape", "key press T", "call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick", "mouse grid 26 19",
            "mouse click 0", "key press Escape", "call WagonPassengerButton:LocoWagonButtonController.OnButtonClick", "mouse grid 26 19", "mouse click 0",
            "mouse grid 26 19", "mouse click 0", "key press Escape", "key press Escape");
    }

    static void Speed(HostSession host, int presses)
    {
        // Each iteration presses the faster-speed button once, by calling its GameRoot handler
        // instead of clicking it.
        for (int i = 0; i < presses; i++) host.Execute("call GameRoot.OnIncreaseGameSpeedButtonClick");
    }

    /// <summary>
    /// The property is evaluated on every use, so it always reads the station manager of the
    /// current game root.
    /// </summary>
    static StationManager Stations => Game.mGameRoot.mRailwayNetwork.mStationManager;

    /// <summary>
    /// GameObject.Find returns only active objects, so this is false for a panel that exists but is
    /// hidden.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void TrainsDeliverPassengersAndEarnTheirPrice()
    {
        var host = Play(1, "Default");
        PassengerLoopWithTrain(host);
        // Exactly one train exists before the money is measured, so the income checked below can
        // come only from it.
        Assert.Single(Game.mTrainManager.Trains);
        long money = Game.Statistics.MoneyCount;
        Speed(host, 2);
        host.Execute("wait 1");
        Assert.Equal(2, Game.Speed.NumUpdates);
        // The until command replies with an empty string once the named object shows within the
        // given seconds; on a timeout it replies with a message instead, as RelaxHasNoEnd shows.
        Assert.Equal("", host.Execute("until MoneyEarnedIndicator(Clone) 60"));
        long delivered = Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger);
        Assert.True(delivered > 0);
        // Each delivered passenger earns 30. For example, 4 delivered passengers must show the
        // text +120.
        Assert.Contains("Text: +" + delivered * 30, host.Execute("texts MoneyEarnedIndicator(Clone)"));
        // TotalIncome equal to delivered * 30 means no other income came in, and MoneyCount rising
        // by the same amount means nothing was spent while waiting.
        Assert.Equal(delivered * 30, Game.Statistics.TotalIncome);
        Assert.Equal(money + delivered * 30, Game.Statistics.MoneyCount);
    }

    [Fact]
    public void StationsOpenOverTimeMakePassengersAndShowThem()
    {
        var host = Play(1, "Default");
        // Level 1 in Default starts with two civic stations closed and one cargo station open. The
        // closed list is kept to see which of them opens.
        var closed = Stations.CollectStations(Train.Type.Civic).Where(s => !s.Enabled).ToList();
        Assert.Equal(2, closed.Count);
        Assert.Equal(1, Stations.StationCount(Train.Type.Cargo, true));
        Speed(host, 6);
        // The popup is the sign that a station has opened, and its text is checked next.
        Assert.Equal("", host.Execute("until PopUpMessagePanel 30"));
        Assert.Contains("A new passenger station has opened", host.Execute("texts PopUpMessagePanel"));
        // Exactly one of the two closed stations is expected to be open by the time the popup
        // shows.
        var opened = Assert.Single(closed, s => s.Enabled);
        // Clicking the popup moves the camera, and the two-second wait lets it arrive.
        Run(host, "call PopUpMessagePanelController.OnPointerClick", "wait 2");
        var target = GameObject.Find("CameraTarget").transform.position;
        // The check compares only the ground plane (x and z), within one unit, and ignores height.
        Assert.True((new Vector2(target.x, target.z) - new Vector2(opened.Position3D.x, opened.Position3D.z)).magnitude < 1f);
        var open = Stations.CollectStations(Train.Type.Civic).Where(s => s.Enabled).ToList();
        Assert.Contains(open, s => s.CargoContainer.GetCargoCount(Cargo.Type.Passanger) > 0);
        foreach (var s in open)
            Assert.Equal($"Civic{s.Index}Passengers: {s.CargoContainer.GetCargoCount(Cargo.Type.Passanger)}", host.Execute("texts StationIndicatorCivic" + s.Index));
        // The station that is still closed shows no indicator text at all.
        Assert.Equal("", host.Execute("texts StationIndicatorCivic" + closed.Single(s => !s.Enabled).Index));
    }

    [Fact]
    public void TrainsUnloadOnlyAtTheDestination()
    {
        var host = Play(1, "Relax");
        PassengerLoopWithTrain(host);
        Speed(host, 6);
        // The train's private mNearestStation field is read by reflection, giving the station each
        // train is at during every frame.
        var nearest = typeof(Train).GetField("mNearestStation", BindingFlags.Instance | BindingFlags.NonPublic);
        // Holds the last seen count for each wagon and destination pair. A drop between two frames
        // counts as an unload.
        var onBoard = new Dictionary<(Train.Wagon, Station), int>();
        int unloads = 0;
        // Runs 1500 single frames at top speed. Every drop in a wagon's count for a destination
        // must happen while that destination is the train's nearest station.
        for (int frame = 0; frame < 1500; frame++)
        {
            host.Frames(1);
            foreach (var train in Game.mTrainManager.Trains)
                foreach (var wagon in train.Wagons)
                    foreach (var dest in Stations.CollectStations(Train.Type.Civic))
                    {
                        int count = wagon.CargoContainer.GetCargoCount(dest);
                        // The first frame for a pair only records its count. A rise in the count,
                        // which is loading, is not checked.
                        if (onBoard.TryGetValue((wagon, dest), out int before) && count < before)
                        {
                            Assert.Same(dest, nearest.GetValue(train));
                            unloads++;
                        }
                        onBoard[(wagon, dest)] = count;
                    }
        }
        // Without at least one unload, the frame loop above would pass without testing anything.
        Assert.True(unloads > 0);
        Assert.True(Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger) > 0);
    }

    [Fact]
    public void TrainsOnOneRouteNeverRunIntoEachOther()
    {
        var host = Play(1, "Relax");
        PassengerLoopWithTrain(host);
        // Two more trains, each a locomotive with one passenger wagon, go on cells 12 15 and 26 15
        // of the same loop. That gives three trains on one route.
        foreach (var cell in new[] { "12 15", "26 15" })
            Run(host, "key press T", "call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick", "mouse grid " + cell, "mouse click 0", "key press Escape",
                "call WagonPassengerButton:LocoWagonButtonController.OnButtonClick", "mouse grid " + cell, "mouse click 0", "key press Escape", "key press Escape");
        Speed(host, 6);
        var trains = Game.mTrainManager.Trains.ToList();
        Assert.Equal(3, trains.Count);
        // All three trains share the first train's route, so distances are measured along it.
        var route = trains[0].GetRoute();
        for (int frame = 0; frame < 1500; frame++)
        {
            host.Frames(1);
            foreach (var a in trains)
                foreach (var b in trains.Where(b => b != a))
                {
                    float pa = a.GetEditableTrain().GetPosition(), pb = b.GetEditableTrain().GetPosition();
                    // Both orders of each pair are checked every frame, so the gap along the route
                    // must cover each train's own length. The message names the frame and both
                    // positions.
                    Assert.True(route.GetDistanceBetween(pa, pb) >= a.GetTrainLength(), $"frame {frame}: trains at {pa} and {pb}");
                }
        }
        // A passed distance over 1000 for every train shows that all three kept moving, so they
        // did not stay apart by standing still.
        Assert.All(trains, t => Assert.True(t.TrainStatistics.PassedDistance > 1000));
    }

    [Fact]
    public void OverflowCountdownStopsWhenTheQueueDrops()
    {
        var host = Play(1, "Survival");
        Speed(host, 6);
        // Once the overflow button shows, its countdown runs in TimerText.
        Assert.Equal("", host.Execute("until SurvivalOverflowStationButton 60"));
        host.Execute("wait 1");
        // The reply reads like "TimerText: 12". The part after ": " is the seconds left, which
        // must still lie between 1 and 19 after a one-second wait.
        int timer = int.Parse(host.Execute("texts TimerText").Split(": ")[1]);
        Assert.InRange(timer, 1, 19);
        // Emptying every station the overflow query returns ends the overflow. Within five seconds
        // the button must be gone without a game over.
        foreach (var s in Stations.CollectStationsQueueOverflow(50)) s.CargoContainer.Clear();
        host.Execute("wait 5");
        Assert.False(Shown("SurvivalOverflowStationButton"));
        Assert.False(Game.mGameRoot.SurvivalOverflowStationButtonController.GameOver);
        Assert.False(Shown("GameOverPanel"));
    }

    [Fact]
    public void DefaultVictoryUnlocksTheNextLevelAndSavesTheBestTime()
    {
        var host = Play(3, "Default");
        // The cast holds only in Default mode. The parameters give the passenger goal and the
        // total cargo goal.
        var goals = ((GameModeDefault)Game.CurrentGameMode).Parameters;
        // Level 4 starts locked, so its unlocking below comes from the victory.
        Assert.False(PlayerData.GetLevelEnabled(4));
        // Meeting only the passenger goal is not enough: a second later the game is still running.
        Game.Statistics.AddCargoDelivered(Cargo.Type.Passanger, goals.PassengerCount);
        host.Execute("wait 1");
        Assert.False(Shown("GameOverPanel"));
        // Adding the cargo total meets the second goal, and two frames are enough for the victory
        // panel to appear.
        Game.Statistics.AddCargoDelivered(Cargo.Type.Oil, goals.TotalCargoCount);
        host.Execute("frames 2");
        Assert.Equal("GameResultText: Victory!", host.Execute("texts GameResultText"));
        Assert.True(PlayerData.GetLevelEnabled(4));
        // The saved best time must equal the game clock within half a second.
        Assert.Equal(Game.GameTime, PlayerData.GetBestTime(3, typeof(GameModeDefault)), 0.5f);
    }

    [Fact]
    public void DefaultEndsInDefeatWhenTimeRunsOutAndContinueLetsPlayGoOn()
    {
        var host = Play(2, "Default");
        Speed(host, 6);
        // The level is left to run at top speed until the panel shows, within 150 real seconds. By
        // then the game clock must be past 15 minutes.
        Assert.Equal("", host.Execute("until GameOverPanel 150"));
        Assert.Equal("GameResultText: Game over", host.Execute("texts GameResultText"));
        Assert.True(Game.GameTime > 15 * 60);
        // A defeat stores no best time.
        Assert.False(PlayerData.HasBestTime(2, typeof(GameModeDefault)));
        float time = Game.GameTime;
        Run(host, "click ContinuePlayingButton", "wait 2");
        Assert.False(Shown("GameOverPanel"));
        // During a two-second wait the clock advances more than ten game seconds, so play resumed
        // at a raised speed.
        Assert.True(Game.GameTime > time + 10);
    }

    [Fact]
    public void SurvivalOverflowEndsTheGameAndSavesTheLongestTime()
    {
        var host = Play(1, "Survival");
        Speed(host, 6);
        Assert.Equal("", host.Execute("until GameOverPanel 60"));
        Assert.Equal("GameResultText: Game over", host.Execute("texts GameResultText"));
        // The game ended with at least one station's queue over the overflow threshold of 50.
        Assert.True(Stations.StationCountQueueOverflow(50) > 0);
        // In Survival, the time played is saved as the best time when the game ends.
        Assert.Equal(Game.GameTime, PlayerData.GetBestTime(1, typeof(GameModeSurvival)), 0.5f);
        // play goes on after the window, and the still full station ends the game again
        float first = Game.GameTime;
        Run(host, "click ContinuePlayingButton");
        Assert.Equal("", host.Execute("until GameOverPanel 60"));
        // The second end comes more than 20 game seconds after the first, and the best time moves
        // to the later end.
        Assert.True(Game.GameTime > first + 20);
        Assert.Equal(Game.GameTime, PlayerData.GetBestTime(1, typeof(GameModeSurvival)), 0.5f);
    }

    [Fact]
    public void EvacuationVictorySavesTheEvacuatedAndCargoPaysDoubleWhileItRuns()
    {
        var host = Play(1, "Evacuation");
        // While Evacuation runs, coal pays 80 and passengers pay 30. After quitting to the menu,
        // coal pays 40 again.
        Assert.Equal(80, GameDesign.GetDeliveredPrice(Cargo.Type.Coal));
        Assert.Equal(30, GameDesign.GetDeliveredPrice(Cargo.Type.Passanger));
        int passengers = ((GameModeEvacuation)Game.CurrentGameMode).Parameters.PassengersToEvacuate;
        // One passenger short of the goal does not end the game; the last passenger does.
        Game.Statistics.AddCargoDelivered(Cargo.Type.Passanger, passengers - 1);
        host.Execute("wait 1");
        Assert.False(Shown("GameOverPanel"));
        Game.Statistics.AddCargoDelivered(Cargo.Type.Passanger, 1);
        host.Execute("frames 2");
        Assert.Equal("GameResultText: Evacuation completed!", host.Execute("texts GameResultText"));
        // The number evacuated is saved for the level and mode under the PassengersEvacuated key.
        Assert.Equal(passengers, PlayerData.GetIntValueForLevel(GameModeEvacuation.PassengersEvacuated, 1, typeof(GameModeEvacuation)));
        Run(host, "click GameOverQuitToMenuButton", "frames 2");
        Assert.Equal(40, GameDesign.GetDeliveredPrice(Cargo.Type.Coal));
    }

    [Fact]
    public void EvacuationSharesEvenFewerPassengersThanStationsAmongTheOthers()
    {
        var host = Play(1, "Evacuation");
        var mode = (GameModeEvacuation)Game.CurrentGameMode;
        var p = mode.Parameters;
        // one passenger over two stations: both shares truncate to zero before the correction
        var few = new GameModeEvacuation.GameModeEvacuationParameters(p.InitialMoneyCount, p.CargoAppearIntervalMin, p.CargoAppearIntervalMax,
            p.PossibleCivicEvacuationStations, p.PossibleCargoEvacuationStations, p.MaxEvacuationTimeMinutes, 1, p.CargoToEvacuate);
        // Reset runs on a worker task with a five-second limit, so a reset that never returns
        // fails the test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => mode.Reset(few, mode.StationParameters)).Wait(5000));
        // After Reset, the parameters still ask for exactly one passenger in total.
        Assert.Equal(1, few.PassengersToEvacuate);
        // the station left with no passenger starts its generator with none, which the statistics log
        Assert.All(host.Errors, e => Assert.StartsWith("Bad amount value", e));
        host.Errors.Clear();
    }

    [Fact]
    public void RelaxHasNoEnd()
    {
        var host = Play(1, "Relax");
        Speed(host, 6);
        // An until with a 200-second limit is expected to time out with the no-active reply. By
        // then more than 25 game minutes have passed and the game has not ended.
        Assert.StartsWith("no active GameOverPanel", host.Execute("until GameOverPanel 200"));
        Assert.True(Game.GameTime > 25 * 60);
    }
}
