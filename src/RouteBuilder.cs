/* RouteBuilder.cs */

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a new route one segment at a time from grid positions the player puts down. mNewRoute
/// holds the segments already accepted. mNewRoutePart is a preview segment from the last put
/// position to the current cursor position. The preview is rebuilt on every move and appended to
/// mNewRoute on every successful put.
/// </summary>
class RouteBuilder
{
    private RouteManager RouteManager;
    private PathGrid mPathGrid;
    private Route mNewRoute;
    private Route mNewRoutePart = null;
    private bool mStarted = false;
    private Vector2Int mRouteStart = new Vector2Int();
    /// <summary>
    /// Every point whose PathDistance FindRoute changed. The search treats int.MaxValue as
    /// unvisited, so these points must be reset by ClearPathfinderUsePoints before the next search.
    /// </summary>
    private List<PathGrid.Point> mPathfinderUsePoints = new List<PathGrid.Point>();

    public RouteBuilder(PathGrid pathGrid, RouteManager routeManager)
    {
        mPathGrid = pathGrid;
        RouteManager = routeManager;
        // Needs RouteManager.ViewObjectPool, which RouteManager only creates in its Start, so the
        // builder must be constructed after that.
        InitNewRoute();
    }

    private void InitNewRoute()
    {
        int viewObjectIndex;
        GameObject viewObject = RouteManager.ViewObjectPool.acquire(out viewObjectIndex);
        mNewRoute = RouteManager.CreateRoute(viewObject, viewObjectIndex);
        mNewRoute.SetColor(new Color(0.85f, 0.85f, 0.85f, 1));
        // On a second call, the old preview's view is destroyed before a new preview replaces it,
        // so no stray view object is left behind.
        if (mNewRoutePart != null)
        {
            mNewRoutePart.DestroyView();
        }

        // The preview gets its own copy of the acquired view object, so it looks like the same
        // prefab but can be cleared and redrawn without touching the committed route.
        mNewRoutePart = RouteManager.CreateRoute(GameObject.Instantiate(viewObject), viewObjectIndex);
        mNewRoutePart.SetColor(Color.white);
    }

    public void MoveNewRouteToRouteManager()
    {
        // The finished route is hidden and handed over; AddRoute builds it and rebuilds station
        // maps. InitNewRoute then gives the builder fresh route objects, so the handed-over route
        // is not changed further.
        mNewRoute.SetVisible(false);
        RouteManager.AddRoute(mNewRoute);
        InitNewRoute();

        Game.mGameRoot.PopUpMessageManager.ShowMessage(TextMessages.PopUp.NewRouteCreated.Get(), null);
    }

    public void BuildRouteMoveNextPosition(Vector2Int position)
    {
        // Nothing is previewed before a start position is put, and equal start and finish are
        // skipped because FindRoute returns null for them.
        if (mStarted && mRouteStart != position)
            BuildNewRoutePart(mRouteStart, position);
    }

    /// <summary>
    /// The first put only records the start. Each later put commits the path found from the last
    /// put position and returns true once the route closes, meaning its first point equals its last
    /// point.
    /// </summary>
    public bool BuildRoutePutNextPosition(Vector2Int position)
    {
        bool routeFinished = false;

        if (!mStarted)
        {
            mStarted = true;
            mRouteStart = position;
        }
        else
        {
            if (BuildNewRoutePart(mRouteStart, position))
            {
                // Point data is removed before the segment is added and written afterwards, so
                // each point's stored data matches the extended route.
                mNewRoute.RemoveDataFromPoints();
                mNewRoute.AddRoute(mNewRoutePart);
                mNewRoute.WriteDataToPoints();
                mNewRoute.UpdateView(null, false);

                if (mNewRoute.GetFirst() == mNewRoute.GetLast())
                {
                    mStarted = false;
                    routeFinished = true;
                }

                // The next segment starts where this one ended, and the preview is emptied until
                // the cursor moves again.
                mRouteStart = position;
                mNewRoutePart.Clear();
            }
        }

        return routeFinished;
    }

    public void ClearNewRoute()
    {
        mNewRoute.RemoveDataFromPoints();
        mNewRoute.Clear();
        mNewRoutePart.Clear();
        mStarted = false;
    }

    private bool BuildNewRoutePart(Vector2Int start, Vector2Int finish)
    {
        // The route's point before its last one is passed so the segment's first step also obeys
        // the turn rule against the existing route. A depth of 5 bounds the retries.
        List<PathGrid.Point> points = FindRouteAdvanced(start, finish, mNewRoute.GetPreLast(), 5);
        if (points != null)
        {
            FillNewRoutePart(points);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds a shortest path, then checks its turns. At the first bad turn it retries twice: once
    /// with the link into the bad point blocked, once with the link out of it blocked. Each block
    /// is undone right after its retry, so the grid ends unchanged. Depth 5 means at most
    /// 1+2+4+8+16 = 31 FindRoute calls.
    /// </summary>
    private List<PathGrid.Point> FindRouteAdvanced(Vector2Int start, Vector2Int finish, PathGrid.Point prevPoint, int numRepeates)
    {
        if (numRepeates == 0)
            return null;

        List<PathGrid.Point> pointsA = FindRoute(start, finish, prevPoint);
        if (pointsA != null)
        {
            int badPointIndex;
            if (IsRouteCorrect(pointsA, out badPointIndex))
                return pointsA;

            List<PathGrid.Point> pointsB = null;
            if (badPointIndex - 1 >= 0)
            {
                PathGrid.Point prevPointB = pointsA[badPointIndex - 1];
                PathGrid.Point pointB = pointsA[badPointIndex];

                // Blocking in both directions stops the search from using this link either way
                // during the retry.
                prevPointB.BlockNeighboure(pointB);
                pointB.BlockNeighboure(prevPointB);

                pointsB = FindRouteAdvanced(start, finish, prevPoint, numRepeates - 1);

                prevPointB.UnblockNeighboure(pointB);
                pointB.UnblockNeighboure(prevPointB);
            }

            List<PathGrid.Point> pointsC = null;
            if (badPointIndex + 1 < pointsA.Count)
            {
                PathGrid.Point pointC = pointsA[badPointIndex];
                PathGrid.Point postPointC = pointsA[badPointIndex + 1];

                pointC.BlockNeighboure(postPointC);
                postPointC.BlockNeighboure(pointC);

                pointsC = FindRouteAdvanced(start, finish, prevPoint, numRepeates - 1);

                pointC.UnblockNeighboure(postPointC);
                postPointC.UnblockNeighboure(pointC);
            }

            if (pointsB != null)
            {
                if (!IsRouteCorrect(pointsB, out badPointIndex))
                    pointsB = null;
            }
            if (pointsC != null)
            {
                if (!IsRouteCorrect(pointsC, out badPointIndex))
                    pointsC = null;
            }

            // Prefers the shorter valid retry; for example, B with 7 points and C with 6 gives C,
            // and equal counts also give C.
            if (pointsB != null || pointsC != null)
            {
                if (pointsB == null)
                    return pointsC;
                else if (pointsC == null)
                    return pointsB;
                else if (pointsB.Count < pointsC.Count)
                    return pointsB;
                else
                    return pointsC;
            }
        }
        return null;
    }

    private bool IsRouteCorrect(List<PathGrid.Point> points, out int badPointIndex)
    {
        // Only interior points have a turn to check, so a two-point path always passes.
        for (int i = 1; i < points.Count - 1; ++i)
        {
            if (!IsValidTurn(points[i - 1], points[i], points[i + 1]))
            {
                badPointIndex = i;
                return false;
            }
        }
        badPointIndex = -1;
        return true;
    }

    /// <summary>
    /// The incoming direction runs from the center of the p1–p2 link to p2, and the outgoing
    /// direction runs from p2 to the center of the p2–p3 link. A straight run is 0 degrees and
    /// passes, 45 degrees passes, and a right angle (90) fails the 85-degree limit.
    /// </summary>
    private bool IsValidTurn(PathGrid.Point p1, PathGrid.Point p2, PathGrid.Point p3)
    {
        Vector3 prevDir = p2.GetPosition3D() - p1.GetLinkCenter(p2);
        Vector3 postDir = p2.GetLinkCenter(p3) - p2.GetPosition3D();
        prevDir.Normalize();
        postDir.Normalize();
        if (Vector3.Angle(prevDir, postDir) > 85)
            return false;
        return true;
    }

    private void ClearPathfinderUsePoints()
    {
        foreach (PathGrid.Point point in mPathfinderUsePoints)
            point.PathDistance = int.MaxValue;
        mPathfinderUsePoints.Clear();
    }

    /// <summary>
    /// Breadth-first search that stores each point's step count from the start in PathDistance and
    /// only follows links that CanAddRoute allows. It then walks back from the finish through
    /// neighbours whose distance is one less.
    /// </summary>
    private List<PathGrid.Point> FindRoute(Vector2Int start, Vector2Int finish, PathGrid.Point prevPoint)
    {
        PathGrid.Point startPoint = mPathGrid.GetPoint(start.x, start.y);
        PathGrid.Point finishPoint = mPathGrid.GetPoint(finish.x, finish.y);

        if (startPoint == finishPoint)
            return null;

        List<PathGrid.Point> currPointList = new List<PathGrid.Point>();
        List<PathGrid.Point> nextPointList = new List<PathGrid.Point>();

        currPointList.Add(startPoint);
        startPoint.PathDistance = 0;

        if (prevPoint != null)
        {
            // With a previous point, the start is left out of the frontier and only neighbours
            // forming a valid turn are seeded at distance 1. The start keeps distance 0, so it is
            // never re-entered.
            currPointList.Clear();
            mPathfinderUsePoints.Add(startPoint);
            foreach (PathGrid.Point.Neighbour neighbour in startPoint.Neighbours)
            {
                if (!startPoint.CanAddRoute(neighbour.point))
                    continue;

                if (IsValidTurn(prevPoint, startPoint, neighbour.point))
                {
                    // A finish that is a direct neighbour gives a two-point route at once.
                    if (neighbour.point == finishPoint)
                    {
                        List<PathGrid.Point> newRoutePoints = new List<PathGrid.Point>();
                        newRoutePoints.Add(startPoint);
                        newRoutePoints.Add(finishPoint);
                        ClearPathfinderUsePoints();
                        return newRoutePoints;
                    }

                    neighbour.point.PathDistance = 1;
                    mPathfinderUsePoints.Add(neighbour.point);
                    nextPointList.Add(neighbour.point);
                }
            }

            currPointList = nextPointList;
            nextPointList = new List<PathGrid.Point>();
        }

        bool routeFound = false;
        // Each pass expands one distance level. A point is queued only when its distance drops, so
        // it is queued at most once. The loop runs until no points remain, even after the finish
        // is reached.
        while (currPointList.Count > 0)
        {
            mPathfinderUsePoints.AddRange(currPointList);
            foreach (PathGrid.Point point in currPointList)
            {
                if (point == finishPoint)
                    routeFound = true;

                if (!point.HasNeighbours())
                    continue;

                int nextPointDist = point.PathDistance + 1;
                foreach (PathGrid.Point.Neighbour neighbour in point.Neighbours)
                {
                    if (!point.CanAddRoute(neighbour.point))
                        continue;

                    if (neighbour.point.PathDistance > nextPointDist)
                    {
                        neighbour.point.PathDistance = nextPointDist;
                        nextPointList.Add(neighbour.point);
                    }
                }
            }

            // The two lists are swapped and reused rather than reallocated each level.
            List<PathGrid.Point> t = currPointList;
            currPointList = nextPointList;
            nextPointList = t;
            nextPointList.Clear();
        }

        List<PathGrid.Point> newRoute = null;

        if (routeFound)
        {
            newRoute = new List<PathGrid.Point>();

            PathGrid.Point currPoint = finishPoint;
            while (true)
            {
                // Stops the backtrack after 100000 points; the method then returns an empty list,
                // not null.
                if (newRoute.Count == 100000)
                {
                    Debug.Log("Tooo much iterations. In pathfinding. Route size: " + newRoute.Count);
                    newRoute.Clear();
                    break;
                }

                newRoute.Add(currPoint);

                if (currPoint == startPoint)
                    break;

                foreach (PathGrid.Point.Neighbour neighbour in currPoint.Neighbours)
                {
                    // Checks the link from the neighbour toward the current point, the same
                    // direction the forward search used.
                    if (neighbour.point.PathDistance == currPoint.PathDistance - 1 && neighbour.point.CanAddRoute(currPoint))
                    {
                        currPoint = neighbour.point;
                        break;
                    }
                }
            }

            // Backtracking collects points finish to start, so the list is reversed to run start
            // to finish.
            newRoute.Reverse();
        }

        // Distances are reset on every path out, so the next search sees all points unvisited.
        ClearPathfinderUsePoints();
        return newRoute;
    }

    private void FillNewRoutePart(List<PathGrid.Point> points)
    {
        mNewRoutePart.Clear();

        if (points != null)
        {
            foreach (PathGrid.Point point in points)
            {
                mNewRoutePart.AddPoint(point);
            }
        }

        mNewRoutePart.UpdateView(mNewRoute, true);
    }

    internal bool HasRoute(Vector2Int start, Vector2Int finish)
    {
        if (FindRoute(start, finish, null) != null)
            return true;
        return false;
    }

    /// <summary>
    /// True only if a path from finish back to start exists without reusing any link of the first
    /// path, because all of that path's links are blocked during the second search and unblocked
    /// after it.
    /// </summary>
    internal bool HasLoopRoute(Vector2Int start, Vector2Int finish)
    {
        List<PathGrid.Point> points = FindRoute(start, finish, null);
        if (points == null)
            return false;

        BlockMiddlePoints(points);
        bool loop = HasRoute(finish, start);
        UnblockMiddlePoints(points);

        return loop;
    }

    /// <summary>
    /// Blocks both directions of each consecutive pair; lists with fewer than two points block
    /// nothing.
    /// </summary>
    private void BlockMiddlePoints(List<PathGrid.Point> points)
    {
        for (int i = 1; i < points.Count; ++i)
        {
            PathGrid.Point prev = points[i - 1];
            PathGrid.Point post = points[i];

            prev.BlockNeighboure(post);
            post.BlockNeighboure(prev);
        }
    }

    private void UnblockMiddlePoints(List<PathGrid.Point> points)
    {
        for (int i = 1; i < points.Count; ++i)
        {
            PathGrid.Point prev = points[i - 1];
            PathGrid.Point post = points[i];

            prev.UnblockNeighboure(post);
            post.UnblockNeighboure(prev);
        }
    }
}
