/* Station.cs */

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A station on the grid made of one or more points. It holds cargo for a single train type and
/// drives its indicator objects.
/// </summary>
class Station
{
    /* Properties */
    internal int Index { get; private set; }
    /// <summary>
    /// Setting Enabled updates the cargo indicator and re-applies the requested point-indicator
    /// visibility, so indicators hide while disabled and return when enabled.
    /// </summary>
    internal bool Enabled
    {
        get
        {
            return mEnabled;
        }
        set
        {
            mEnabled = value;
            if (mStationCargoIndicator != null)
            {
                mStationCargoIndicator.EnableIndicator(mEnabled);
            }

            if (mEnabled && PointIndicatorVisible)
            {
                SetPointInidcatorVisible(true);
            }
            else
            {
                SetPointInidcatorVisible(PointIndicatorVisible);
            }
        }
    }
    internal Train.Type TrainType { get; private set; }
    internal CargoContainer CargoContainer { get; private set; }
    internal Color ContainerColor { get; private set; }
    /// <summary>
    /// Average of the station's point positions; zero until the first point is added.
    /// </summary>
    internal Vector3 Position3D { get; private set; }
    internal IEnumerable<PathGrid.Point> Points
    {
        get { return mPoints; }
    }

    private bool mEnabled = true;

    /// <summary>
    /// The requested visibility of the point indicators, kept apart from mEnabled so that
    /// re-enabling the station restores it.
    /// </summary>
    private bool PointIndicatorVisible = false;
    private StationIndicator mStationCargoIndicator = null;
    private List<GameObject> StationPointIndicators = new List<GameObject>();
    private JumpingIndicatorController StationIndicatorController;

    private List<PathGrid.Point> mPoints = new List<PathGrid.Point>();

    /* Public Functions */
    internal Station(Train.Type trainType, int index)
    {
        TrainType = trainType;
        Index = index;
        CargoContainer = new CargoContainer();
        ContainerColor = GameUtil.NextContainerColor();
        Position3D = Vector3.zero;
    }

    internal bool HasRoute(Route route)
    {
        foreach (PathGrid.Point point in mPoints)
        {
            if (point.HasRoute(route))
                return true;
        }
        return false;
    }

    internal bool HasRoutes()
    {
        foreach (PathGrid.Point point in mPoints)
        {
            if (point.HasRoutes())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Union of the routes through any station point; points that return null are skipped.
    /// </summary>
    internal HashSet<Route> GetUniqueRoutes()
    {
        HashSet<Route> routes = new HashSet<Route>();
        foreach (PathGrid.Point point in mPoints)
        {
            HashSet<Route> stationPointRoutes = point.GetUniqueRoutes();
            if (stationPointRoutes != null)
            {
                routes.UnionWith(stationPointRoutes);

            }
        }
        return routes;
    }

    internal void AddPoint(PathGrid.Point point)
    {
        mPoints.Add(point);

        // Recomputed from all points on each add; for example, points at (0,0,0) and (2,0,4) give
        // (1,0,2).
        Position3D = Vector3.zero;
        foreach (PathGrid.Point p in mPoints)
        {
            Position3D += p.GetPosition3D();
        }
        Position3D = Position3D / mPoints.Count;
    }

    internal void SetStationCargoIndicator(StationIndicator stationCargoIndicator)
    {
        mStationCargoIndicator = stationCargoIndicator;

        if (mStationCargoIndicator != null)
        {
            mStationCargoIndicator.EnableIndicator(mEnabled);
        }
    }

    /// <summary>
    /// Cargo stations show coal, container and oil counts, and civic stations show passengers.
    /// Other types update nothing.
    /// </summary>
    internal void UpdateCargoInidcator()
    {
        if(mStationCargoIndicator != null)
        {
            if (TrainType == Train.Type.Cargo)
            {
                mStationCargoIndicator.SetCargoCount(Cargo.Type.Coal, CargoContainer.GetCargoCount(Cargo.Type.Coal));
                mStationCargoIndicator.SetCargoCount(Cargo.Type.Container, CargoContainer.GetCargoCount(Cargo.Type.Container));
                mStationCargoIndicator.SetCargoCount(Cargo.Type.Oil, CargoContainer.GetCargoCount(Cargo.Type.Oil));
            }
            else if (TrainType == Train.Type.Civic)
            {
                mStationCargoIndicator.SetCargoCount(Cargo.Type.Passanger, CargoContainer.GetCargoCount(Cargo.Type.Passanger));
            }
        }
    }

    internal void AddCargo(Cargo.Type cargoType, Station destStation, int count, bool updateIndicator)
    {
        // Records the generated cargo in game statistics as well as the container, then refreshes
        // the indicator.
        CargoContainer.Add(cargoType, destStation, count);
        Game.Statistics.AddCargoGenerated(cargoType, count);

        UpdateCargoInidcator();
    }

    /// <summary>
    /// Places one indicator at each point's position, so the points must be added first. The
    /// indicators then count as visible.
    /// </summary>
    internal void CreateStationPointsIndicators(GameObject stationPointIndicatorPrefab)
    {
        if(mPoints.Count == 0)
        {
            Debug.LogError("Can't create point indicator for station. Station has no points.");
            return;
        }

        foreach (PathGrid.Point point in mPoints)
        {
            Vector3 position = point.GetPosition3D();
            StationPointIndicators.Add(GameObject.Instantiate(stationPointIndicatorPrefab, position, Quaternion.identity));
        }
        PointIndicatorVisible = true;
    }

    internal void SetPointInidcatorVisible(bool visible)
    {
        PointIndicatorVisible = visible;
        // Indicators are active only when the station is enabled and visibility is requested.
        if (mEnabled && visible)
        {
            foreach (GameObject indicator in StationPointIndicators)
            {
                indicator.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject indicator in StationPointIndicators)
            {
                indicator.SetActive(false);
            }
        }
    }

    internal void CreateStationIndicator(GameObject stationIndicatorPrefab)
    {
        // Starts inactive; SetStationIndicatorVisible needs this to have run so the controller is
        // set.
        GameObject indicatorGameObject = GameObject.Instantiate(stationIndicatorPrefab);
        StationIndicatorController = indicatorGameObject.GetComponent<JumpingIndicatorController>();
        indicatorGameObject.SetActive(false);
    }

    internal void SetStationIndicatorVisible(bool visible)
    {
        // Checks the current active state so Show and Hide run only on a change. Show places the
        // indicator at the station's averaged position.
        if (visible && !StationIndicatorController.gameObject.activeSelf)
        {
            StationIndicatorController.Show(Position3D);
        }

        if (!visible && StationIndicatorController.gameObject.activeSelf)
        {
            StationIndicatorController.Hide();
        }
    }
}
