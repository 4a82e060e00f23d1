/*
 * Builds a train route from an ordered list of grid points, draws it with a LineRenderer, and
 * answers position queries along a Catmull-Rom spline through those points. Points are appended
 * with AddPoint or AddRoute, then written into the link data of the grid points with
 * CanWriteDataToPoints followed by WriteDataToPoints. Build turns the points into a spline and
 * records each grid point's distance along it and which points carry stations; station search and
 * nearest-position lookup read those distances. UpdateView lifts segments whose start points other
 * routes also use, so shared points are drawn at different heights. The view object is either
 * destroyed or returned to the route manager's pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class Route : IRoute
{
    /// <summary>
    /// Height of a segment whose start point no other route uses. Each additional use of that start
    /// point adds LineRenderHeightMultipler.
    /// </summary>
    private static float MinLineRenderHeight = 0.8f;
    private static float LineRenderHeightMultipler = 3.0f;

    /// <summary>
    /// Grid points in travel order. AddPoint never stores the same point twice in a row.
    /// </summary>
    private List<PathGrid.Point> mPoints = new List<PathGrid.Point>();
    /// <summary>
    /// Route distance of each grid point, produced by the spline build. It stays null until Build
    /// succeeds.
    /// </summary>
    private List<float> mPointDistances;
    /// <summary>
    /// Indices into mPoints, and into mPointDistances, of the points that have a station. Filled by
    /// Build.
    /// </summary>
    private List<int> mStationPointIndices = new List<int>();

    private LineRenderer LineRenderer;
    private CatmullRomPolyLine Spline;
    private RouteManager RouteManager;

    internal Route(GameObject lineRendererObject, int viewObjectIndex, RouteManager routeManager, int index)
        : base(index)
    {
        this.LineRendererObject = lineRendererObject;

        this.ViewObjectIndex = viewObjectIndex;
        this.LineRenderer = this.LineRendererObject.GetComponent<LineRenderer>();
        this.RouteManager = routeManager;
    }

    internal GameObject LineRendererObject { get; private set; }
    internal int ViewObjectIndex { get; private set; }

    internal IEnumerable<PathGrid.Point> Points
    {
        get { return mPoints; }
        private set { }
    }

    internal override PathGrid.Point GetPoint(int index)
    {
        return mPoints[index];
    }

    internal int GetNumPoints(int index)
    {
        return mPoints.Count;
    }

    internal IEnumerable<float> PointDistances
    {
        get { return mPointDistances; }
        private set { }
    }

    internal override int GetNumPointDistances()
    {
        return mPointDistances.Count;
    }

    internal override float GetPointDistance(int index)
    {
        return mPointDistances[index];
    }

    internal override Vector3 GetStartPosition()
    {
        PathGrid.Point firstPoint = GetFirst();
        if (firstPoint != null)
        {
            return firstPoint.GetPosition3D();
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Finds the nearest station ahead of position, measured forward along the loop. For example,
    /// length 100, position 90 and a station at 10 give 20. Returns float.MaxValue with a null
    /// station when no station qualifies, including when seekOnlyActive skips every disabled one.
    /// </summary>
    internal override float GetDistanceToStation(float position, out PathGrid.Point station, bool seekOnlyActive)
    {
        station = null;

        if (mStationPointIndices.Count == 0)
        {
            return float.MaxValue;
        }

        float minDistance = float.MaxValue;
        foreach (int stationIndex in mStationPointIndices)
        {
            if (seekOnlyActive && !mPoints[stationIndex].GetStation().Enabled)
            {
                continue;
            }

            float stationDistance = mPointDistances[stationIndex];
            float distance = GetDistanceBetween(position, stationDistance);
            if (distance < minDistance)
            {
                minDistance = distance;
                station = mPoints[stationIndex];
            }
        }

        return minDistance;
    }

    /// <summary>
    /// Same forward search, restricted to stations whose TrainType matches.
    /// </summary>
    internal override float GetDistanceToStation(Train.Type trainType, float position, out PathGrid.Point station, bool seekOnlyActive)
    {
        station = null;

        if (mStationPointIndices.Count == 0)
        {
            return float.MaxValue;
        }

        float minDistance = float.MaxValue;
        foreach (int stationIndex in mStationPointIndices)
        {
            PathGrid.Point point = mPoints[stationIndex];
            if (point.GetStation().TrainType != trainType)
            {
                continue;
            }

            if (seekOnlyActive && !point.GetStation().Enabled)
            {
                continue;
            }

            float stationDistance = mPointDistances[stationIndex];
            float distance = GetDistanceBetween(position, stationDistance);
            if (distance < minDistance)
            {
                minDistance = distance;
                station = mPoints[stationIndex];
            }
        }

        return minDistance;
    }

    internal void SetColor(Color color)
    {
        this.LineRenderer.material.color = color;
    }

    internal void SetVisible(bool visible)
    {
        this.LineRendererObject.SetActive(visible);
    }

    internal int GetNumPoints()
    {
        return this.mPoints.Count;
    }

    /// <summary>
    /// Segments link consecutive points, so n points give n - 1 segments and an empty route gives
    /// 0.
    /// </summary>
    internal int NumSegments()
    {
        if (this.mPoints.Count == 0)
        {
            return 0;
        }

        return this.mPoints.Count - 1;
    }

    internal PathGrid.Point GetFirst()
    {
        if (this.mPoints.Count > 0)
        {
            return this.mPoints[0];
        }

        return null;
    }

    internal PathGrid.Point GetLast()
    {
        if (this.mPoints.Count > 0)
        {
            return this.mPoints[this.mPoints.Count - 1];
        }

        return null;
    }

    /// <summary>
    /// Second-to-last point, or null when the route has fewer than two points.
    /// </summary>
    internal PathGrid.Point GetPreLast()
    {
        if (this.mPoints.Count > 1)
        {
            return this.mPoints[this.mPoints.Count - 2];
        }

        return null;
    }

    /// <summary>
    /// Appends another route's points in order. Its first point is dropped when it equals this
    /// route's last point, which joins the two routes at their shared end.
    /// </summary>
    internal void AddRoute(Route route)
    {
        foreach (PathGrid.Point point in route.Points)
        {
            this.AddPoint(point);
        }
    }

    /// <summary>
    /// Skips only a consecutive repeat; the same point may still appear again later in the route.
    /// </summary>
    internal void AddPoint(PathGrid.Point point)
    {
        if (point != this.GetLast())
        {
            this.mPoints.Add(point);
        }
    }

    /// <summary>
    /// Empties the points and the drawn line, but leaves the built spline, the distances and the
    /// station indices unchanged.
    /// </summary>
    internal void Clear()
    {
        this.mPoints.Clear();
        LineRenderer.positionCount = 0;
    }

    /// <summary>
    /// Destroys the view object outright. Afterwards LineRenderer is null, so drawing calls on this
    /// route would fail.
    /// </summary>
    internal void DestroyView()
    {
        this.Clear();
        this.LineRenderer = null;
        UnityEngine.Object.Destroy(this.LineRendererObject);
        this.LineRendererObject = null;
    }

    /// <summary>
    /// Returns the view object to the manager's pool under ViewObjectIndex instead of destroying
    /// it. Like DestroyView, it leaves the route with no renderer.
    /// </summary>
    internal void ReleaseView()
    {
        this.Clear();
        this.RouteManager.ViewObjectPool.Release(this.LineRendererObject, this.ViewObjectIndex);
        this.LineRenderer = null;
        this.LineRendererObject = null;
    }

    /// <summary>
    /// Counts how often each point occurs in one other route, optionally leaving out that route's
    /// last point, and draws this route above those counts. A route with fewer than two points is
    /// drawn empty.
    /// </summary>
    internal void UpdateView(Route anotherRoute, bool ignoreLast)
    {
        if (this.mPoints.Count < 2)
        {
            this.LineRenderer.positionCount = 0;
            return;
        }

        Dictionary<PathGrid.Point, int> pointCount = new Dictionary<PathGrid.Point, int>();

        if (anotherRoute != null)
        {
            for (int i = 0; i != anotherRoute.mPoints.Count; ++i)
            {
                if (i == anotherRoute.mPoints.Count - 1 && ignoreLast)
                {
                    continue;
                }

                PathGrid.Point point = anotherRoute.mPoints[i];
                if (!pointCount.ContainsKey(point))
                {
                    pointCount.Add(point, 0);
                }

                pointCount[point]++;
            }
        }

        UpdateView(pointCount);
    }

    /// <summary>
    /// Same as the single-route overload, except that the last point of every other route is always
    /// left out of the counts.
    /// </summary>
    internal void UpdateView(List<Route> anotherRoutes)
    {
        if (this.mPoints.Count < 2)
        {
            this.LineRenderer.positionCount = 0;
            return;
        }

        Dictionary<PathGrid.Point, int> pointCount = new Dictionary<PathGrid.Point, int>();

        if (anotherRoutes != null)
        {
            foreach (Route route in anotherRoutes)
            {
                for (int i = 0; i < route.mPoints.Count - 1; ++i)
                {
                    PathGrid.Point point = route.mPoints[i];
                    if (!pointCount.ContainsKey(point))
                    {
                        pointCount.Add(point, 0);
                    }

                    pointCount[point]++;
                }
            }
        }

        UpdateView(pointCount);
    }

    /// <summary>
    /// Emits the line's vertices segment by segment, taking x and y from the grid and using the
    /// negated height as z. Each segment increments its start point's count, giving height = 0.8 +
    /// (count - 1) * 3. A start point already used once elsewhere reaches count 2 and is drawn at
    /// 3.8. The caller's dictionary is modified.
    /// </summary>
    private void UpdateView(Dictionary<PathGrid.Point, int> pointCount)
    {
        List<Vector3> renderVertices = new List<Vector3>();

        for (int i = 1; i != this.mPoints.Count; ++i)
        {
            PathGrid.Point prevPoint = this.mPoints[i - 1];
            PathGrid.Point currPoint = this.mPoints[i];

            if (!pointCount.ContainsKey(prevPoint))
            {
                pointCount.Add(prevPoint, 0);
            }

            pointCount[prevPoint]++;
            float height = Route.MinLineRenderHeight +
                (pointCount[prevPoint] - 1) * Route.LineRenderHeightMultipler;

            Vector2 currPos = prevPoint.GetPosition2D();
            Vector2 nextPos = currPoint.GetPosition2D();

            // The first point is emitted only once. Later segments add only their inner and end
            // vertices, so shared corners are not duplicated.
            if (i == 1)
            {
                renderVertices.Add(new Vector3(currPos.x, currPos.y, -height));
            }

            Vector2[] midLinePoints = prevPoint.GetLinkMiddlePoints(currPoint);
            if (midLinePoints != null)
            {
                // Connect pieces are reduced from five middle points to three: the midpoint of the
                // first pair, the centre point, and the midpoint of the last pair. Any other count
                // logs an error, and the segment is then drawn straight to its end.
                if (RailwaySamplePool.IsConnect(prevPoint.GetNeighbour(currPoint).type))
                {
                    if (midLinePoints.Length == 5)
                    {
                        Vector2 p0 = Vector2.Lerp(midLinePoints[0], midLinePoints[1], 0.5f);
                        Vector2 p1 = midLinePoints[2];
                        Vector2 p2 = Vector2.Lerp(midLinePoints[3], midLinePoints[4], 0.5f);

                        renderVertices.Add(new Vector3(p0.x, p0.y, -height));
                        renderVertices.Add(new Vector3(p1.x, p1.y, -height));
                        renderVertices.Add(new Vector3(p2.x, p2.y, -height));
                    }
                    else
                    {
                        Debug.LogError("Bad number of mid points, must be 5.");
                    }
                }
                else
                {
                    foreach (Vector2 midPos in midLinePoints)
                    {
                        renderVertices.Add(new Vector3(midPos.x, midPos.y, -height));
                    }
                }
            }

            renderVertices.Add(new Vector3(nextPos.x, nextPos.y, -height));
        }

        this.LineRenderer.positionCount = renderVertices.Count;
        for (int i = 0; i != renderVertices.Count; ++i)
        {
            this.LineRenderer.SetPosition(i, renderVertices[i]);
        }
    }

    /// <summary>
    /// Checks every consecutive link before anything is written, so WriteDataToPoints should be
    /// called only once this returns true.
    /// </summary>
    internal bool CanWriteDataToPoints()
    {
        for (int i = 0; i < this.mPoints.Count - 1; ++i)
        {
            if (!this.mPoints[i].CanAddRoute(this.mPoints[i + 1]))
            {
                return false;
            }
        }

        return true;
    }

    internal void WriteDataToPoints()
    {
        for (int i = 0; i < this.mPoints.Count - 1; ++i)
        {
            this.mPoints[i].AddRoute(this.mPoints[i + 1], this);
        }
    }

    /// <summary>
    /// Unlike writing, removal visits every point, including the last one.
    /// </summary>
    internal void RemoveDataFromPoints()
    {
        foreach (PathGrid.Point point in this.mPoints)
        {
            point.RemoveRoute(this);
        }
    }

    /// <summary>
    /// Routes with fewer than four points are left unbuilt and keep any previous spline and
    /// distances. The spline must be built before base.Build runs, because base.Build iterates over
    /// the point distances.
    /// </summary>
    internal override void Build()
    {
        if (mPoints.Count < 4)
        {
            return;
        }

        BuildSpline();

        FillStationPoints();

        base.Build();
    }

    /// <summary>
    /// Feeds the spline the position of each grid point plus the middle points of each link, and
    /// records in gridPointIndices where each grid point sits among the spline's base points. The
    /// last grid point contributes only the middle points of the link leading to it, with neither
    /// its own position nor an index. As a result there is one recorded index for every point
    /// except the last.
    /// </summary>
    private void BuildSpline()
    {
        Spline = new CatmullRomPolyLine();
        List<int> gridPointIndices = new List<int>();

        for (int i = 0; i != mPoints.Count; ++i)
        {
            PathGrid.Point currPoint = mPoints[i];
            Vector2 currPos = currPoint.GetPosition2D();

            if (i == 0)
            {
                gridPointIndices.Add(Spline.GetBaseSplineNumPoints());
                Spline.AddPoint(currPos);
            }
            else if (i == mPoints.Count - 1)
            {
                PathGrid.Point prevPoint = mPoints[i - 1];
                Vector2[] midPositions = prevPoint.GetLinkMiddlePoints(currPoint);
                if (midPositions != null)
                {
                    foreach (Vector2 pos in midPositions)
                    {
                        Spline.AddPoint(pos);
                    }
                }
            }
            else
            {
                PathGrid.Point prevPoint = mPoints[i - 1];

                Vector2[] midPositions = prevPoint.GetLinkMiddlePoints(currPoint);
                if (midPositions != null)
                {
                    foreach (Vector2 pos in midPositions)
                    {
                        Spline.AddPoint(pos);
                    }
                }

                gridPointIndices.Add(Spline.GetBaseSplineNumPoints());
                Spline.AddPoint(currPos);
            }
        }

        Spline.Build(1, gridPointIndices, out mPointDistances);
    }

    /// <summary>
    /// Leaves out the last point, which matches the indices recorded in BuildSpline.
    /// </summary>
    private void FillStationPoints()
    {
        mStationPointIndices.Clear();
        for (int i = 0; i < mPoints.Count - 1; ++i)
        {
            PathGrid.Point point = mPoints[i];
            if (point.HasStation())
            {
                mStationPointIndices.Add(i);
            }
        }
    }

    internal override float GetLength()
    {
        return Spline.GetLength();
    }

    internal override Vector2 GetPosition(float routePos)
    {
        return Spline.GetPosition(routePos);
    }

    /// <summary>
    /// Finds the route position nearest to a world position in two stages. First it finds the
    /// closest grid point by straight distance, excluding the last point. Then it walks along the
    /// spline from that point's distance. Returns the best distance found, together with the route
    /// position and its 3D point. When no grid point was checked, it returns float.MaxValue and
    /// zeros.
    /// </summary>
    internal float GetNearestPosition(Vector3 position, out float splineOffset, out Vector3 positionOnSpline)
    {
        int nearestPointIndex = -1;
        float minPointDistance = float.MaxValue;

        // seek for the nearest point in the route
        for (int i = 0; i < mPoints.Count - 1; i++)
        {
            PathGrid.Point point = mPoints[i];
            Vector3 pointPosition = point.GetPosition3D();
            Vector3 delta = pointPosition - position;
            float distance = delta.magnitude;
            if (distance < minPointDistance)
            {
                minPointDistance = distance;
                nearestPointIndex = i;
            }
        }

        // it seems this line will never be built
        if (nearestPointIndex == -1)
        {
            splineOffset = 0.0f;
            positionOnSpline = Vector3.zero;
            return float.MaxValue;
        }

        // choose a nearest point on the pline
        int maxIterations = 20;
        // Samples one unit ahead of and one unit behind the grid point, then walks 20 one-unit
        // steps toward the closer side. Example: with the nearest point at 10 and the point behind
        // it closer, positions 9, 8 and so on down to -10 are tested. The closest sample is kept,
        // with the grid point's own distance as the starting best.
        float step = 1.0f;

        Vector2 splinePosition = Spline.GetPosition(mPointDistances[nearestPointIndex] + step);
        Vector3 nextPointPosition = new Vector3(splinePosition.x, 0, splinePosition.y);
        float distanceProgression = (nextPointPosition - position).magnitude;

        splinePosition = Spline.GetPosition(mPointDistances[nearestPointIndex] - step);
        Vector3 prevPointPosition = new Vector3(splinePosition.x, 0, splinePosition.y);
        float distanceRegression = (prevPointPosition - position).magnitude;

        if (distanceProgression > distanceRegression)
        {
            step = -step;
        }

        float validPosition = mPointDistances[nearestPointIndex];
        float nearestRoutePosition = validPosition;
        for (int i = 0; i != maxIterations; ++i)
        {
            float testPosition = validPosition + step * (1.0f + i);

            splinePosition = Spline.GetPosition(testPosition);
            Vector3 testPointPosition = new Vector3(splinePosition.x, 0, splinePosition.y);
            float distance = (testPointPosition - position).magnitude;
            if (distance < minPointDistance)
            {
                minPointDistance = distance;
                nearestRoutePosition = testPosition;
            }
        }

        // Walking backward past the start gives a negative position, which is wrapped by one
        // length: -2 on a route of length 100 becomes 98.
        if (nearestRoutePosition < 0.0f)
        {
            nearestRoutePosition = Spline.GetLength() + nearestRoutePosition;
        }

        splineOffset = nearestRoutePosition;
        splinePosition = Spline.GetPosition(splineOffset);
        positionOnSpline = new Vector3(splinePosition.x, 0, splinePosition.y);
        return minPointDistance;
    }

    /// <summary>
    /// Runs the per-route search on each route and keeps the closest result. With no routes, or
    /// with none returning less than float.MaxValue, nearestRoute is null and float.MaxValue is
    /// returned.
    /// </summary>
    internal static float GetNearestPosition(IEnumerable<Route> routes, Vector3 position, out Route nearestRoute, out float splineOffset, out Vector3 positionOnSpline)
    {
        float minRouteDistance = float.MaxValue;
        float routeSplinePosition = 0.0f;
        Vector3 routePositionOnSpline = Vector3.zero;
        Route nearestRouteCandidate = null;
        foreach (Route route in routes)
        {
            float candidateSplinePosition = 0.0f;

            Vector3 candidatePositionOnSpline;
            float candidateDistance = route.GetNearestPosition(position, out candidateSplinePosition, out candidatePositionOnSpline);
            if (candidateDistance < minRouteDistance)
            {
                minRouteDistance = candidateDistance;
                nearestRouteCandidate = route;
                routeSplinePosition = candidateSplinePosition;
                routePositionOnSpline = candidatePositionOnSpline;
            }
        }

        nearestRoute = nearestRouteCandidate;
        splineOffset = routeSplinePosition;
        positionOnSpline = routePositionOnSpline;
        return minRouteDistance;
    }

    /// <summary>
    /// Collects every route whose nearest position is strictly closer than checkDistance. The three
    /// lists stay null when no route qualifies, so callers should check the returned count before
    /// using them.
    /// </summary>
    internal static int GetNearestRoutes(IEnumerable<Route> routes, Vector3 position, float checkDistance, out List<Route> nearestRoutes, out List<float> splineOffsets, out List<Vector3> positionsOnSpline)
    {
        nearestRoutes = null;
        splineOffsets = null;
        positionsOnSpline = null;

        foreach (Route route in routes)
        {
            float calculatedSplineOffset = 0.0f;
            Vector3 calculatedPositionOnSpline;
            float calculatedDistance = route.GetNearestPosition(position, out calculatedSplineOffset, out calculatedPositionOnSpline);
            if (calculatedDistance < checkDistance)
            {
                if (nearestRoutes == null)
                {
                    nearestRoutes = new List<Route>();
                }

                if (splineOffsets == null)
                {
                    splineOffsets = new List<float>();
                }

                if (positionsOnSpline == null)
                {
                    positionsOnSpline = new List<Vector3>();
                }

                nearestRoutes.Add(route);
                splineOffsets.Add(calculatedSplineOffset);
                positionsOnSpline.Add(calculatedPositionOnSpline);
            }
        }

        if (nearestRoutes == null)
        {
            return 0;
        }

        return nearestRoutes.Count;
    }

    /// <summary>
    /// Samples the spline at 1000 evenly spaced positions into a LineRenderer on a new object set
    /// slightly above the ground plane. Nothing here keeps a reference to that object or destroys
    /// it.
    /// </summary>
    private void BuildRouteDebugView()
    {
        GameObject lineObject = new GameObject();

        lineObject.transform.position = Vector3.zero;
        lineObject.transform.rotation = Quaternion.identity;

        int numSteps = 1000;

        LineRenderer lineRenderer = lineObject.AddComponent<LineRenderer>();

        lineRenderer.positionCount = numSteps;
        lineRenderer.startWidth = 0.5f;
        lineRenderer.endWidth = 0.5f;
        float step = Spline.GetLength() / numSteps;

        for (int i = 0; i != numSteps; ++i)
        {
            float pos = step * i;
            Vector2 splinePos = Spline.GetPosition(pos);
            lineRenderer.SetPosition(i, new Vector3(splinePos.x, 0.45f, splinePos.y));
        }
    }
}
