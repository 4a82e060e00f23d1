/*
 * Defines the shared base for routes that trains follow, where a place on the route is a single
 * number measured along it. Subclasses supply the geometry: the length, the 2D position, the grid
 * points with their route distances, and the station search. The base class collects the stations
 * on those points in Build. It also provides wrap-around arithmetic that treats the route as a
 * loop of GetLength units. Each route creates one nested statistics object, which recomputes its
 * counts from the route on Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal abstract class IRoute
{
    /// <summary>
    /// Distinct stations found by Build, in first-seen order. Only Build fills this list, so every
    /// station query returns nothing until Build has run.
    /// </summary>
    private List<Station> mStations = new List<Station>();

    internal IRoute(int index)
    {
        Index = index;
        Statistics = new RouteStatistics(this);
    }

    internal RouteStatistics Statistics { get; private set; }

    internal int Index { get; private set; }

    /// <summary>
    /// Lifts the 2D route position onto the ground plane: x stays x, y becomes z, and the height is
    /// 0.
    /// </summary>
    internal Vector3 GetPosition3(float routePos)
    {
        Vector2 pos = GetPosition(routePos);
        return new Vector3(pos.x, 0, pos.y);
    }

    internal abstract float GetLength();
    internal abstract Vector2 GetPosition(float routePos);
    internal abstract PathGrid.Point GetPoint(int index);
    internal abstract int GetNumPointDistances();
    internal abstract float GetPointDistance(int index);
    internal abstract Vector3 GetStartPosition();
    internal abstract float GetDistanceToStation(float position, out PathGrid.Point station, bool seekOnlyActive);
    internal abstract float GetDistanceToStation(Train.Type trainType, float position, out PathGrid.Point station, bool seekOnlyActive);

    /// <summary>
    /// Walks the indices reported by GetNumPointDistances, not every grid point, so a subclass must
    /// have its distances ready before calling this. A station met more than once is stored only
    /// once.
    /// </summary>
    internal virtual void Build()
    {
        for (int i = 0; i < GetNumPointDistances(); i++)
        {
            PathGrid.Point point = GetPoint(i);
            if (point.HasStation())
            {
                Station station = point.GetStation();
                if (!mStations.Contains(station))
                {
                    mStations.Add(station);
                }
            }
        }
    }

    internal bool HasStations()
    {
        return mStations.Count > 0;
    }

    internal bool HasStations(Train.Type trainType)
    {
        return GetNumStations(trainType) > 0;
    }

    internal bool HasStation(Station station)
    {
        return mStations.Contains(station);
    }

    internal int GetNumStations(Train.Type trainType)
    {
        int count = 0;
        foreach (Station station in mStations)
        {
            if (station.TrainType == trainType)
            {
                ++count;
            }
        }

        return count;
    }

    internal List<Station> CollectStations(Train.Type trainType)
    {
        return mStations.FindAll(s => { return s.TrainType == trainType; });
    }

    internal IEnumerable<Station> Stations
    {
        get { return mStations; }
        private set { }
    }

    /// <summary>
    /// Tests whether position lies in [start, start + distance] on the looped route. Example with
    /// length 100, start 90 and distance 20: end wraps to 10, so 95 and 5 are inside and 50 is not.
    /// </summary>
    internal bool IsPositionInsideInterval(float position, float start, float distance)
    {
        float length = GetLength();
        float end = start + distance;

        // this is no more the length of the interval, but the end of the interval
        if (end > length)
        {
            end -= length;
            return (position >= start && position <= length) || (position <= end);
        }
        else
        {
            return position >= start && position <= end;
        }
    }

    /// <summary>
    /// Folds a position back into the loop. C# % keeps the sign of the dividend, so a negative
    /// position is shifted up by one length. With length 100: -30 gives 70, -250 gives 50, 250
    /// gives 50, and exactly 100 stays 100.
    /// </summary>
    internal float GetValidPosition(float position)
    {
        float length = GetLength();
        float validPosition = position;

        if (validPosition < 0.0f)
        {
            validPosition = length + validPosition % length;
        }

        if (validPosition > length)
        {
            validPosition %= length;
        }

        return validPosition;
    }

    /// <summary>
    /// Forward distance from start to finish, crossing the end of the loop when finish lies behind
    /// start. With length 100, start 80 and finish 20 give 40.
    /// </summary>
    internal float GetDistanceBetween(float start, float finish)
    {
        if (finish >= start)
        {
            return finish - start;
        }

        return finish + GetLength() - start;
    }

    /// <summary>
    /// Per-route counters. TotalIncome and the cargo totals change only through callers, while the
    /// station and train counts are refreshed by Update.
    /// </summary>
    internal class RouteStatistics
    {
        private IRoute Route;
        internal long TotalIncome;

        private long[] CargoDelivered;

        internal RouteStatistics(IRoute route)
        {
            this.Route = route;
            // One slot per cargo type, indexed by the type's enum value.
            this.CargoDelivered = new long[Cargo.Type.Count];
        }

        internal int TrainCount { get; private set; }
        internal int CivicStationCount { get; private set; }
        internal int CargoStationCount { get; private set; }

        /// <summary>
        /// Train counts come from the train manager and are refreshed only for Route instances. Any
        /// other kind of route keeps its previous TrainCount.
        /// </summary>
        internal void Update()
        {
            Route route = this.Route as Route;
            if (route != null)
            {
                TrainCount = Game.mGameRoot.mTrainManager.CalculateTrainsOnRoute(route);
            }

            CivicStationCount = this.Route.GetNumStations(Train.Type.Civic);
            CargoStationCount = this.Route.GetNumStations(Train.Type.Cargo);
        }

        internal long GetCargoDelivered(Cargo.Type cargoType)
        {
            // Cargo.Type.None has no slot: reading it yields 0 and adding to it is ignored.
            if (cargoType != Cargo.Type.None)
            {
                return this.CargoDelivered[(int)cargoType.CargoTypeEnum];
            }

            return 0;
        }

        internal void AddCargoDelivered(Cargo.Type cargoType, long amount)
        {
            if (cargoType != Cargo.Type.None)
            {
                this.CargoDelivered[(int)cargoType.CargoTypeEnum] += amount;
            }
        }
    }
}
