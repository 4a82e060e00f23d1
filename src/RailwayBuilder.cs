/*
 * Turns a drag from one grid point to another into a previewed railway and, on confirmation, into
 * built track. ShowNewPath picks a shape from the coordinate deltas: a straight line, an L-shaped
 * angle with a curved corner, a one-cell side connector, or a two-corner connection between
 * aligned endpoints. Each builder appends links and pooled sample objects to NewPath in matching
 * pairs, tinting valid ones green and invalid ones red and slightly raised. BuildNewPath
 * recomputes the preview, rechecks every link, charges the price and hands each sample from the
 * pool to the sample manager and the grid. ClearNewPath returns preview samples to the pool, and
 * every new preview starts with it.
 */
using System.Collections.Generic;
using UnityEngine;

class RailwayBuilder
{
    /// <summary>
    /// Pool that preview samples are acquired from and released back to; samples that get built are
    /// removed from it instead of being released.
    /// </summary>
    private RailwaySamplePool mSamplePool;

    /// <summary>
    /// Tints for preview samples: reddish for invalid links, greenish for valid ones; built track
    /// is reset to white.
    /// </summary>
    private Color INVALID_BUILD_COLOR = new Color(1.0f, 0.4f, 0.4f);
    private Color VALID_BUILD_COLOR = new Color(0.6f, 1.0f, 0.6f);
    private Color BUILDED_COLOR = Color.white;

    /// <summary>
    /// World position of grid point (0,0); the constructor copies the passed vector component by
    /// component.
    /// </summary>
    private Vector3 Offset;
    private PathGrid mPathGrid;
    /// <summary>
    /// Preview under construction; every builder calls AddLink and then AddSample, so index i of
    /// its links matches index i of its samples.
    /// </summary>
    private NewPathData NewPath;

    /// <summary>
    /// Spacing between neighbouring grid points in world units; the constructor overwrites this
    /// default.
    /// </summary>
    float CellSize = 10.0f;
    /// <summary>
    /// Lift applied to invalid preview samples so they sit 0.2 units higher than valid ones.
    /// </summary>
    Vector3 BadSampleOffset = new Vector3(0, 0.2f, 0);

    public RailwayBuilder(PathGrid pathGrid, RailwaySamplePool samplePool, Vector3 offset, float cellSize)
    {
        mPathGrid = pathGrid;
        CellSize = cellSize;
        mSamplePool = samplePool;
        Offset = new Vector3(offset.x, offset.y, offset.z);
        NewPath = new NewPathData(mSamplePool);
    }

    internal int GetNewPathPrice()
    {
        return NewPath.Price;
    }

    /// <summary>
    /// Rebuilds the preview for a drag from start to finish. Shape choice, for example:
    /// (2,3)-&gt;(2,8) is a vertical line, (1,1)-&gt;(4,3) an angle path, (0,0)-&gt;(1,6) a side
    /// path, and (0,0)-&gt;(1,2) matches no rule and leaves the preview empty.
    /// </summary>
    public void ShowNewPath(Vector2Int start, Vector2Int finish)
    {
        // Old preview samples go back to the pool first, so every call starts from an empty
        // NewPath.
        ClearNewPath();

        if (start.Equals(finish))
            return;

        int xDelta = Mathf.Abs(start.x - finish.x);
        int yDelta = Mathf.Abs(start.y - finish.y);

        // Far-apart endpoints first try the two-corner connection; if it does not apply, the shape
        // checks below still run, so (0,0)->(5,5) without matching track falls through to an angle
        // path.
        if (xDelta >= 4 && yDelta >= 4)
        {
            bool builded = BuildConnectPath(start.x, start.y, finish.x, finish.y);
            if (builded)
                return;

        }

        if (start.x == finish.x)
        {
            BuildVLine(start.x, start.y, finish.y);
        }
        else if (start.y == finish.y)
        {
            BuildHLine(start.y, start.x, finish.x);
        }
        else if (xDelta >= 2 && yDelta >= 2)
        {
            BuildAnglePath(start.x, start.y, finish.x, finish.y);
        }
        else if (xDelta == 1 && yDelta >= 4 || yDelta == 1 && xDelta >= 4)
        {
            if (BuildSidePath(start.x, start.y, finish.x, finish.y))
                return;
        }
        else
        {
            // this path is not allowed
        }
    }

    public void ClearNewPath()
    {
        foreach (GameObject sample in NewPath.Samples)
        {
            mSamplePool.Release(sample);
        }
        NewPath.Clear();
    }

    /// <summary>
    /// Builds the path previewed for start to finish and reports its cost. It returns false with
    /// price 0 when the preview is not correct, is empty, has a link the grid no longer accepts, or
    /// cannot be paid for; in those cases the preview samples stay in NewPath until ClearNewPath.
    /// </summary>
    public bool BuildNewPath(Vector2Int start, Vector2Int finish, out int price)
    {
        // The preview is recomputed rather than reused, so the links built always match the
        // current grid and these endpoints.
        ShowNewPath(start, finish);
        price = 0;

        if (!NewPath.IsCorrect)
            return false;

        if (NewPath.NumLinks() == 0)
            return false;

        // check again
        foreach (NewPathData.Link link in NewPath.Links)
        {
            if (!mPathGrid.CanAddLink(link.Start.x, link.Start.y, link.Finish.x, link.Finish.y, link.StartDirection, link.FinishDirection))
                return false;
        }

        // Money is spent only after every link has passed the checks, so a failed check never
        // charges.
        if (!Game.Statistics.SpendMoney(NewPath.Price))
            return false;

        price = NewPath.Price;

        // Relies on the paired order of links and samples in NewPath. Each sample leaves the
        // preview pool, is registered with the sample manager, and is added to the grid at the
        // link's 3D center.
        for (int i = 0; i != NewPath.NumLinks(); ++i)
        {
            GameObject sample = NewPath.GetSample(i);
            NewPathData.Link link = NewPath.GetLink(i);

            sample.GetComponent<Renderer>().material.color = BUILDED_COLOR;

            mSamplePool.Remove(sample);
            Game.mGameRoot.RailwaySampleManager.Add(sample);

            // For curve types this point lies on the arc; for other types it is the midpoint of
            // the two ends.
            Vector3 position = GetLinkCenter3D(link.Start.x, link.Start.y, link.Finish.x, link.Finish.y, link.SampleType);
            mPathGrid.AddLink(link.Start.x, link.Start.y, link.Finish.x, link.Finish.y,  position, link.StartDirection, link.FinishDirection, sample, link.SampleType);
        }
        // Cleared without releasing samples, because they now belong to the sample manager and the
        // grid rather than the pool.
        NewPath.Clear();
        return true;
    }

    /// <summary>
    /// Returns a representative point for a link. For Circle1-4 it offsets from the corner point
    /// with the smaller x and y by delta = cos(45°)*20 ≈ 14.14, or by 20 - delta ≈ 5.86, on each
    /// axis depending on the quadrant. That is the 45-degree point of a radius-20 arc centred on
    /// one corner of the link's box; for example, Circle2 gives corner + (14.14, 0, 5.86). The 20
    /// is fixed and does not follow CellSize.
    /// </summary>
    Vector3 GetLinkCenter3D(int x1, int y1, int x2, int y2, RailwaySamplePool.SampleType sampleType)
    {
        float cellSize = 20;
        float delta = Mathf.Cos(Mathf.PI / 4) * cellSize;
        Vector3 result;
        int smallX = Mathf.Min(x1,x2);
        int smallY = Mathf.Min(y1, y2);
        if (sampleType == RailwaySamplePool.SampleType.Circle1)
            result = GetPointCoord(smallX, smallY) + new Vector3(delta, 0, delta);
        else if (sampleType == RailwaySamplePool.SampleType.Circle2)
            result = GetPointCoord(smallX, smallY) + new Vector3(delta, 0, cellSize - delta);
        else if (sampleType == RailwaySamplePool.SampleType.Circle3)
            result = GetPointCoord(smallX, smallY) + new Vector3(cellSize - delta, 0, cellSize - delta);
        else if (sampleType == RailwaySamplePool.SampleType.Circle4)
            result = GetPointCoord(smallX, smallY) + new Vector3(cellSize - delta, 0, delta);
        else
            result = GetCoordBetween(x1, y1, x2, y2);
        return result;
    }

    /// <summary>
    /// Checks a link against the grid in three steps. First, the polyline start point -&gt; link
    /// center -&gt; finish point must not intersect existing links. Second, the placement must be
    /// allowed for this sample type. Third, the point check over the min/max box of the two ends
    /// must pass. Any failure returns false; for curves the middle point lies on the arc, so the
    /// intersection test follows the curve with two straight segments.
    /// </summary>
    bool CanAddNewLink(int px1, int py1, int px2, int py2, RailwaySamplePool.SampleType sampleType)
    {
        bool found = mPathGrid.HasLinkIntersection(px1, py1, px2, py2,
            mPathGrid.GetPoint(px1, py1).GetPosition2D(),
            MathUtil.ConvertToVector2(GetLinkCenter3D(px1, py1, px2, py2, sampleType)),
            mPathGrid.GetPoint(px2, py2).GetPosition2D());

        if (found)
            return false;

        if (!mPathGrid.CheckSampleTypePlacement(px1, py1, px2, py2, sampleType))
            return false;

        return mPathGrid.CheckPointsUnderBigSamples(new MathUtil.MinMax(px1, px2), new MathUtil.MinMax(py1, py2), sampleType);
    }

    /// <summary>
    /// Grid to world: (3,2) with Offset (-50,0,-50) and CellSize 10 gives (-20,0,-30).
    /// </summary>
    private Vector3 GetPointCoord(int x, int y)
    {
        return new Vector3(Offset.x + (x * CellSize), Offset.y, Offset.z + (y * CellSize));
    }

    /// <summary>
    /// Midpoint of two grid points: (3,2)-(4,2) with the same values gives (-15,0,-30).
    /// </summary>
    private Vector3 GetCoordBetween(int x1, int y1, int x2, int y2)
    {
        return new Vector3(Offset.x + (x1 + x2) * CellSize/2, Offset.y, Offset.z + (y1 + y2) * CellSize/2);
    }

    /// <summary>
    /// When both endpoints already have track running in the same direction, joins them with two
    /// angle paths that meet two cells short of the finish on both axes; (0,0)-&gt;(6,5) pivots at
    /// (4,3). Returns false and builds nothing when that condition fails.
    /// </summary>
    private bool BuildConnectPath(int x1, int y1, int x2, int y2)
    {
        if (mPathGrid.HasNeighbours(x1, y1) && mPathGrid.HasNeighbours(x2, y2) && mPathGrid.GetDirection(x1, y1) == mPathGrid.GetDirection(x2, y2))
        {
            int x1Sign = x1 < x2 ? 1 : -1;
            int y1Sign = y1 < y2 ? 1 : -1;
            // Both direction branches build the same pair of angle paths; each BuildAnglePath call
            // chooses its own orientation from the track at its ends.
            if (mPathGrid.GetDirection(x1, y1) == PathGrid.Point.Direction.Vertical)
            {
                BuildAnglePath(x1, y1, x2 - x1Sign * 2, y2 - y1Sign * 2);
                BuildAnglePath(x2 - x1Sign * 2, y2 - y1Sign * 2, x2, y2);
            }
            if (mPathGrid.GetDirection(x1, y1) == PathGrid.Point.Direction.Horizontal)
            {
                BuildAnglePath(x1, y1, x2 - x1Sign * 2, y2 - y1Sign * 2);
                BuildAnglePath(x2 - x1Sign * 2, y2 - y1Sign * 2, x2, y2);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chooses the vertical sample for one segment from the point types at its upper (bigger y) and
    /// lower end. Both ends WaterBig give the middle big-bridge piece, and ground at one end with
    /// WaterBig at the other gives the matching end piece; WaterSmall follows the same pattern.
    /// Big-water rules are checked first, and a plain LineV is used when no rule matches.
    /// </summary>
    private RailwaySamplePool.SampleType GetVLineSampleType(int x, int y1, int y2)
    {
        int bigY = Mathf.Max(y1, y2);
        int smallY = Mathf.Min(y1, y2);
        PathGrid.Point.PType bigPointType = mPathGrid.GetPoint(x, bigY).GetPointType();
        PathGrid.Point.PType smallPointType = mPathGrid.GetPoint(x, smallY).GetPointType();

        if (bigPointType == PathGrid.Point.PType.WaterBig && smallPointType == PathGrid.Point.PType.WaterBig)
            return RailwaySamplePool.SampleType.BridgeVBigMid;
        if (PathGrid.Point.IsGround(bigPointType) && smallPointType == PathGrid.Point.PType.WaterBig)
            return RailwaySamplePool.SampleType.BridgeVBigDown;
        if (bigPointType == PathGrid.Point.PType.WaterBig && PathGrid.Point.IsGround(smallPointType))
            return RailwaySamplePool.SampleType.BridgeVBigUp;

        if (bigPointType == PathGrid.Point.PType.WaterSmall && smallPointType == PathGrid.Point.PType.WaterSmall)
            return RailwaySamplePool.SampleType.BridgeVSmallMid;
        if (PathGrid.Point.IsGround(bigPointType) && smallPointType == PathGrid.Point.PType.WaterSmall)
            return RailwaySamplePool.SampleType.BridgeVSmallDown;
        if (bigPointType == PathGrid.Point.PType.WaterSmall && PathGrid.Point.IsGround(smallPointType))
            return RailwaySamplePool.SampleType.BridgeVSmallUp;

        return RailwaySamplePool.SampleType.LineV;
    }

    /// <summary>
    /// Adds one link per unit segment from y1 to y2 in column x; y1=5, y2=2 gives segments 5-4, 4-3
    /// and 3-2. Nothing is added when y1 equals y2.
    /// </summary>
    private void BuildVLine(int x, int y1, int y2)
    {
        int ySign = y1 < y2 ? 1 : -1;
        int numSegments = Mathf.Abs(y1 - y2);
        for (int i = 0; i != numSegments; ++i)
        {
            int linkSegmentY1 = y1 + ySign * (i);
            int linkSegmentY2 = y1 + ySign * (i + 1);
            GameObject sample = null;

            RailwaySamplePool.SampleType sampleType = GetVLineSampleType(x, linkSegmentY1, linkSegmentY2);
            // Segments already built with the same sample type are skipped, so no sample or price
            // is added for them.
            if (mPathGrid.HasLink(x, linkSegmentY1, x, linkSegmentY2, sampleType))
                continue;

            bool hasReso = mPathGrid.CanAddLink(x, linkSegmentY1, x, linkSegmentY2, PathGrid.Point.Direction.Vertical, PathGrid.Point.Direction.Vertical);
            bool hasMoney = NewPath.CheckPrice(sampleType);
            bool canAddNewLink = CanAddNewLink(x, linkSegmentY1, x, linkSegmentY2, sampleType);

            // A segment is valid only if the grid accepts both vertical directions,
            // NewPath.CheckPrice accepts the sample type, and CanAddNewLink passes.
            bool valid = hasReso && hasMoney && canAddNewLink;

            // Invalid segments still get a sample and a Bad link, so the preview shows where the
            // path fails.
            sample = mSamplePool.Acquire(sampleType);
            NewPath.AddLink(new Vector2Int(x, linkSegmentY1), new Vector2Int(x, linkSegmentY2),
                valid ? NewPathData.Link.LinkType.Normal : NewPathData.Link.LinkType.Bad, sampleType, PathGrid.Point.Direction.Vertical, PathGrid.Point.Direction.Vertical);

            if (valid)
            {
                sample.GetComponent<Renderer>().material.color = VALID_BUILD_COLOR;
                sample.transform.position = GetCoordBetween(x, linkSegmentY1, x, linkSegmentY2);
            }
            else
            {
                sample.GetComponent<Renderer>().material.color = INVALID_BUILD_COLOR;
                sample.transform.position = GetCoordBetween(x, linkSegmentY1, x, linkSegmentY2) + BadSampleOffset;
            }
            // Added after AddLink to keep sample and link indexes aligned for BuildNewPath.
            NewPath.AddSample(sample);
        }
    }

    /// <summary>
    /// Horizontal counterpart of GetVLineSampleType, using the left (smaller x) and right end;
    /// Right pieces have water at the bigger x and Left pieces at the smaller x.
    /// </summary>
    private RailwaySamplePool.SampleType GetHLineSampleType(int x1, int x2, int y)
    {
        int smallX = Mathf.Min(x1, x2);
        int bigX = Mathf.Max(x1, x2);
        PathGrid.Point.PType smallPointType = mPathGrid.GetPoint(smallX, y).GetPointType();
        PathGrid.Point.PType bigPointType = mPathGrid.GetPoint(bigX, y).GetPointType();

        if (bigPointType == PathGrid.Point.PType.WaterBig && smallPointType == PathGrid.Point.PType.WaterBig)
            return RailwaySamplePool.SampleType.BridgeHBigMid;
        if (PathGrid.Point.IsGround(smallPointType) && bigPointType == PathGrid.Point.PType.WaterBig)
            return RailwaySamplePool.SampleType.BridgeHBigRight;
        if (smallPointType == PathGrid.Point.PType.WaterBig && PathGrid.Point.IsGround(bigPointType))
            return RailwaySamplePool.SampleType.BridgeHBigLeft;

        if (smallPointType == PathGrid.Point.PType.WaterSmall && bigPointType == PathGrid.Point.PType.WaterSmall)
            return RailwaySamplePool.SampleType.BridgeHSmallMid;
        if (PathGrid.Point.IsGround(smallPointType) && bigPointType == PathGrid.Point.PType.WaterSmall)
            return RailwaySamplePool.SampleType.BridgeHSmallRight;
        if (smallPointType == PathGrid.Point.PType.WaterSmall && PathGrid.Point.IsGround( bigPointType ) )
            return RailwaySamplePool.SampleType.BridgeHSmallLeft;

        return RailwaySamplePool.SampleType.LineH;
    }

    /// <summary>
    /// Same per-segment procedure as BuildVLine, along row y from x1 to x2, with horizontal
    /// directions at both ends.
    /// </summary>
    private void BuildHLine(int y, int x1, int x2)
    {
        int xSign = x1 < x2 ? 1 : -1;
        int numSegments = Mathf.Abs(x1 - x2);
        for (int i = 0; i != numSegments; ++i)
        {
            int linkx1 = x1 + xSign * (i);
            int linkx2 = x1 + xSign * (i + 1);
            GameObject sample = null;

            RailwaySamplePool.SampleType sampleType = GetHLineSampleType(linkx1, linkx2, y);
            if (mPathGrid.HasLink(linkx1, y, linkx2, y, sampleType))
                continue;

            bool hasReso = mPathGrid.CanAddLink(linkx1, y, linkx2, y, PathGrid.Point.Direction.Horizontal, PathGrid.Point.Direction.Horizontal);
            bool hasMoney = NewPath.CheckPrice(sampleType);
            bool canAddNewLink = CanAddNewLink(linkx1, y, linkx2, y, sampleType);

            bool valid = hasReso && hasMoney && canAddNewLink;

            sample = mSamplePool.Acquire(sampleType);
            NewPath.AddLink(new Vector2Int(linkx1, y), new Vector2Int(linkx2, y),
                valid ? NewPathData.Link.LinkType.Normal : NewPathData.Link.LinkType.Bad, sampleType, PathGrid.Point.Direction.Horizontal, PathGrid.Point.Direction.Horizontal);

            if (valid)
            {
                sample.GetComponent<Renderer>().material.color = VALID_BUILD_COLOR;
                sample.transform.position = GetCoordBetween(linkx1, y, linkx2, y);
            }
            else
            {
                sample.GetComponent<Renderer>().material.color = INVALID_BUILD_COLOR;
                sample.transform.position = GetCoordBetween(linkx1, y, linkx2, y) + BadSampleOffset;
            }

            NewPath.AddSample(sample);

        }
    }

    /// <summary>
    /// Picks which leg of the L comes first. A horizontal leg from (x1,y1) comes first when the
    /// start has track and accepts a horizontal direction, when only the finish has track and
    /// accepts a vertical one, or when neither end has track. Otherwise the ends are swapped and
    /// the inverted flag is set, so the vertical leg leaves the start.
    /// </summary>
    private void BuildAnglePath(int x1, int y1, int x2, int y2)
    {
        if (mPathGrid.HasNeighbours(x1, y1))
        {
            if (mPathGrid.IsDirectionValid(x1, y1, PathGrid.Point.Direction.Horizontal))
                BuildAnglePathReal(x1, y1, x2, y2, false);
            else
                BuildAnglePathReal(x2, y2, x1, y1, true);
        }
        else if (mPathGrid.HasNeighbours(x2, y2))
        {
            if (mPathGrid.IsDirectionValid(x2, y2, PathGrid.Point.Direction.Vertical))
                BuildAnglePathReal(x1, y1, x2, y2, false);
            else
                BuildAnglePathReal(x2, y2, x1, y1, true);
        }
        else
        {
            BuildAnglePathReal(x1, y1, x2, y2, false);
        }
    }

    /// <summary>
    /// Emits the horizontal leg along y1, the curve at corner (x2,y1), then the vertical leg along
    /// x2. When inverted, the caller has swapped the ends, so the vertical leg in the original
    /// start's column comes first and the horizontal leg last, keeping links ordered from the
    /// original start. For example, (0,0)-&gt;(5,4) not inverted gives a line x 0..3 on y=0, a
    /// curve (3,0)-(5,2), and a line y 2..4 on x=5.
    /// </summary>
    private void BuildAnglePathReal(int x1, int y1, int x2, int y2, bool inverted)
    {
        if (inverted)
        {
            BuildAnglePathReal_VLine(y1, x2, y2, inverted);
        }
        else
        {
            BuildAnglePathReal_HLine(x1, y1, x2, inverted);
        }

        BuildAnglePathReal_Circle(x1, y1, x2, y2);

        if (inverted)
        {
            BuildAnglePathReal_HLine(x1, y1, x2, inverted);
        }
        else
        {
            BuildAnglePathReal_VLine(y1, x2, y2, inverted);
        }
    }

    /// <summary>
    /// Straight part of the horizontal leg, which stops two cells before x2 where the curve begins.
    /// With fewer than three cells between the ends the curve alone covers the leg, and |x1-x2|=3
    /// leaves a single segment. When inverted, it runs from the curve end toward x1.
    /// </summary>
    private void BuildAnglePathReal_HLine(int x1, int y1, int x2, bool inverted)
    {
        int xSign = x1 < x2 ? 1 : -1;
        if (Mathf.Abs(x1 - x2) >= 3)
        {
            if (inverted)
            {
                BuildHLine(y1, x2 - xSign * 2, x1);
            }
            else
            {
                BuildHLine(y1, x1, x2 - xSign * 2);
            }
        }
    }

    /// <summary>
    /// Vertical counterpart: the line starts two cells past y1, where the curve ends, and reaches
    /// y2 in column x2. When inverted, it runs from y2 toward the curve instead.
    /// </summary>
    private void BuildAnglePathReal_VLine(int y1, int x2, int y2, bool inverted)
    {
        int ySign = y1 < y2 ? 1 : -1;
        if (Mathf.Abs(y1 - y2) >= 3)
        {
            if (inverted)
            {
                BuildVLine(x2, y2, y1 + ySign * 2);
            }
            else
            {
                BuildVLine(x2, y1 + ySign * 2, y2);
            }
        }
    }

    /// <summary>
    /// Adds the quarter-turn sample covering the two-by-two cells before the corner. It starts
    /// horizontally at (x2-2*xSign, y1) and ends vertically at (x2, y1+2*ySign). The quadrant picks
    /// the type: +x,+y gives Circle2, +x,-y Circle1, -x,+y Circle3, and -x,-y Circle4. An identical
    /// existing curve is skipped; otherwise validity and colouring work as in the line builders.
    /// </summary>
    private void BuildAnglePathReal_Circle(int x1, int y1, int x2, int y2)
    {
        int x1Sign = x1 < x2 ? 1 : -1;
        int y1Sign = y1 < y2 ? 1 : -1;

        GameObject sample = null;

        RailwaySamplePool.SampleType sampleType = RailwaySamplePool.SampleType.Bad;

        PathGrid.Point.Direction startDirection = PathGrid.Point.Direction.Horizontal;
        PathGrid.Point.Direction finishDirection = PathGrid.Point.Direction.Vertical;

        int startX = x2 - x1Sign * 2;
        int startY = y1;

        int finishX = x2;
        int finishY = y1+ y1Sign*2;

        if (x1Sign == 1 && y1Sign == 1)
            sampleType = RailwaySamplePool.SampleType.Circle2;
        if (x1Sign == 1 && y1Sign == -1)
            sampleType = RailwaySamplePool.SampleType.Circle1;
        if (x1Sign == -1 && y1Sign == 1)
            sampleType = RailwaySamplePool.SampleType.Circle3;
        if (x1Sign == -1 && y1Sign == -1)
            sampleType = RailwaySamplePool.SampleType.Circle4;

        if (mPathGrid.HasLink(startX, startY, finishX, finishY, sampleType))
            return;

        bool hasReso = mPathGrid.CanAddLink(startX, startY, finishX, finishY, startDirection, finishDirection);
        bool hasMoney = NewPath.CheckPrice(sampleType);
        bool canAddNewLink = CanAddNewLink(startX, startY, finishX, finishY, sampleType);
        bool valid = hasReso && hasMoney && canAddNewLink;

        sample = mSamplePool.Acquire(sampleType);
        NewPath.AddLink(new Vector2Int(startX, startY), new Vector2Int(finishX, finishY),
            valid ? NewPathData.Link.LinkType.Normal : NewPathData.Link.LinkType.Bad, sampleType, startDirection, finishDirection);

        if (valid)
        {
            sample.GetComponent<Renderer>().material.color = VALID_BUILD_COLOR;
            sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY);
        }
        else
        {
            sample.GetComponent<Renderer>().material.color = INVALID_BUILD_COLOR;
            sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY) + BadSampleOffset;
        }

        NewPath.AddSample(sample);
    }


    /// <summary>
    /// Builds a one-cell side shift with a single connector sample spanning four cells along the
    /// long axis. If the finish is five or more cells away, a straight line continues from the
    /// connector to the finish. It always returns true.
    /// </summary>
    private bool BuildSidePath(int x1, int y1, int x2, int y2)
    {
        // only possible if 1 step => 4 stepsV or 4 stepsH => 1 step

        int x1Sign = x1 < x2 ? 1 : -1;
        int y1Sign = y1 < y2 ? 1 : -1;

        // Vertical case, e.g. (2,0)->(3,7): connector (2,0)-(3,4) of type ConnectLR, then
        // BuildVLine on x=3 from 4 to 7. ConnectLR is used when x and y move in the same
        // direction, ConnectRL when they move in opposite directions.
        if (Mathf.Abs(x1 - x2) == 1)
        {
            int startX = x1 + x1Sign*0;
            int startY = y1 + y1Sign* 0;
            int finishX = x2 + x1Sign * 0;
            int finishY = startY + y1Sign * 4;

            RailwaySamplePool.SampleType sampleType = RailwaySamplePool.SampleType.ConnectLR;
            if (y1 < y2 && x1 < x2)
                sampleType = RailwaySamplePool.SampleType.ConnectLR;
            if (y1 < y2 && x1 > x2)
                sampleType = RailwaySamplePool.SampleType.ConnectRL;
            if (y1 > y2 && x1 > x2)
                sampleType = RailwaySamplePool.SampleType.ConnectLR;
            if (y1 > y2 && x1 < x2)
                sampleType = RailwaySamplePool.SampleType.ConnectRL;

            GameObject sample = null;
            if (!mPathGrid.HasLink(startX, startY, finishX, finishY, sampleType))
            {
                bool hasReso = mPathGrid.CanAddLink(startX, startY, finishX, finishY, PathGrid.Point.Direction.Vertical, PathGrid.Point.Direction.Vertical);
                bool hasMoney = NewPath.CheckPrice(sampleType);
                bool canAddNewLink = CanAddNewLink(startX, startY, finishX, finishY, sampleType);
                bool valid = hasReso && hasMoney && canAddNewLink;

                sample = mSamplePool.Acquire(sampleType);
                NewPath.AddLink(new Vector2Int(startX, startY), new Vector2Int(finishX, finishY),
                    valid ? NewPathData.Link.LinkType.Normal : NewPathData.Link.LinkType.Bad, sampleType, PathGrid.Point.Direction.Vertical, PathGrid.Point.Direction.Vertical);

                if (valid)
                {
                    sample.GetComponent<Renderer>().material.color = VALID_BUILD_COLOR;
                    sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY);
                }
                else
                {
                    sample.GetComponent<Renderer>().material.color = INVALID_BUILD_COLOR;
                    sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY) + BadSampleOffset;
                }

                NewPath.AddSample(sample);
            }

            // With exactly four cells the connector already reaches the finish and no line is
            // needed; the line is built even when the connector was skipped as existing.
            if (Mathf.Abs(y1 - y2) >= 5)
              BuildVLine( finishX, finishY, y2);
        }

        else if (Mathf.Abs(y1 - y2) == 1)
        {
            int startX = x1 + x1Sign * 0;
            int startY = y1 + y1Sign * 0;
            int finishX = x1 + + x1Sign * 0 + + 4 * x1Sign;
            int finishY = y2 + y1Sign * 0;

            RailwaySamplePool.SampleType sampleType = RailwaySamplePool.SampleType.ConnectUD;
            if (y1 < y2 && x1 < x2)
                sampleType = RailwaySamplePool.SampleType.ConnectDU;
            if (y1 < y2 && x1 > x2)
                sampleType = RailwaySamplePool.SampleType.ConnectUD;
            if (y1 > y2 && x1 > x2)
                sampleType = RailwaySamplePool.SampleType.ConnectDU;
            if (y1 > y2 && x1 < x2)
                sampleType = RailwaySamplePool.SampleType.ConnectUD;

            GameObject sample = null;
            if (!mPathGrid.HasLink(startX, startY, finishX, finishY, sampleType))
            {
                bool hasReso = mPathGrid.CanAddLink(startX, startY, finishX, finishY, PathGrid.Point.Direction.Horizontal, PathGrid.Point.Direction.Horizontal);
                bool hasMoney = NewPath.CheckPrice(sampleType);
                bool canAddNewLink = CanAddNewLink(startX, startY, finishX, finishY, sampleType);
                bool valid = hasReso && hasMoney && canAddNewLink;

                sample = mSamplePool.Acquire(sampleType);
                NewPath.AddLink(new Vector2Int(startX, startY), new Vector2Int(finishX, finishY),
                    valid ? NewPathData.Link.LinkType.Normal : NewPathData.Link.LinkType.Bad, sampleType, PathGrid.Point.Direction.Horizontal, PathGrid.Point.Direction.Horizontal);

                if (valid)
                {
                    sample.GetComponent<Renderer>().material.color = VALID_BUILD_COLOR;
                    sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY);
                }
                else
                {
                    sample.GetComponent<Renderer>().material.color = INVALID_BUILD_COLOR;
                    sample.transform.position = GetCoordBetween(startX, startY, finishX, finishY) + BadSampleOffset;
                }

                NewPath.AddSample(sample);
            }

            if (Mathf.Abs(x1 - x2) >= 5)
              BuildHLine(finishY, finishX, x2);
        }

        return true;
    }
}
