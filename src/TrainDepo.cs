/*
 * Keeps a stock count for each wagon and locomotive instance that TrainManager supplies, and a
 * list of whole trains parked in the depot with one UI list entry per train. PutWagon adds one to
 * a stock count and PeekWagon takes one out, both keyed by the same GameObject instances. AddTrain
 * records a train and builds its list entry with a preview of up to its last ten wagons.
 * RemoveTrain finds that entry through its controller's mTrain link, destroys it and forgets the
 * train.
 */
using System.Collections.Generic;
using UnityEngine;

// In a for each loop, we shouldn't remove elements from the collection we iterate over.
internal class TrainDepo
{
    /// <summary>
    /// Holds one UI entry per train in mTrains; RemoveTrain matches an entry back to its train
    /// through the controller's mTrain field.
    /// </summary>
    private List<UnityEngine.GameObject> mTrainDepoListElements = new List<UnityEngine.GameObject>();
    private List<Train> mTrains = new List<Train>();

    // We store an aggregation (int) of each wagon so that it is the count
    private Dictionary<UnityEngine.GameObject, int> Wagons = new Dictionary<UnityEngine.GameObject, int>();

    private UnityEngine.GameObject[] WagonImages;
    private UnityEngine.GameObject[] LocomotiveImages;
    private UnityEngine.GameObject TrainInDepoListElementPrefab;

    // not serialized in unity
    private UnityEngine.GameObject TrainDepoListContent;
    private TrainManager TrainManager;

    /// <summary>
    /// The stock keys are fixed here, so TrainManager must already expose its instances.
    /// Dictionary.Add throws if one GameObject appears twice across the wagon and locomotive
    /// arrays. Every count starts at 0.
    /// </summary>
    internal TrainDepo(TrainManager trainManager, UnityEngine.GameObject[] wagonImages, UnityEngine.GameObject[] locomotiveImages, UnityEngine.GameObject trainInDepoListElementPrefab, UnityEngine.GameObject trainDepoListContent)
    {
        TrainManager = trainManager;
        WagonImages = wagonImages;
        LocomotiveImages = locomotiveImages;
        TrainInDepoListElementPrefab = trainInDepoListElementPrefab;
        TrainDepoListContent = trainDepoListContent;
        // For each wagon and locomotive instance, initialize the wagon counter to 0
        foreach (GameObject wagon in TrainManager.GetWagonInstances())
        {
            Wagons.Add(wagon, 0);
        }
        foreach (GameObject locomotive in TrainManager.GetLocomotiveInstances())
        {
            Wagons.Add(locomotive, 0);
        }
    }

    /// <summary>
    /// An unknown object logs an error and returns 0, the same result as an empty stock.
    /// </summary>
    internal int GetNumWagons(GameObject wagon)
    {
        if (!Wagons.ContainsKey(wagon))
        {
            UnityEngine.Debug.LogError("Wagon '" + wagon.name + "' is not a wagon or locomotive instance.");
            return 0;
        }
        return Wagons[wagon];
    }

    // To be called after buying the train
    internal void PutWagon(Train.Wagon wagon)
    {
        // PrefabIndex selects from the locomotive instances or the wagon instances, depending on
        // the wagon's kind.
        GameObject wagonGo = wagon.IsLocomotive() ? TrainManager.GetLocomotiveInstance(wagon.PrefabIndex) : TrainManager.GetWagonInstance(wagon.PrefabIndex);
        if (null == wagonGo)
        {
            UnityEngine.Debug.LogError("Failed to find " + (wagon.IsLocomotive() ? " locomotive " : " wagon ") + "instance with prefab index: " + wagon.PrefabIndex);
            return;
        }

        if (!Wagons.ContainsKey(wagonGo))
        {
            UnityEngine.Debug.LogError("Wagon '" + wagonGo.name + "' is not a wagon or locomotive instance.");
            return;
        }
        Wagons[wagonGo] += 1;
    }

    /// <summary>
    /// Takes one unit out of stock. It returns false and changes nothing if the object is unknown
    /// or its count is 0. Otherwise it decrements the count, for example from 2 to 1, and returns
    /// true.
    /// </summary>
    internal bool PeekWagon(GameObject wagon)
    {
        if (!Wagons.ContainsKey(wagon))
        {
            UnityEngine.Debug.LogError("Wagon '" + wagon.name + "' is not a wagon or locomotive instance.");
            return false;
        }

        if (Wagons[wagon] == 0)
        {
            return false;
        }

        Wagons[wagon] -= 1;
        return true;
    }

    internal bool HasTrain(Train train)
    {
        return mTrains.Contains(train);
    }

    internal void AddTrain(Train train)
    {
        if (HasTrain(train))
        {
            UnityEngine.Debug.LogError("Train already in depo. Impossible to add it one more time.");
            return;
        }
        mTrains.Add(train);
        // We print (part of the) train in the train list
        int maxNumWagonsToDisplay = 10;
        int numWagons = train.GetNumLocoWagons();
        // This shows only the tail of the train. With 14 wagons, beginIndex is 4 and indices 4 to
        // 13 are shown. With 6 wagons, beginIndex is 0 and all of them are shown.
        int beginIndex = Mathf.Max(0, numWagons - maxNumWagonsToDisplay);

        GameObject trainUiElement = GameObject.Instantiate(TrainInDepoListElementPrefab, TrainDepoListContent.transform);
        mTrainDepoListElements.Add(trainUiElement);
        TrainInDepoListElementController trainListElementController = trainUiElement.GetComponent<TrainInDepoListElementController>();
        // RemoveTrain later uses this link to find the entry again.
        trainListElementController.mTrain = train;
        for (int wagonIndex = beginIndex; wagonIndex < numWagons; ++wagonIndex)
        {
            Train.Wagon wagon = train.GetWagonAt(wagonIndex);
            if (wagon.IsLocomotive())
            {
                // The image arrays are indexed by the same PrefabIndex as the instance lookups, so
                // they must stay in the same order.
                trainListElementController.AddWagonImageToPreview(LocomotiveImages[wagon.PrefabIndex]);
            }
            else
            {
                trainListElementController.AddWagonImageToPreview(WagonImages[wagon.PrefabIndex]);
            }
        }
    }

    internal void RemoveTrain(Train train)
    {
        foreach (GameObject trainUiObject in mTrainDepoListElements)
        {
            TrainInDepoListElementController trainListElementController = trainUiObject.GetComponent<TrainInDepoListElementController>();
            // No need to use 'equals' as we manage only one instance of 'Train' for each physical train
            if (trainListElementController.mTrain == train)
            {
                // Destroy the object containing the list of train
                // and its children will be destroyed automatically.
                GameObject.Destroy(trainUiObject);
                mTrainDepoListElements.Remove(trainUiObject);
                // Leaving right after Remove keeps the foreach from advancing over the changed
                // list, which would throw. Only the first matching entry is destroyed.
                break;
            }
        }
        // The train is dropped even if no entry matched. List.Remove just returns false for a
        // train that isn't present.
        mTrains.Remove(train);
    }
}
