/*
 * Drives level 1 through a scripted test host, sending text commands for keys, mouse and UI
 * clicks, then checks the railway network's path grid, the money and the edit mode. Each test
 * starts a fresh host through Level1, which opens the campaign's first level and presses Escape.
 * The static helpers read the network from the global game root, so they only mean something once
 * a level is loaded. Tests lay track either through the UI (key B and clicks) or by calling
 * BuildNewPath directly, and check the result with HasLink on neighbouring grid cells.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using SampleType = RailwaySamplePool.SampleType;

public class RailwayTests
{
    /// <summary>
    /// Starts a host and runs the menu commands that open level 1; later commands go through the
    /// returned host, while game state is read through the static Game object.
    /// </summary>
    static HostSession Level1()
    {
        var host = TestHost.Start();
        Run(host, "call MainMenuController.CampaignButtonPressed", "click LevelButton1", "key press Escape");
        return host;
    }

    static void Run(HostSession host, params string[] lines)
    {
        foreach (var l in lines) host.Execute(l);
    }

    /// <summary>
    /// Moves the mouse to a grid cell and presses button 0; the tests send button 1 separately to
    /// cancel.
    /// </summary>
    static void Click(HostSession host, int x, int y) => Run(host, $"mouse grid {x} {y}", "mouse click 0");

    /// <summary>
    /// Read on each use, so it follows whatever level the latest host loaded.
    /// </summary>
    static RailwayNetwork Network => Game.mGameRoot.mRailwayNetwork;

    static PathGrid.Point P(int x, int y) => Network.mPathGrid.GetPoint(x, y);

    /// <summary>
    /// True when the grid holds a link between the two cells; tests check single steps such as
    /// (4,10)-(5,10) to see whether track was laid there.
    /// </summary>
    static bool Link(int x1, int y1, int x2, int y2) => Network.mPathGrid.HasLink(x1, y1, x2, y2);

    /// <summary>
    /// Builds without the UI, discarding the out value; the bool tells whether the path was built,
    /// which SegmentCostingMoreThanTheMoneyLeftIsNotBuilt shows depends on the money left.
    /// </summary>
    static bool Build(int x1, int y1, int x2, int y2) => Network.BuildNewPath(new Vector2Int(x1, y1), new Vector2Int(x2, y2), out _);

    [Fact]
    public void KeyBBuildsTrackBetweenClicksForItsPriceAndEscapeOrRightButtonCancels()
    {
        var host = Level1();
        // Entering build mode stops game time, as the next assert checks.
        Run(host, "key press B");
        Assert.Equal(0f, Time.timeScale);
        Click(host, 4, 10);
        Run(host, "mouse grid 14 12");
        // Hovering the second point shows the price before any click; the click then takes exactly
        // that price from the starting 10000.
        Assert.Equal("PriceText: 390", host.Execute("texts PriceText"));
        Run(host, "mouse click 0");
        Assert.Equal(10000 - 390, Game.Statistics.MoneyCount);
        // The track runs straight from (4,10) to (12,10), then as one link from (12,10) to
        // (14,12).
        Assert.True(Link(4, 10, 5, 10) && Link(11, 10, 12, 10) && Link(12, 10, 14, 12));
        // The next segment starts from the last end point (14,12) and runs to (14,30); the link at
        // (14,26)-(14,27) is a bridge piece.
        Click(host, 14, 30);
        Assert.Equal(SampleType.BridgeVSmallMid, P(14, 26).GetNeighbour(P(14, 27)).type);
        Assert.NotNull(GameObject.Find("StartMarker"));
        // A right click drops the pending start point but stays in build mode; only Escape leaves
        // it.
        Run(host, "mouse click 1");
        Assert.Null(GameObject.Find("StartMarker"));
        Assert.Equal(GameRoot.EditMode.BuildRailway, Game.mGameRoot.GetEditMode());
        Run(host, "key press Escape");
        Assert.Equal(GameRoot.EditMode.InGame, Game.mGameRoot.GetEditMode());
    }

    [Fact]
    public void DeleteModeDragDeletesTrackInsideWithTheRouteOverItAndCtrlClickOnePiece()
    {
        var host = Level1();
        // Four segments close a loop through (4,10), (14,12), (12,19) and (2,17), plus a separate
        // straight line from (20,4) to (30,4) for the ctrl-click part.
        Assert.True(Build(4, 10, 14, 12) && Build(14, 12, 12, 19) && Build(12, 19, 2, 17) && Build(2, 17, 4, 10) && Build(20, 4, 30, 4));
        // The fifth route point repeats the first, (8,19), closing the route so that RouteCount
        // becomes 1.
        foreach (var p in new[] { (8, 19), (14, 14), (8, 10), (2, 14), (8, 19) }) Network.BuildRoutePutNextPosition(new Vector2Int(p.Item1, p.Item2));
        Assert.Equal(1, Game.mGameRoot.mRouteManager.RouteCount());
        // Links with both cells inside the dragged rectangle from (13,13) to (15,16) are removed,
        // links crossing its edge stay, and the route running over them is deleted.
        Run(host, "click DeleteRailwayButton", "mouse grid 13 13", "mouse down 0", "mouse grid 15 16", "mouse up 0");
        Assert.False(Link(14, 13, 14, 14) || Link(14, 15, 14, 16));
        Assert.True(Link(14, 12, 14, 13) && Link(14, 16, 14, 17));
        Assert.Equal(0, Game.mGameRoot.mRouteManager.RouteCount());
        // The piece object is taken before the ctrl-click so the test can check afterwards that it
        // is gone.
        var piece = P(22, 4).GetNeighbour(P(23, 4)).sample;
        // Holding left control and clicking a world position on the straight line deletes only the
        // one piece under it, leaving its neighbours.
        Run(host, "key down LeftControl", "mouse world 25 0 -160", "mouse click 0", "key up LeftControl");
        Assert.False(Link(22, 4, 23, 4));
        Assert.True(Link(21, 4, 22, 4) && Link(23, 4, 24, 4));
        // Unity's overloaded == reports a destroyed object as null, hence this form rather than
        // Assert.Null.
        Assert.True(piece == null);
    }

    [Fact]
    public void SegmentOverABlockedCellIsNotBuiltWhereTheSameSegmentBesideItIs()
    {
        var host = Level1();
        // The row-12 segment from (16,12) to (22,12) crosses this blocked cell; the same segment
        // at row 15 is built.
        Assert.Equal(PathGrid.Point.PType.Blocked, P(18, 12).GetPointType());
        Run(host, "key press B");
        Click(host, 16, 12);
        Click(host, 22, 12);
        // Not even the part before the blocked cell is laid, and no money is spent.
        Assert.False(Link(16, 12, 17, 12) || Link(17, 12, 18, 12));
        Assert.Equal(10000, Game.Statistics.MoneyCount);
        // The right click clears the pending start so the next click begins a fresh segment.
        Run(host, "mouse click 1");
        Click(host, 16, 15);
        Click(host, 22, 15);
        Assert.True(Link(17, 15, 18, 15));
        Assert.Equal(10000 - 180, Game.Statistics.MoneyCount);
    }

    [Fact]
    public void SegmentCostingMoreThanTheMoneyLeftIsNotBuilt()
    {
        Level1();
        // Leaves 100 of the starting 10000.
        Assert.True(Game.Statistics.SpendMoney(9900));
        // The ten-cell segment costs more than 100, so nothing is built or charged; the three-cell
        // one costs 90, leaving 10.
        Assert.False(Build(4, 10, 14, 10));
        Assert.False(Link(4, 10, 5, 10));
        Assert.Equal(100, Game.Statistics.MoneyCount);
        Assert.True(Build(4, 10, 7, 10));
        Assert.Equal(10, Game.Statistics.MoneyCount);
    }

    /// A side piece runs one cell across and four along; its type must be the one whose middle points
    /// (PathGrid.GetLinkMiddlePoints) lead from its start to its finish and sit round the piece's centre.
    [Fact]
    public void SidePieceTypeMatchesPathGridMiddlePointsInEveryDirection()
    {
        Level1();
        // Each case moves four cells along one axis and one along the other, covering eight
        // directions: the first four change y by 4 and x by 1, the last four change x by 4 and y
        // by 1.
        var cases = new[] { (24, 9, 25, 13), (29, 9, 28, 13), (32, 13, 33, 9), (37, 13, 36, 9), (1, 1, 5, 2), (12, 1, 8, 2), (14, 2, 18, 1), (25, 2, 21, 1) };
        foreach (var (x1, y1, x2, y2) in cases)
        {
            Assert.True(Build(x1, y1, x2, y2));
            var link = P(x1, y1).GetNeighbour(P(x2, y2));
            // along is true when the piece runs four cells in y; same is true when x and y change
            // with the same sign. For (24,9)->(25,13) both hold, so ConnectLR is expected; for
            // (1,1)->(5,2) along is false and same true, giving ConnectDU.
            bool along = Math.Abs(y2 - y1) == 4, same = (x2 > x1) == (y2 > y1);
            Assert.Equal(along ? (same ? SampleType.ConnectLR : SampleType.ConnectRL) : (same ? SampleType.ConnectDU : SampleType.ConnectUD), link.type);
            Vector2[] points = P(x1, y1).GetLinkMiddlePoints(P(x2, y2));
            Vector2 start = P(x1, y1).GetPosition2D(), finish = P(x2, y2).GetPosition2D();
            // Every step between consecutive middle points must move in the same x and y direction
            // as start to finish, so the points run in order.
            for (int i = 1; i < points.Length; i++)
            {
                Assert.Equal(Math.Sign(finish.x - start.x), Math.Sign(points[i].x - points[i - 1].x));
                Assert.Equal(Math.Sign(finish.y - start.y), Math.Sign(points[i].y - points[i - 1].y));
            }
            Assert.True(points.All(p => p.x > Math.Min(start.x, finish.x) && p.x < Math.Max(start.x, finish.x)));
            // The piece's object sits at the third middle point, its world z compared with the
            // point's y.
            Assert.Equal(new Vector2(link.sample.transform.position.x, link.sample.transform.position.z), points[2]);
        }
    }
}
