/*
 * Holds a train's cargo grouped by destination station, with each station mapping to a list of
 * Cargo entries. Add merges incoming units into an entry of the same kind when one exists and
 * otherwise appends. Queries sum or filter across all lists, MoveCargo shifts units between
 * entries and whole containers, and RemoveEmptyCargo prunes zero-count entries but keeps station
 * keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
class CargoContainer
{

    // Contains the cargo that is being carried by the train
    private Dictionary<Station, List<Cargo>> CargoCollection = new Dictionary<Station, List<Cargo>>();

    public CargoContainer()
    {

    }

    /// <summary>
    /// Live views of the dictionary; a key stays even when its list holds only empty entries.
    /// </summary>
    internal IEnumerable<Station> DestStations {
        get { return CargoCollection.Keys; }
        private set { }
    }

    internal IEnumerable<List<Cargo>> CargoLists {
        get { return CargoCollection.Values; }
        private set { }
    }

    internal void Add(Cargo cargo)
    {
        if (!CargoCollection.ContainsKey(cargo.DestStation))
        {
            CargoCollection.Add(cargo.DestStation, new List<Cargo>());
        }
            
        List<Cargo> cargoList = CargoCollection[cargo.DestStation];

        // The list is already keyed by destination, so a merge depends on kind alone; on a merge
        // the incoming object is not stored.
        foreach (Cargo c in cargoList)
        {
            if (c.Add(cargo))
            {
                return;
            }
        }
        cargoList.Add(cargo);
    }

    internal void Add(Cargo.Type cargoType, Station destStation, int count)
    {
        if (!CargoCollection.ContainsKey(destStation))
        {
            CargoCollection.Add(destStation, new List<Cargo>());
        }

        List<Cargo> cargoList = CargoCollection[destStation];

        foreach (Cargo cargo in cargoList)
        {
            if (cargo.Add(cargoType, destStation, count))
            {
                return;
            }
        }
        cargoList.Add(new Cargo(cargoType, count, destStation));
    }

    internal List<Cargo> Peek(Station destination)
    {
        if (!CargoCollection.ContainsKey(destination))
        {
            return new List<Cargo>();
        }
        List<Cargo> cargoList = CargoCollection[destination];
        // Removes the station and hands its list to the caller; a missing station gives a new
        // empty list.
        CargoCollection.Remove(destination);
        return cargoList;
    }

    internal List<Cargo> GetCargoList(Station destination)
    {
        if (!CargoCollection.ContainsKey(destination))
        {
            return new List<Cargo>();
        }
        // Returns the stored list itself, so changes to it change the container.
        return CargoCollection[destination];
    }

    internal int GetCargoCount(Station destination)
    {
        List<Cargo> cargoList = GetCargoList(destination);
        int count = 0;
        foreach (Cargo cargo in cargoList)
        {
            count += cargo.Count;
        }
        return count;
    }

    internal List<Cargo> GetCargoList(Cargo.Type cargoType)
    {
        List<Cargo> cargoList = new List<Cargo>();
        foreach (List<Cargo> cList in CargoCollection.Values)
        {
            foreach (Cargo cargo in cList)
            {
                if (cargo.CargoType == cargoType)
                {
                    cargoList.Add(cargo);
                }
            }
        }
        return cargoList;
    }

    /// <summary>
    /// Collects entries of one kind with an enabled destination. Entries for stations on the route
    /// count toward maxCapacity, and the scan stops once that is reached, keeping the entry that
    /// crossed it: with maxCapacity 10 and on-route entries of 6 and 5, both are taken and filled
    /// becomes 11. Off-route entries met before stopping go after them, uncounted.
    /// </summary>
    internal List<Cargo> GetCargoList(Cargo.Type cargoType, IRoute route, int maxCapacity)
    {
        List<Cargo> cargoList = new List<Cargo>();
        List<Cargo> unlimitedAmountCargoList = new List<Cargo>();
        int filledCapacity = 0;

        foreach (List<Cargo> cList in CargoCollection.Values)
        {
            foreach (Cargo cargo in cList)
            {
                if (cargo.CargoType == cargoType && cargo.DestStation.Enabled)
                {
                    if (route.HasStation(cargo.DestStation))
                    {
                        cargoList.Add(cargo);
                        filledCapacity += cargo.Count;
                    }
                    else
                    {
                        unlimitedAmountCargoList.Add(cargo);
                    }
                    if (filledCapacity >= maxCapacity)
                    {
                        break;
                    }
                }
            }
            // The inner break ends only one station's list, so the check repeats to stop the outer
            // loop.
            if (filledCapacity >= maxCapacity)
            {
                break;
            }
        }
        cargoList.AddRange(unlimitedAmountCargoList);
        return cargoList;
    }

    internal int GetCargoCount(Cargo.Type cargoType)
    {
        int count = 0;
        foreach (List<Cargo> cList in CargoCollection.Values)
        {
            foreach (Cargo cargo in cList)
            {
                if (cargo.CargoType == cargoType)
                {
                    count += cargo.Count;
                }
            }
        }
        return count;
    }

    internal List<Cargo> GetCargoList()
    {
        List<Cargo> cargoList = new List<Cargo>();
        foreach (List<Cargo> cList in CargoCollection.Values)
        {
            cargoList.AddRange(cList);
        }
        return cargoList;
    }

    internal int GetTotalCount()
    {
        int count = 0;
        foreach (List<Cargo> cList in CargoCollection.Values)
        {
            foreach (Cargo cargo in cList)
            {
                count += cargo.Count;
            }
        }
        return count;
    }

    internal int GetTotalDestStationCount()
    {
        int count = 0;
        foreach (List<Cargo> cargoList in CargoCollection.Values)
        {
            // Cargo.Peek can drain entries to zero and RemoveEmptyCargo keeps keys, so a station
            // counts only if an entry still holds units.
            if (HasCargoInList(cargoList))
            {
                count++;
            }
        }
        return count;
    }

    private bool HasCargoInList(List<Cargo> cargoList)
    {
        if (cargoList.Count == 0)
        {
            return false;
        }
        foreach(Cargo cargo in cargoList)
        {
            if (cargo.Count > 0)
            {
                return true;
            }
        }
        return false;
        
    }

    /// <summary>
    /// Moves up to maxCount units from source into this container and returns the number moved:
    /// source 7 with maxCount 5 moves 5 and leaves 2 in source.
    /// </summary>
    internal int MoveCargo(Cargo source, int maxCount)
    {
        int count = UnityEngine.Mathf.Min(source.Count, maxCount);
        if (count == 0)
        {
            return 0;
        }

        Cargo movedPart = source.Peek(count);
        Add(movedPart);
        return count;
    }

    internal void MoveCargo(CargoContainer source)
    {
        List<Cargo> sourceCargoList = source.GetCargoList();
        // Working from a snapshot list, source is emptied first, so its Cargo objects end up here
        // rather than in both containers.
        source.Clear(); // Empty out current list
        foreach(Cargo cargo in sourceCargoList)
        {
            Add(cargo);
        }
    }

    internal void Clear()
    {
        CargoCollection.Clear();
    }

    internal void RemoveEmptyCargo()
    {
        foreach (List<Cargo> cargoList in CargoCollection.Values)
        {
            // Station keys remain, even when their lists become empty.
            cargoList.RemoveAll(cargo => cargo.Count == 0);
        }
    }

}
