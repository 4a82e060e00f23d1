/*
 * Integration tests that drive level 1 of the railway game through a host session's text commands,
 * then check the game's statics directly rather than the host. Each test builds a looped track
 * with a route around it using LevelWithRoute, opens the train editor with T and buys pieces with
 * BuyTrain. It then asserts on money, unplaced stock, depot entries, speed and the order of pieces
 * in a train. The static accessors below read global game state, so they describe whichever
 * session the test last started.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrainTests
{
    /// <summary>
    /// Calls a button's click handler to pick a locomotive or a passenger wagon for placement; each
    /// later mouse click at a grid cell places one piece there.
    /// </summary>
    const string Loco = "call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick";
    const string Wagon = "call WagonPassengerButton:LocoWagonButtonController.OnButtonClick";

    /// Level 1 with a loop of track through two stations and a route around it (as host/examples/trains.txt builds them).
    static HostSession LevelWithRoute()
    {
        var host = TestHost.Start();
        // Turning the random-colour toggle off keeps new pieces in TrainColor0, which the colour
        // test expects for the wagons it does not paint.
        Run(host, "call MainMenuController.CampaignButtonPressed", "click LevelButton1", "key press Escape", "wait 2", "click SkipButton",
            "toggle RandomColorToNewTrainToggle off", "click BuildRailwayButton");
        // The first Corners call lays track in build mode; the second, after MakeRouteButton,
        // clicks the same cells again to make the route along that track.
        Corners(host);
        Run(host, "click MakeRouteButton");
        Corners(host);
        Run(host, "key press Escape");
        return host;
    }

    static void Corners(HostSession host)
    {
        // Five cells for four segments: the last repeats the first, so the track closes into a
        // loop.
        foreach (var p in new[] { "24 20", "36 14", "24 8", "12 14", "24 20" }) Run(host, "mouse grid " + p, "mouse click 0");
    }

    static void Run(HostSession host, params string[] lines)
    {
        foreach (var l in lines) host.Execute(l);
    }

    /// In the editor: a locomotive and `wagons` passenger wagons placed at grid cell `cell` of the route.
    static void BuyTrain(HostSession host, string cell, int wagons)
    {
        // Escape ends locomotive placement before wagon mode starts at the same cell; with wagons
        // at 0 no wagon is clicked, which leaves a locomotive-only train.
        Run(host, Loco, "mouse grid " + cell, "mouse click 0", "key press Escape", Wagon, "mouse grid " + cell);
        for (int i = 0; i < wagons; i++) Run(host, "mouse click 0");
        Run(host, "key press Escape");
    }

    /// <summary>
    /// A snapshot array, so indexes such as Trains[1] stay fixed while the test changes trains.
    /// </summary>
    static Train[] Trains => Game.mTrainManager.Trains.ToArray();

    /// <summary>
    /// Names follow the Wagons order with Unity's "(Clone)" suffix removed; a new train lists its
    /// wagons first and its locomotive last.
    /// </summary>
    static string Pieces(Train train) => string.Join(" ", train.Wagons.Select(w => w.mObject.name.Replace("(Clone)", "")));

    static long Money => Game.Statistics.MoneyCount;

    /// <summary>
    /// Counts the pieces of one prefab kind that are held in stock rather than placed in a train.
    /// </summary>
    static int Stock(string kind) => Game.mTrainManager.GetNumWagonsInDepo(Prefabs.Kind(kind));

    /// <summary>
    /// Counts depot trains through their list elements in the UI, skipping any element that has no
    /// train.
    /// </summary>
    static TrainInDepoListElementController[] Depot =>
        Engine.AllGameObjects().Select(g => g.GetComponent<TrainInDepoListElementController>()).Where(c => c != null && c.mTrain != null).ToArray();

    [Fact]
    public void TrainEditorBuysPiecesIntoATrainThatRunsWhenTheEditorCloses()
    {
        var host = LevelWithRoute();
        long money = Money;
        Run(host, "key press T");
        Assert.Equal(GameRoot.EditMode.TrainEditor, Game.mGameRoot.GetEditMode());
        Assert.False(GameObject.Find("WagonOilButton") != null, "level 1 offers no oil wagon");
        BuyTrain(host, "30 20", 2);
        // Each piece's price is rounded on its own: one locomotive at 1000 times its factor, plus
        // twice the rounded 500 times the wagon factor.
        Assert.Equal(money - Mathf.RoundToInt(1000 * GameDesign.LocomotivePriceFactor.Value) - 2 * Mathf.RoundToInt(500 * GameDesign.WagonPriceFactor.Value), Money);
        var train = Assert.Single(Trains);
        Assert.Equal("WagonPassenger WagonPassenger LocomotiveBasic", Pieces(train));
        float position = train.GetEditableTrain().GetPosition();
        // Closing the editor starts the train, and the wait gives it time to move off its editor
        // position.
        Run(host, "click TrainEditorButton", "wait 2");
        Assert.True(train.IsActive());
        Assert.NotEqual(position, train.GetEditableTrain().GetPosition());
    }

    [Fact]
    public void TrainEditorDragsRotatesAndColoursPieces()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 3);
        BuyTrain(host, "22 8", 2);
        var (first, second) = (Trains[0], Trains[1]);
        // A wagon dragged off the track goes to the stock; Ctrl-drag moves a whole train.
        Run(host, "mouse train 0 1", "mouse down 0", "mouse grid 30 30", "mouse up 0");
        // Three wagons became two, and the dragged one is now the single wagon in stock.
        Assert.Equal(2, first.GetNumWagons());
        Assert.Equal(1, Stock("WagonPassenger"));
        float position = second.GetEditableTrain().GetPosition();
        // Control is released right after mouse down, yet the whole train still moves, so the
        // key's state at the press decides the drag.
        Run(host, "key down LeftControl", "mouse train 1", "mouse down 0", "key up LeftControl", "mouse grid 14 8", "mouse up 0");
        Assert.NotEqual(position, second.GetEditableTrain().GetPosition());
        // Locomotive plus two wagons, unchanged by the move.
        Assert.Equal(3, second.GetNumLocoWagons());
        // The leading locomotive stays; a wagon turns.
        Run(host, "click RotateWagonButton", "mouse train 1 2", "mouse click 0", "mouse train 1 0", "mouse click 0", "click RotateWagonButton");
        // Wagons come first, so index 2 is the locomotive and index 0 a wagon; only index 0 turns.
        Assert.Equal(new[] { true, false, false }, second.Wagons.Select(w => w.Rotated));
        // A colour on one wagon; with Ctrl on the whole train.
        Run(host, "click SelectWagonColorButton", "click ColorButton3", "mouse train 0 0", "mouse click 0",
            "key down LeftControl", "click ColorButton5", "mouse train 1", "mouse click 0", "key up LeftControl");
        // Only piece 0 of the first train took colour 3.
        Assert.Equal(new[] { "TrainColor3", "TrainColor0", "TrainColor0" }, first.Wagons.Select(w => w.mOriginalMaterial.name));
        Assert.All(second.Wagons, w => Assert.Equal("TrainColor5", w.mOriginalMaterial.name));
    }

    [Fact]
    public void DepotHoldsTrainsOfADeletedRouteAndUnplacedPiecesAndSellsThemForHalf()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 1);
        BuyTrain(host, "22 8", 1);
        // The assertion that follows shows this locomotive went to stock and did not become a
        // third train.
        Run(host, Loco, "mouse grid 36 14", "mouse click 0", "key press Escape", "click TrainEditorButton");
        Assert.Equal(1, Stock("LocomotiveBasic"));
        // Deleting the route by a click on one of its cells sends both of its trains to the depot.
        Run(host, "click DeleteRouteButton", "mouse grid 12 14", "mouse click 0", "key press Escape");
        Assert.Empty(Trains);
        Assert.Equal(2, Depot.Length);
        // Splitting a depot train moves its pieces to stock: locomotives go from 1 to 2 and wagons
        // from 0 to 1, and one depot train is left.
        Run(host, "key press T", "call TrainInDepoListElementController.OnSplitTrainToWagonsButtonClicked");
        Assert.Equal(2, Stock("LocomotiveBasic"));
        Assert.Equal(1, Stock("WagonPassenger"));
        long money = Money;
        float sell = GameDesign.LocoWagonSellPriceFactor.Value;
        Run(host, "call TrainInDepoListElementController.OnSellTrainButtonClicked");
        Assert.Empty(Depot);
        // The sold train holds one locomotive and one wagon, each priced at its base value times
        // the sell factor and rounded separately.
        Assert.Equal(money + Mathf.RoundToInt(1000 * sell) + Mathf.RoundToInt(500 * sell), Money);
        Run(host, "call WagonPassengerButton:LocoWagonButtonController.OnSellButtonClicked");
        Assert.Equal(0, Stock("WagonPassenger"));
        // Selling the stocked wagon adds one more rounded wagon sale.
        Assert.Equal(money + Mathf.RoundToInt(1000 * sell) + 2 * Mathf.RoundToInt(500 * sell), Money);
    }

    [Fact]
    public void TrainListAndStatisticsPanelMoveTrainsToTheDepotOrSellThem()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 1);
        BuyTrain(host, "22 8", 1);
        var (first, second) = (Trains[0], Trains[1]);
        // The move-to-depot call acts on the first listed train, as the next assertion shows; the
        // sell call then removes the other train.
        Run(host, "click TrainEditorButton", "wait 1", "click TrainListButton", "call TrainListElementController.OnMoveTrainToDepoClicked");
        Assert.Equal(first, Assert.Single(Depot).mTrain);
        long money = Money;
        Run(host, "call TrainListElementController.OnSellTrainClicked", "click TrainListButton");
        Assert.Empty(Trains);
        Assert.Equal(money + 750, Money);
        // The depot train runs again; a click on it opens its statistics panel, whose camera follow ends when the panel
        // moves it back, then sells it.
        for (int i = 0; i < 2; i++)
        {
            // Each pass takes the train out of the depot, places it at 26 20, leaves the editor
            // and clicks the train by its Index to select it.
            Run(host, "key press T", "call TrainInDepoListElementController.OnTrainViewInDepoClicked", "mouse grid 26 20", "mouse click 0",
                "click TrainEditorButton", "wait 1", "mouse train " + first.Index, "mouse click 0");
            Assert.Same(first, Game.mTrainManager.SelectedTrain);
            Assert.Contains("TrainTypeL: Passenger train", host.Execute("texts TrainStatisticsPanel"));
            Run(host, "toggle FollowToggle on");
            Assert.Same(first, Game.mGameRoot.CameraController.FollowedTrain);
            // The first pass sends the train back to the depot and the second sells it; both end
            // the camera follow and close the panel.
            Run(host, i == 0 ? "click MoveToDepoButton" : "click SellTrainButton");
            Assert.Null(Game.mGameRoot.CameraController.FollowedTrain);
            Assert.Null(GameObject.Find("TrainStatisticsPanel"));
        }
        Assert.Empty(Trains);
        Assert.Empty(Depot);
        // Two sales of 750, one for each train of one locomotive and one wagon.
        Assert.Equal(money + 1500, Money);
    }

    [Fact]
    public void LocomotivePullingPowerLimitsTheSpeed()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 6);
        var train = Assert.Single(Trains);
        // With six wagons the train still runs at the full 30.
        Assert.Equal(30f, train.TrainStatistics.CurrentMaxSpeed);
        Run(host, Wagon, "mouse grid 30 20", "mouse click 0", "key press Escape");
        // Wagons 70 over pulling power 60: 30 x 60 / (60 + 2 x 10).
        Assert.Equal(22.5f, train.TrainStatistics.CurrentMaxSpeed);
        // A second locomotive adds pulling power, which brings the speed back to 30.
        Run(host, Loco, "mouse grid 30 20", "mouse click 0", "key press Escape");
        Assert.Equal(2, train.GetNumLocomotives());
        Assert.Equal(30f, train.TrainStatistics.CurrentMaxSpeed);
    }

    [Fact]
    public void PiecesGoInWithWagonsBehindAndLocomotivesInFront()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 2);
        var train = Assert.Single(Trains);
        // A locomotive dropped over the wagons still goes in front of them; a wagon over the front locomotive goes behind both.
        Run(host, Loco, "mouse train 0 0", "mouse click 0", "key press Escape");
        Run(host, Wagon, "mouse train 0 3", "mouse click 0", "key press Escape");
        Assert.Equal("WagonPassenger WagonPassenger WagonPassenger LocomotiveBasic LocomotiveBasic", Pieces(train));
    }

    [Fact]
    public void PiecesAreRefusedWithoutMoney()
    {
        var host = LevelWithRoute();
        Run(host, "key press T");
        BuyTrain(host, "30 20", 0);
        // Leaves exactly 400, and the assertions show that this buys neither piece, so nothing is
        // added and nothing is spent.
        Game.Statistics.SpendMoney(Money - 400);
        Run(host, Wagon, "mouse grid 30 20", "mouse click 0", "key press Escape", Loco, "mouse grid 22 8", "mouse click 0", "key press Escape");
        Assert.Equal("LocomotiveBasic", Pieces(Assert.Single(Trains)));
        Assert.Equal(400, Money);
    }
}
