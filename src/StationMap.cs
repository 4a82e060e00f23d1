/*
 * Builds a directed graph of stations from the routes that have trains of a given type, and
 * answers route questions over it. Build links the stations of each such route in a loop and
 * records which stations can reach which; the reachability table then grows through a fixed number
 * of expansion passes. BuildRoute runs a breadth-first search that writes step counts into each
 * node's PathDistance and then walks back from the finish along back links with smaller counts.
 * PathDistance is shared state, so it is reset to int.MaxValue after every search; without that
 * reset a later search could not revisit those nodes.
 */
using System;
using System.Collections.Generic;

internal class StationMap
{
    internal class StationNode
    {
        /// <summary>
        /// Step count from the current search's start node; int.MaxValue means not reached.
        /// </summary>
        internal int PathDistance = int.MaxValue;
        private List<StationNode> mNeighbours = new List<StationNode>();
        private List<StationNode> mBackNeighbours = new List<StationNode>();

        internal StationNode(Station station)
        {
            Station = station;
        }

        internal Station Station { get; private set; }

        internal IEnumerable<StationNode> Neighbours { get { return mNeighbours; } private set { } }

        /// <summary>
        /// Adds a forward link from this node and the matching back link on the other node, so the
        /// backtrack in BuildRoute can follow links backwards; repeat calls add nothing.
        /// </summary>
        internal void AddNeighbour(StationNode node)
        {
            if (!mNeighbours.Contains(node))
                mNeighbours.Add(node);

            if (!node.mBackNeighbours.Contains(this))
                node.mBackNeighbours.Add(this);
        }

        internal IEnumerable<StationNode> BackNeighbours { get { return mBackNeighbours; } private set { } }
    }

    private Dictionary<Station, StationNode> mStations = new Dictionary<Station, StationNode>();
    /// <summary>
    /// Reachability is recorded in both directions, even though the neighbour links have a
    /// direction.
    /// </summary>
    private Dictionary<Station, List<Station>> mReachebleStations = new Dictionary<Station, List<Station>>();

    public StationMap()
    {
    }

    /// <summary>
    /// Routes without trains of this type are ignored. For stations A, B, C on a route the links
    /// are A to B, B to C and C back to A; a route with fewer than two stations of the type adds
    /// nothing.
    /// </summary>
    internal void Build(IEnumerable<Route> routes, Train.Type trainType)
    {
        foreach (Route route in routes)
        {
            if (!Game.mGameRoot.mTrainManager.HasTrainsOnRoute(route, trainType))
                continue;

            List<Station> stations = route.CollectStations(trainType);

            if (stations.Count >= 2)
            {
                for (int i = 1; i < stations.Count; ++i)
                    AddStationLink(stations[i - 1], stations[i]);

                AddStationLink(stations[stations.Count - 1], stations[0]);
            }
        }

        BuildStationReachebilityLists();
    }

    private void AddStationLink(Station station1, Station station2)
    {
        StationNode node1 = GetOrCreate(station1);
        StationNode node2 = GetOrCreate(station2);

        node1.AddNeighbour(node2);

        AddReachebleStations(station1, station2);
        AddReachebleStations(station2, station1);
    }

    /// <summary>
    /// Each pass joins every station with the stations reachable from the stations it can already
    /// reach, in both directions. There are always three passes, not a loop that runs until nothing
    /// changes, so each pass extends reach by a bounded number of hops.
    /// </summary>
    private void BuildStationReachebilityLists()
    {
        for (int i = 0; i != 3; ++i)
        {
            List<Station> lst = new List<Station>();

            foreach (Station s1 in mReachebleStations.Keys)
            {
                lst.AddRange(mReachebleStations[s1]);

                foreach (Station s2 in lst)
                {
                    foreach (Station s3 in mReachebleStations[s2])
                    {
                        AddReachebleStations(s1, s3);
                        AddReachebleStations(s3, s1);
                    }
                }

                lst.Clear();
            }
        }
    }

    private StationNode GetOrCreate(Station station)
    {
        if (mStations.ContainsKey(station))
            return mStations[station];

        StationNode node = new StationNode(station);

        mStations.Add(station, node);

        return node;
    }

    private StationNode GetOrNull(Station station)
    {
        if (mStations.ContainsKey(station))
            return mStations[station];

        return null;
    }

    internal Station GetRandomReachebleStation(Station start)
    {
        if (mReachebleStations.ContainsKey(start))
        {
            List<Station> stations = mReachebleStations[start];

            if (stations.Count > 0)
            {
                int index = MathUtil.Random.Next(stations.Count);
                return stations[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the second station of the shortest route, or null when no route exists. With links A
    /// to B, B to C and C to A, GetNextStation(A, C) returns B.
    /// </summary>
    internal Station GetNextStation(Station start, Station finish)
    {
        List<Station> stationRoute = null;

        if (BuildRoute(start, finish, out stationRoute) && stationRoute.Count > 1)
            return stationRoute[1];

        return null;
    }

    /// <summary>
    /// Returns false with a null route when both stations are the same or either one is not in the
    /// graph.
    /// </summary>
    internal bool BuildRoute(Station start, Station finish, out List<Station> stationRoute)
    {
        if (start == finish)
        {
            stationRoute = null;
            return false;
        }

        StationNode startNode = GetOrNull(start);
        StationNode finishNode = GetOrNull(finish);

        if (startNode == null || finishNode == null)
        {
            stationRoute = null;
            return false;
        }

        List<StationNode> currList = new List<StationNode>();
        currList.Add(startNode);
        startNode.PathDistance = 0;

        List<StationNode> nextList = new List<StationNode>();

        int nstep = 1;
        bool foundRoute = false;

        while (true)
        {
            foreach (StationNode node in currList)
            {
                foreach (StationNode neighbour in node.Neighbours)
                {
                    if (neighbour.PathDistance > nstep)
                    {
                        neighbour.PathDistance = nstep;

                        // The break only leaves the neighbour loop, so the search goes on level by
                        // level until no new node is found. The finish node is not added to the
                        // next level.
                        if (neighbour == finishNode)
                        {
                            foundRoute = true;
                            break;
                        }

                        nextList.Add(neighbour);
                    }
                }
            }

            if (nextList.Count == 0)
                break;

            nstep++;
            currList = nextList;
            nextList = new List<StationNode>();
        }

        if (!foundRoute)
        {
            ClearPathDistances();
            stationRoute = null;
            return false;
        }

        stationRoute = new List<Station>();
        stationRoute.Add(finish);

        StationNode current = finishNode;
        
        // For A to B to C, C gets 2 and B gets 1. The walk from C picks back neighbour B because 1
        // is less than 2, then A because 0 is less than 1, which gives C, B, A and then A, B, C
        // after the reverse. A node that was not reached keeps int.MaxValue and is never picked.
        while (true)
        {
            foreach (StationNode n in current.BackNeighbours)
            {
                if (n.PathDistance < current.PathDistance)
                {
                    current = n;
                    break;
                }
            }

            stationRoute.Add(current.Station);

            if (current == startNode)
                break;
        }

        stationRoute.Reverse();

        ClearPathDistances();
        AddReachebleStations(start, finish);

        return true;
    }

    /// <summary>
    /// Checks the cached table first and runs a full search only on a miss; a successful search
    /// adds the pair to the table.
    /// </summary>
    internal bool HasRoute(Station start, Station finish)
    {
        if (HasReachebleStation(start, finish))
            return true;

        List<Station> stationRoute = null;

        return BuildRoute(start, finish, out stationRoute);
    }

    private void AddReachebleStations(Station start, Station finish)
    {
        if (start == finish)
            return;

        if (!mReachebleStations.ContainsKey(start))
            mReachebleStations.Add(start, new List<Station>());

        if (!(mReachebleStations[start].Contains(finish)))
            mReachebleStations[start].Add(finish);
    }

    /// <summary>
    /// Has a side effect: an unknown start station gets an empty entry in the table.
    /// </summary>
    private bool HasReachebleStation(Station start, Station finish)
    {
        if (!mReachebleStations.ContainsKey(start))
        {
            mReachebleStations.Add(start, new List<Station>());
            return false;
        }

        return mReachebleStations[start].Contains(finish);
    }

    private void ClearPathDistances()
    {
        foreach (StationNode node in mStations.Values)
            node.PathDistance = int.MaxValue;
    }
}
