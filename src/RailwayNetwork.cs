/*
 * Per-level owner of the path grid, the station manager, and the builders for track and routes.
 * Reset loads the level's offset and point data and creates a new grid. The builders are created
 * lazily on first use, so Reset discards them and they are rebuilt against the new grid. The
 * remaining methods forward preview and build requests to those builders.
 */
using UnityEngine;

public class RailwayNetwork : MonoBehaviour
{
    RailwayBuilder mRailwayBuilder;
    RouteBuilder mRouteBuilder;

    [SerializeField]
    GameObject StationPointIndicatorPrefab;
    [SerializeField]
    GameObject StationIndicatorPrefab;
    float CellSize = 10;

    [SerializeField]
    Vector3[] OffsetArray;
    Vector3 Offset;
    Vector3 LevelSize;
    Vector3 LevelHalfSize;
    [SerializeField]
    TextAsset[] mPathGridPointDataArray;

    RailwaySamplePool mSamplePool;
    RouteManager mRouteManager;

    internal RailwayNetwork()
    {
        mStationManager = new StationManager();
    }

    internal StationManager mStationManager { get; private set; }
    internal RouteBuilder GetRouteBuilder()
    {
        InitRouteBuilder();
        return mRouteBuilder;
    }

    internal PathGrid mPathGrid { get; private set; }

    /// <summary>
    /// Returns null, not an empty set, for coordinates outside the grid.
    /// </summary>
    internal System.Collections.Generic.HashSet<Route> GetUniqueRoutesInCoord(int x, int y)
    {
        if (!mPathGrid.IsValidCoord(x, y))
            return null;

        return mPathGrid.GetPoint(x, y).GetUniqueRoutes();
    }

    /// <summary>
    /// OffsetArray and the point data array are both indexed by the current level index. Level size
    /// is twice the absolute offset on x and z; Offset (-100,0,-80) gives size (200,0,160) and half
    /// size (100,0,80).
    /// </summary>
    internal void Reset(RailwaySamplePool samplePool, RouteManager routeManager, int wid, int heig)
    {
        mSamplePool = samplePool;
        mRouteManager = routeManager;
        mRailwayBuilder = null;
        mRouteBuilder = null;

        Offset = OffsetArray[LevelLoader.CurrentLevelData.Index];
        LevelSize = new Vector3(Mathf.Abs(Offset.x)*2, 0, Mathf.Abs(Offset.z)*2);
        LevelHalfSize = LevelSize / 2;

        var pointData = ParseGridPointData();

        mPathGrid = new PathGrid(wid, heig, pointData, new Vector2(Offset.x, Offset.z), CellSize);
        mStationManager.Reset(pointData, mPathGrid, StationPointIndicatorPrefab, StationIndicatorPrefab);
    }

    /// <summary>
    /// Places a cube with its collider removed at every grid point and attaches it to that point.
    /// </summary>
    void AddDebugObjects()
    {
        for (int i = 0; i != mPathGrid.Width; ++i)
        {
            for (int j = 0; j != mPathGrid.Height; ++j)
            {
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cube.transform.position = GetVector3Coord(i, j);
                Object.Destroy(cube.GetComponent<Collider>());
                mPathGrid.GetPoint(i, j).SetDebugObject(cube);
            }
        }
    }
    /// <summary>
    /// Parses text of the form [name]x,y;x,y into a map from each bracketed name to its coordinate
    /// pairs; "[waterbig]1,2;3,4" gives waterbig -&gt; (1,2),(3,4). Pieces without exactly one ']'
    /// and pairs without exactly one comma are skipped. A repeated name makes Dictionary.Add throw,
    /// and a non-numeric coordinate makes int.Parse throw.
    /// </summary>
    System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Tuple<int, int>>> ParseGridPointData()
    {
        var result = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Tuple<int, int>>>();
        var split1 = mPathGridPointDataArray[LevelLoader.CurrentLevelData.Index].text.Split(new char[] { '[' });

        foreach (string s in split1)
        {
            var split2 = s.Split(new char[] { ']' });
            if (split2.Length != 2)
                continue;

            result.Add(split2[0], new System.Collections.Generic.List<Tuple<int, int>>()); // names [waterbig],[watersmall],...
            var res = result[split2[0]];

            var split3 = split2[1].Split(new char[] { ';' });

            foreach (var s3 in split3)
            {
                var split4 = s3.Split(new char[] { ',' });
                if (split4.Length != 2)
                    continue;

                res.Add(Tuple.New(int.Parse(split4[0]), int.Parse(split4[1])));
            }
        }
        return result;
    }

    /// <summary>
    /// Same grid-to-world mapping as the railway builder: x and y scale by CellSize from Offset,
    /// and height stays at Offset.y.
    /// </summary>
    internal Vector3 GetVector3Coord(int x, int y)
    {
        return new Vector3(Offset.x + (x * CellSize), Offset.y, Offset.z + (y * CellSize));
    }
    internal Vector3 GetVector3Coord(Vector2Int coord)
    {
        return GetVector3Coord(coord.x, coord.y);
    }

    /// <summary>
    /// Returns the price of the preview that was just built.
    /// </summary>
    internal int ShowNewPath(Vector2Int start, Vector2Int finish)
    {
        InitRailwayBuilder();
        mRailwayBuilder.ShowNewPath(start, finish);
        return mRailwayBuilder.GetNewPathPrice();
    }

    internal void ClearNewPath()
    {
        InitRailwayBuilder();
        mRailwayBuilder.ClearNewPath();
    }

    internal bool BuildNewPath(Vector2Int start, Vector2Int finish, out int price)
    {
        InitRailwayBuilder();
        return mRailwayBuilder.BuildNewPath(start, finish, out price);
    }

    internal void BuildRouteMoveNextPosition(Vector2Int position)
    {
        InitRouteBuilder();
        mRouteBuilder.BuildRouteMoveNextPosition(position);
    }

    /// <summary>
    /// On success the finished route is handed to the route manager immediately.
    /// </summary>
    internal bool BuildRoutePutNextPosition(Vector2Int position)
    {
        InitRouteBuilder();
        if (mRouteBuilder.BuildRoutePutNextPosition(position))
        {
            mRouteBuilder.MoveNewRouteToRouteManager();
            return true;
        }
        return false;
    }

    internal void ClearNewRoute()
    {
        InitRouteBuilder();
        mRouteBuilder.ClearNewRoute();
    }

    internal Vector3 GetLevelOffset()
    {
        return Offset;
    }
    internal Vector3 GetLevelSize()
    {
        return LevelSize;
    }
    internal Vector3 GetLevelHalfSize()
    {
        return LevelHalfSize;
    }
    void InitRailwayBuilder()
    {
        if (mRailwayBuilder == null)
        {
            mRailwayBuilder = new RailwayBuilder(mPathGrid, mSamplePool, Offset, CellSize);
        }
    }
    void InitRouteBuilder()
    {
        if (mRouteBuilder == null)
        {
            mRouteBuilder = new RouteBuilder(mPathGrid, mRouteManager);
        }
    }
}
