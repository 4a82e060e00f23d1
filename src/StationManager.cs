/*
 * Holds every station in the level and the queries other game code runs over them. Reset must run
 * first: it stores the path grid, rebuilds the station list from named point groups, creates the
 * point and station indicators, links each station to a scene indicator object found by name, and
 * then marks the grid points under those indicators as blocked. The count and collect methods
 * filter the same list by train type, enabled state, routes or queued cargo. Highlighting hides
 * every station indicator before showing the requested ones.
 */
using UnityEngine;
using System.Collections.Generic;

internal class StationManager
{
    /// <summary>
    /// Numbers stations in creation order; Reset does not clear it, so numbering carries on across
    /// resets.
    /// </summary>
    private int NextStationIndex;
    private List<Station> mStations = new List<Station>();
    private PathGrid mPathGrid;

    internal StationManager()
    {
        StationCargoIndicatorObjects = new List<GameObject>();
    }

    /// <summary>
    /// Filled by FindStationIndicators and read by BlockPointsUnderStationIndicators, so it must be
    /// cleared on each Reset.
    /// </summary>
    internal List<GameObject> StationCargoIndicatorObjects { get; private set; }

    /// <summary>
    /// The order matters: stations must exist before indicators are created, and indicators must be
    /// found before their bounds can block grid points. Civic stations are parsed before cargo
    /// stations, so they get the lower indices.
    /// </summary>
    internal void Reset(Dictionary<string, List<Tuple<int, int>>> pointData, PathGrid pathGrid,
        GameObject stationPointIndicatorPrefab, GameObject stationIndicatorPrefab)
    {
        mPathGrid = pathGrid;
        mStations.Clear();
        StationCargoIndicatorObjects.Clear();
        ParseStations("GridStationCivic", pointData, Train.Type.Civic);
        ParseStations("GridStationCargo", pointData, Train.Type.Cargo);

        CreateStationPointsIndicators(stationPointIndicatorPrefab);
        SetPointInidcatorVisible(false);
        CreateStationIndicators(stationIndicatorPrefab);
        FindStationIndicators();
        BlockPointsUnderStationIndicators();
    }

    internal IEnumerable<Station> Stations { get { return mStations; } set { } }

    internal List<Station> CollectStations(Train.Type trainType)
    {
        List<Station> list = new List<Station>();

        foreach (Station station in mStations)
        {
            if (station.TrainType == trainType)
                list.Add(station);
        }

        return list;
    }

    internal int StationCount(Train.Type trainType, bool onlyEnabled)
    {
        int result = 0;

        foreach (Station station in mStations)
        {
            if (station.TrainType == trainType)
            {
                // With onlyEnabled false every station of the type counts; with it true only
                // enabled ones do.
                if (!onlyEnabled || (onlyEnabled && station.Enabled))
                    result++;
            }
        }

        return result;
    }

    internal int StationCountNoRoutes(Train.Type trainType)
    {
        int result = 0;

        foreach (Station station in mStations)
        {
            if (station.TrainType == trainType && station.Enabled && !station.HasRoutes())
                result++;
        }

        return result;
    }

    internal List<Station> CollectStationsNoRoutes(Train.Type trainType)
    {
        List<Station> list = new List<Station>();

        foreach (Station station in mStations)
        {
            if (station.TrainType == trainType && station.Enabled && !station.HasRoutes())
                list.Add(station);
        }

        return list;
    }

    /// <summary>
    /// The comparison is strict: with limit 10, a station holding exactly 10 items is not counted.
    /// </summary>
    internal int StationCountQueueOverflow(int limit)
    {
        int result = 0;

        foreach (Station station in Stations)
        {
            if (station.Enabled && station.CargoContainer.GetTotalCount() > limit)
                result++;
        }

        return result;
    }

    internal List<Station> CollectStationsQueueOverflow(int limit)
    {
        List<Station> list = new List<Station>();

        foreach (Station station in Stations)
        {
            if (station.Enabled && station.CargoContainer.GetTotalCount() > limit)
                list.Add(station);
        }

        return list;
    }

    /// <summary>
    /// Sends one passenger from the first civic station in the list to the last one; the list is
    /// reversed to find the last match and then reversed back to restore its order.
    /// </summary>
    private void TestFillContainersTransshipping()
    {
        Station initCivicStation = null;
        Station finalCivicStation = null;
        foreach (Station station in mStations)
        {
            if (station.TrainType == Train.Type.Civic)
            {
                initCivicStation = station;
                break;
            }
        }
        mStations.Reverse();
        foreach (Station station in mStations)
        {
            if (station.TrainType == Train.Type.Civic)
            {
                finalCivicStation = station;
                break;
            }
        }
        mStations.Reverse();

        initCivicStation.CargoContainer.Add(new Cargo(Cargo.Type.Passanger, 1, finalCivicStation));
    }

    /// <summary>
    /// Temporary function for filling container with test data
    /// </summary>
    private void TestFillContainers()
    {
        foreach (Station station in mStations)
        {
            if (station.TrainType == Train.Type.Cargo)
            {
                TestFillContainers(station, Cargo.Type.Coal);
                TestFillContainers(station, Cargo.Type.Oil);
                TestFillContainers(station, Cargo.Type.Container);
            }

            if (station.TrainType == Train.Type.Civic)
                TestFillContainers(station, Cargo.Type.Passanger);
        }
    }

    /// <summary>
    /// Makes five attempts, each adding one cargo batch to a random enabled station of the same
    /// type and recording it in the statistics; an attempt adds nothing when no such station
    /// exists.
    /// </summary>
    private void TestFillContainers(Station s, Cargo.Type cargoType)
    {
        for (int i = 0; i != 5; ++i)
        {
            Station deststation = GetRandomDestStation(s, true);

            if (deststation != null)
            {
				var amount = MathUtil.Random.Next(3, 10);

				s.CargoContainer.Add(new Cargo(cargoType, amount, deststation));
                Game.Statistics.AddCargoGenerated(cargoType, amount);
            }
        }
    }

    /// <summary>
    /// Indicator objects are matched by name and by position among stations of the same type, so
    /// the third cargo station in the list gets "StationIndicatorCargo2", and counters run
    /// separately for cargo and civic. A missing object is logged and skipped, but the station's
    /// indicator is still updated.
    /// </summary>
    private void FindStationIndicators()
    {
        int civicIndicatorIndex = 0;
        int cargoIndicatorIndex = 0;
        foreach (Station s in mStations)
        {
            if (s.TrainType == Train.Type.Cargo)
            {
                string name = "StationIndicatorCargo" + cargoIndicatorIndex++;
                GameObject go = GameObject.Find(name);

                if (go != null)
                {
                    s.SetStationCargoIndicator(go.GetComponent<StationIndicator>());
                    StationCargoIndicatorObjects.Add(go);
                }
                else
                    Debug.Log("Station indicator not found: " + name);
            }

            if (s.TrainType == Train.Type.Civic)
            {
                string name = "StationIndicatorCivic" + civicIndicatorIndex++;
                GameObject go = GameObject.Find(name);

                if (go != null)
                {
                    s.SetStationCargoIndicator(go.GetComponent<StationIndicator>());
                    StationCargoIndicatorObjects.Add(go);
                }
                else
                    Debug.Log("Station indicator not found: " + name);
            }

            s.UpdateCargoInidcator();
        }
    }

    private void BlockPointsUnderStationIndicators()
    {
        foreach (GameObject go in StationCargoIndicatorObjects)
        {
            // A default Bounds has zero extents, so the first renderer's bounds replace it and
            // later ones are merged in.
            Bounds bounds = new Bounds();
            MeshRenderer[] mrs = go.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mr in mrs)
            {
                if (bounds.extents == Vector3.zero)
                    bounds = mr.bounds;
                else
                    bounds.Encapsulate(mr.bounds);
            }

            // Indicators whose combined bounds have a diagonal of 1 or less block no grid points.
            if (bounds.size.magnitude > 1.0f)
                mPathGrid.SetPointType(bounds, PathGrid.Point.PType.Blocked);
        }
    }

    /// <summary>
    /// Candidates are stations of the same train type other than start, and only enabled ones when
    /// seekOnlyActive is set; returns null when no station qualifies.
    /// </summary>
    internal Station GetRandomDestStation(Station start, bool seekOnlyActive)
    {
        List<Station> list = new List<Station>();

        foreach (Station finish in mStations)
        {
            if (seekOnlyActive && !finish.Enabled)
                continue;

            if (finish != start && finish.TrainType == start.TrainType)
                list.Add(finish);
        }

        if (list.Count == 0)
            return null;

        return list[MathUtil.Random.Next(list.Count)];
    }

    /// <summary>
    /// Reads keys prefix0, prefix1 and so on, up to 1000 of them, and stops at the first missing
    /// key or empty point list. Each grid point is tied to its station in both directions, and
    /// coordinates outside the grid are logged and skipped.
    /// </summary>
    private void ParseStations(string prefix, Dictionary<string, List<Tuple<int, int>>> pointData, Train.Type trainType)
    {
        for (int i = 0; i != 1000; ++i)
        {
            string key = prefix + i;

            if (!pointData.ContainsKey(key))
                break;

            if (pointData[key].Count == 0)
            {
                Debug.LogWarning("Point data for key '" + key + "' has no point coords");
                break;
            }

            Station station = new Station(trainType, NextStationIndex++);
            mStations.Add(station);

            foreach (Tuple<int, int> point in pointData[key])
            {
                PathGrid.Point gridPoint = mPathGrid.GetPoint(point.First, point.Second);

                if (gridPoint != null)
                {
                    gridPoint.SetStation(station);
                    station.AddPoint(gridPoint);
                }
                else
                    Debug.LogError("Error while parsing stations. Failed to get point at coord (" + point.First + ", " + point.Second + ")");
            }
        }
    }

    private void CreateStationPointsIndicators(GameObject stationPointIndicatorPrefab)
    {
        foreach (Station s in mStations)
            s.CreateStationPointsIndicators(stationPointIndicatorPrefab);
    }

    private void CreateStationIndicators(GameObject stationIndicatorPrefab)
    {
        foreach (Station s in mStations)
            s.CreateStationIndicator(stationIndicatorPrefab);
    }

    internal void SetPointInidcatorVisible(bool visible)
    {
        foreach (Station s in mStations)
            s.SetPointInidcatorVisible(visible);
    }

    /// <summary>
    /// Every indicator is hidden first, so only the passed stations stay visible; a null array
    /// changes nothing.
    /// </summary>
    internal void HighlightStations(params Station[] stations)
    {
        if (stations == null)
            return;

        RemoveHighlight();

        foreach (Station s in stations)
            s.SetStationIndicatorVisible(true);
    }

    internal void RemoveHighlight()
    {
        foreach (Station s in mStations)
            s.SetStationIndicatorVisible(false);
    }

    internal bool HasRoute(Station first, Station second)
    {
        return GetRoutes(first, second).Count > 0;
    }

    /// <summary>
    /// A route counts as shared when it is in both stations' unique route sets.
    /// </summary>
    internal HashSet<Route> GetRoutes(Station first, Station second)
    {
        HashSet<Route> routesFirst = first.GetUniqueRoutes();

        routesFirst.IntersectWith(second.GetUniqueRoutes());

        return routesFirst;
    }
}
