/*
 * Manages every train running on the map. Start registers cargo and indicator templates with pools
 * and builds the depot, and Reset must run before trains are started or highlighted, because it
 * supplies the route manager and creates the indicator pool. Update advances each train in equal
 * substeps and then removes empty ones. Trains are built from wagon and locomotive templates, and
 * they leave the map either by being destroyed, which returns bought wagons to the depot, or by
 * being moved to the depot whole. UpdateWagonView picks pooled cargo meshes from the cargo count
 * and capacity and places them on each wagon, and the methods below it handle delivery indicators
 * and highlight markers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Several template arrays are expected in a fixed order. WagonInstances and LocomotiveInstances
/// pair index by index with WagonImages and LocomotiveImages. CoalCargoInstances must hold 9
/// entries, UniqueCoalCargoInstances 3 and ContainerCargoInstances 4, or UpdateWagonView logs an
/// error and shows no cargo.
/// </summary>
class TrainManager : MonoBehaviour
{
    //serialized private members

    [SerializeField]
    private GameObject[] WagonInstances = null;

    [SerializeField]
    private GameObject[] LocomotiveInstances = null;

    [SerializeField]
    private GameObject[] WagonImages = null;

    [SerializeField]
    private GameObject[] LocomotiveImages = null;

    [SerializeField]
    private GameObject TrainInDepoListElementPrefab = null;

    [SerializeField]
    private GameObject TrainDepoListContent = null;

    [SerializeField]
    private GameObject[] CoalCargoInstances = null;

    [SerializeField]
    private GameObject[] UniqueCoalCargoInstances = null;

    [SerializeField]
    private GameObject[] ContainerCargoInstances = null;

    [SerializeField]
    private GameObject PassengersLoadIndicatoInstance = null;

    [SerializeField]
    private GameObject CoalLoadIndicatorInstance = null;

    [SerializeField]
    private GameObject OilLoadIndicatorInstance = null;

    [SerializeField]
    private GameObject ContainerLoadIndicatorInstance = null;

    [SerializeField]
    private GameObject MoneyEarnedIndicatorInstance = null;

    [SerializeField]
    private GameObject TrainIndicatorPrefab = null;

    //private members

    private MultipleGameObjectPool CargoPool = new MultipleGameObjectPool();

    /// <summary>
    /// Taken by each new train and then incremented, so in the shown code a train index is never
    /// handed out twice.
    /// </summary>
    private int NextTrainIndex = 0;

    /// <summary>
    /// Holds one pooled set per indicator template registered in Start. Acquire is always given one
    /// of those five templates.
    /// </summary>
    private MultipleGameObjectPool CargoInidcatorDeliveredPool = new MultipleGameObjectPool();

    /// <summary>
    /// Maps each highlighted train to the pooled marker object shown above its first locomotive. A
    /// train has at most one entry.
    /// </summary>
    private Dictionary<Train, GameObject> HighlightedTrainDictionary = new Dictionary<Train, GameObject>();

    /// <summary>
    /// Created in Reset, so highlighting before Reset has run finds no pool.
    /// </summary>
    private GameObjectPool TrainIndicatorPool;

    private RouteManager mRouteManager = null;

    private List<Train> mTrains = new List<Train>();

    private Train mSelectedTrain = null;

    /// <summary>
    /// A reusable buffer for DestroyEmptyTrains, kept as a field so each frame does not allocate a
    /// new list. It is cleared after every use.
    /// </summary>
    private List<Train> TempEmptyTrains = new List<Train>();

    private TrainDepo mTrainDepo = null;

    //public and internal members

    internal delegate void SelectedTrainChangeHandler(Train oldSelected, Train newSelected);

    internal event SelectedTrainChangeHandler SelectedTrainChangedEvent;

    internal Train SelectedTrain
    {
        get
        {
            return mSelectedTrain;
        }
        set
        {
            // The event fires only on a real change, passing both the old and the new train.
            // Assigning the same train again, including null over null, is silent.
            if(mSelectedTrain != value)
            {
                Train oldSelected = mSelectedTrain;
                mSelectedTrain = value;
                if (SelectedTrainChangedEvent != null)
                {
                    SelectedTrainChangedEvent(oldSelected, mSelectedTrain);
                }
            }
        }
    }

    /// <summary>
    /// Clears the selection only when this train is the selected one, so it is harmless for any
    /// other train.
    /// </summary>
    internal void UnselectTrain(Train train)
    {
        if(SelectedTrain == train)
        {
            SelectedTrain = null;
        }
    }

    /// <summary>
    /// Subscribes to route deletion so that trains on a deleted route go to the depot. It also
    /// creates the indicator pool used by HighlightTrains.
    /// </summary>
    internal void Reset(RouteManager routeManager)
    {
        mRouteManager = routeManager;
        mRouteManager.RouteDeletedEvent += RouteDeletedEvent;

        TrainIndicatorPool = new GameObjectPool(TrainIndicatorPrefab);
    }

    //unity handlers

    void Start()
    {
        // Every template that StartMoneyEarnedIndicator and StartCargoLoadedIndicator later pass
        // to Acquire is registered here.
        CargoInidcatorDeliveredPool.AddInstance(PassengersLoadIndicatoInstance);
        CargoInidcatorDeliveredPool.AddInstance(CoalLoadIndicatorInstance);
        CargoInidcatorDeliveredPool.AddInstance(OilLoadIndicatorInstance);
        CargoInidcatorDeliveredPool.AddInstance(ContainerLoadIndicatorInstance);
        CargoInidcatorDeliveredPool.AddInstance(MoneyEarnedIndicatorInstance);

        foreach (GameObject coalCargo in CoalCargoInstances)
        {
            CargoPool.AddInstance(coalCargo);
        }

        foreach (GameObject containerCargo in ContainerCargoInstances)
        {
            CargoPool.AddInstance(containerCargo);
        }

        // The depot receives this manager and the image arrays. The count checks below only log an
        // error and do not stop setup.
        mTrainDepo = new TrainDepo(this, WagonImages, LocomotiveImages, TrainInDepoListElementPrefab, TrainDepoListContent);

        if (WagonInstances.Length != WagonImages.Length)
        {
            Debug.LogError("Number of wagon instances doesn't match number of wagon images. " +
                "Instances: " + WagonInstances.Length + ", Images: " + WagonImages.Length);
        }

        if (LocomotiveInstances.Length != LocomotiveImages.Length)
        {
            Debug.LogError("Number of locomotive instanced doesn't match number of locomotive images. " +
                "Instance: " + LocomotiveInstances.Length + ", Images: " + LocomotiveImages.Length);
        }
    }

    void Update()
    {
        if(Game.Paused)
        {
            return;
        }

        // The frame time is split into equal substeps. For example, a deltaTime of 0.03 with
        // NumUpdates of 3 calls each train's Update three times with 0.01.
        float dt = Time.deltaTime / Game.Speed.NumUpdates;
        for(int UpdateCounter = 0; UpdateCounter < Game.Speed.NumUpdates; UpdateCounter++)
        {
            foreach (Train train in mTrains)
            {
                train.Update(dt);
            }
        }

        // Empty trains are removed once, after all substeps have run.
        DestroyEmptyTrains();
    }

    // internal members

    internal void CheckTrains()
    {
        // Empty trains are removed first. Then any train that lacks either a locomotive or a wagon
        // is destroyed as well.
        DestroyEmptyTrains();

        // Matches are collected first because DestroyTrain removes trains from mTrains, and
        // changing the list inside its own foreach would throw.
        List<Train> tempTrains = new List<Train>();
        foreach(Train train in mTrains)
        {
            if (train.HasLocomotives() == false || train.HasWagons() == false)
            {
                tempTrains.Add(train);
                continue;
            }
        }
        foreach(Train train in tempTrains)
        {
            DestroyTrain(train);
        }
    }

    void DestroyEmptyTrains()
    {
        // Collect first, destroy second, for the same reason as in CheckTrains: DestroyTrain
        // removes the train from mTrains.
        foreach (Train train in mTrains)
        {
            if(train.IsEmpty())
            {
                TempEmptyTrains.Add(train);
            }
        }
        foreach(Train emptyTrain in TempEmptyTrains)
        {
            DestroyTrain(emptyTrain);
        }
        TempEmptyTrains.Clear();

    }

    internal List<Train> CollectTrainsOnRoute(Route route)
    {
        List<Train> trains = new List<Train>();
        foreach(Train train in mTrains)
        {
            if(train.GetRoute() == route)
            {
                trains.Add(train);
            }
        }
        return trains;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, so existing entries are kept.
    /// </summary>
    internal void CollectTrainsOnRoute(Route route, List<Train> trains)
    {
        foreach (Train train in mTrains)
        {
            if (train.GetRoute() == route)
            {
                trains.Add(train);
            }
        }
    }

    internal int CalculateTrainsOnRoute(Route route)
    {
        int numTrains = 0;
        foreach (Train train in mTrains)
        {
            if (train.GetRoute() == route)
            {
                ++numTrains;
            }
        }
        return numTrains;
    }
    
    internal bool HasTrainsOnRoute(Route route, Train.Type trainType)
    {
        foreach(Train train in mTrains)
        {
            // Returns on the first train that matches both the route and the type.
            if( train.GetRoute() == route &&
                train.TrainType == trainType )
            {
                return true;
            }
        }
        return false;
    }

    internal IEnumerable<Train> Trains
    {
        get
        {
            return mTrains;
        }
        private set
        {

        }
    }   

    internal IEnumerable<GameObject> GetWagonInstances()
    {
        return WagonInstances;
    }

    internal IEnumerable<GameObject> GetLocomotiveInstances()
    {
        return LocomotiveInstances;
    }

    /// <summary>
    /// An index at or past the end of WagonInstances yields null instead of a wagon.
    /// </summary>
    internal Train.Wagon CreateWagon(int index)
    {
        if (index >= WagonInstances.Length)
        {
            return null;
        }
        return CreateWagon(WagonInstances[index]);
    }

    internal Train.Wagon CreateWagon(GameObject wagonInstance)
    {
        // This changes the template itself, not the copy, so every later clone starts with its
        // collider disabled.
        wagonInstance.GetComponent<Collider>().enabled = false;
        // The bounds are read from the template. Its z size becomes the wagon's full length, and
        // 85 percent of that becomes the first length argument. For example, a z size of 10 gives
        // 8.5 and 10.
        Bounds bounds = wagonInstance.GetComponent<MeshRenderer>().bounds;
        WagonPrefabData PrefabData = wagonInstance.GetComponent<WagonPrefabData>();
        GameObject obj = Instantiate(wagonInstance);
        // The copy drops its WagonPrefabData, so the template's data is passed to the wagon
        // directly. Unity's Destroy removes the component at the end of the frame, not at once.
        Destroy(obj.GetComponent<WagonPrefabData>());
        return new Train.Wagon(PrefabData, GetWagonPrefabInstance(wagonInstance), obj, bounds.size.z * 0.85f, bounds.size.z, mTrainDepo.PeekWagon(wagonInstance));
    }

    internal void DestroyWagon(Train.Wagon wagon)
    {
        // Only bought wagons are handed back to the depot. The scene object is destroyed in either
        // case.
        if(wagon.Bought)
        {
            mTrainDepo.PutWagon(wagon);
        }
        wagon.mOriginalMaterial = null;
        Destroy(wagon.mObject);
    }

    internal Train.Locomotive CreateLocomotive(int index)
    {
        if(index >= LocomotiveInstances.Length)
        {
            return null;
        }
        return CreateLocomotive(LocomotiveInstances[index]);
    }

    /// <summary>
    /// Follows the same steps as CreateWagon, but records the index from LocomotiveInstances.
    /// </summary>
    internal Train.Locomotive CreateLocomotive(GameObject locomotiveInstance)
    {
        locomotiveInstance.GetComponent<Collider>().enabled = false;
        Bounds bounds = locomotiveInstance.GetComponent<MeshRenderer>().bounds;
        WagonPrefabData PrefabData = locomotiveInstance.GetComponent<WagonPrefabData>();
        GameObject obj = Instantiate(locomotiveInstance);
        Destroy(obj.GetComponent<WagonPrefabData>());
        return new Train.Locomotive(PrefabData, GetLocomotivePrefabInstance(locomotiveInstance), obj, bounds.size.z * 0.85f, bounds.size.z, mTrainDepo.PeekWagon(locomotiveInstance));
    }

    internal GameObject GetWagonInstance(int index)
    {
        if(index >= WagonInstances.Length)
        {
            return null;
        }
        return WagonInstances[index];
    }

    internal GameObject GetLocomotiveInstance(int index)
    {
        if(index >= LocomotiveInstances.Length)
        {
            return null;
        }
        return LocomotiveInstances[index];
    }

    /// <summary>
    /// Returns the template's position in WagonInstances, or -1 when the object is not one of them.
    /// </summary>
    internal int GetWagonPrefabInstance(GameObject wagonInstance)
    {
        int index = 0;
        foreach(GameObject instance in WagonInstances)
        {
            if( instance == wagonInstance )
            {
                return index;
            }
            ++index;
        }
        return -1;
    }

    internal int GetLocomotivePrefabInstance(GameObject locomotiveInstance)
    {
        int index = 0;
        foreach (GameObject instance in LocomotiveInstances)
        {
            if (instance == locomotiveInstance)
            {
                return index;
            }
            ++index;
        }
        return -1;
    }

    internal bool IsPrefabInstanceWagon(GameObject instance)
    {
        return Array.Exists(WagonInstances, i => i == instance);
    }

    internal bool IsPrefabInstanceLocomotive(GameObject instance)
    {
        return Array.Exists(LocomotiveInstances, i => i == instance);
    }

    /// <summary>
    /// The wagon list is checked before the locomotive list. An object found in neither logs an
    /// error and falls back to a factor of 1.
    /// </summary>
    internal float GetPriceFactorForInstance(GameObject instance)
    {
        if(IsPrefabInstanceWagon(instance))
        {
            return GameDesign.WagonPriceFactor.Value;
        }
        if (IsPrefabInstanceLocomotive(instance))
        {
            return GameDesign.LocomotivePriceFactor.Value;
        }
        Debug.LogError("Passed game object " + instance + " is not an instance of locomotive or wagon");
        return 1.0f;
    }

    internal Train StartTrain(IRoute route)
    {
        // Without at least one template of each kind, no train can be built, so the method returns
        // null.
        if(WagonInstances.Length == 0 || LocomotiveInstances.Length == 0)
        {
            return null;
        }

        Train train = new Train(mRouteManager, this, NextTrainIndex);
        ++NextTrainIndex;
        train.SetRoute(route);

        System.Random rand = new System.Random();
        // Random.Next's upper bound is exclusive, so the train gets 5 to 9 wagons and 1 to 3
        // locomotives. For example, 7 wagons give 7 / 3 = 2 locomotives.
        int NumWagons = rand.Next(5, 10);
        int NumLocomotives = NumWagons / 3;

        for (int wagonIndex = 0; wagonIndex != NumWagons; ++wagonIndex)
        {
            Train.Wagon wagon = CreateWagon(rand.Next(WagonInstances.Length));
            // A part the train refuses is destroyed at once, so no orphaned object is left in the
            // scene.
            if(train.AddWagon(wagon) == false)
            {
                DestroyWagon(wagon);
            }
        }

        for (int locomotiveIndex = 0; locomotiveIndex != NumLocomotives; ++locomotiveIndex)
        {
            Train.Locomotive locomotive = CreateLocomotive(rand.Next(LocomotiveInstances.Length));
            if(train.AddWagon(locomotive) == false)
            {
                DestroyWagon(locomotive);
            }
        }

        // The train joins mTrains only if Start succeeds. Otherwise the caller gets null.
        if(train.Start(0.0f) == true)
        {
            mTrains.Add(train);
            return train;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Accepts only trains the depot currently holds. On success the train moves from the depot to
    /// the active list.
    /// </summary>
    internal bool StartTrainFromDepo(Train train, IRoute route)
    {               
        if(mTrainDepo.HasTrain(train) == false)
        {
            return false;
        }

        train.SetRoute(route);
        if (train.Start(0.0f) == true)
        {
            mTrains.Add(train);            
            mTrainDepo.RemoveTrain(train);
            return true;
        }
        else
        {
            Debug.LogError("Failed to start train from depo");
            return false;
        }
    }

    /// <summary>
    /// Builds a train holding just this one wagon at routePosition on the route, but only if
    /// Train.CanCreateTrain allows it. The out parameter is null whenever the method returns false.
    /// </summary>
    internal bool CreateTrain(Train.Wagon w, Route route, float routePosition, out Train resultTrain)
    {
        if(Train.CanCreateTrain(w, route, routePosition) == false)
        {
            resultTrain = null;
            return false;
        }

        Train train = new Train(mRouteManager, this, NextTrainIndex);
        ++NextTrainIndex;
        train.SetRoute(route);

        train.AddWagon(w);

        if (train.Start(routePosition) == true)
        {
            mTrains.Add(train);
            resultTrain = train;
            return true;
        }
        train = null;
        resultTrain = null;
        return false;
    }

    internal void DestroyTrain(Train train)
    {
        // Highlight, selection and cargo are cleared while the train is still in mTrains.
        // ClearTrainCargo hands cargo to the unload station rather than losing it.
        RemoveHighlight(train);
        UnselectTrain(train);
        ClearTrainCargo(train);
        train.Stop();
        mTrainDepo.RemoveTrain(train);
        mTrains.Remove(train);

        // Each wagon is destroyed, which returns bought wagons to the depot, and afterwards the
        // train's wagon list is emptied.
        foreach(Train.Wagon wagon in train.Wagons)
        {
            DestroyWagon(wagon);
        }
        train.GetEditableTrain().RemoveWagons();

        // The station map is rebuilt because the set of trains on the routes has changed.
        Game.mGameRoot.mRouteManager.RebuildStationMap();
    }

    internal void SellTrain(Train train)
    {
        // Each wagon's Sell runs before the train is destroyed.
        foreach (Train.Wagon wagon in train.Wagons)
        {
            wagon.Sell();
        }
        DestroyTrain(train);
    }

    /// <summary>
    /// The train's sell price is the sum of each wagon's own sell price.
    /// </summary>
    internal int GetSellPrice(Train train)
    {
        int price = 0;
        foreach (Train.Wagon wagon in train.Wagons)
        {
            price += wagon.GetSellPrice();
        }
        return price;
    }

    internal int GetSellPrice(GameObject wagonInstance)
    {
        // The result is the price times the type factor times the sell factor, rounded. For
        // example, a price of 1000, a factor of 1.2 and a sell factor of 0.5 give 600.
        return Mathf.RoundToInt(
            wagonInstance.GetComponent<WagonPrefabData>().Price * 
            GetPriceFactorForInstance(wagonInstance) * 
            GameDesign.LocoWagonSellPriceFactor.Value);
    }

    internal void MoveTrainToDepoOrDestroy(Train train)
    {
        // A train that cannot run is destroyed instead of being stored in the depot.
        if(train.HasLocomotives() == false || train.HasWagons() == false)
        {
            DestroyTrain(train);
            return;
        }
        MoveTrainToDepo(train);
    }

    /// <summary>
    /// Follows the same teardown as DestroyTrain, but keeps the wagons and hands the whole train to
    /// the depot.
    /// </summary>
    internal void MoveTrainToDepo(Train train)
    {
        RemoveHighlight(train);
        UnselectTrain(train);
        ClearTrainCargo(train);
        train.Stop();
        mTrains.Remove(train);
        mTrainDepo.AddTrain(train);

        Game.mGameRoot.mRouteManager.RebuildStationMap();
    }

    internal int GetNumWagonsInDepo(GameObject wagon)
    {
        return mTrainDepo.GetNumWagons(wagon);
    }

    internal void PutWagonToDepo(Train.Wagon wagon)
    {
        mTrainDepo.PutWagon(wagon);
    }

    internal bool PeekWagonFromDepo(GameObject wagon)
    {
        return mTrainDepo.PeekWagon(wagon);
    }

    internal void EnableWagonColliders(bool enable)
    {
        foreach(Train train in mTrains)
        {
            train.EnableWagonColliders(enable);
        }
    }

    internal void SetTrainsActive(bool active)
    {
        foreach(Train train in mTrains)
        {
            train.SetActive(active);
        }
    }

    /// <summary>
    /// Searches every wagon of every train and returns the first one whose scene object matches.
    /// Both out values are null when nothing matches.
    /// </summary>
    internal bool FindTrainAndWagon(GameObject wagonObject, out Train train, out Train.Wagon wagon)
    {
        foreach(Train _train in mTrains)
        {
            foreach(Train.Wagon _wagon in _train.Wagons)
            {
                if(_wagon.mObject == wagonObject )
                {
                    train = _train;
                    wagon = _wagon;
                    return true;
                }
            }
        }
        train = null;
        wagon = null;
        return false;
    }

    /// <summary>
    /// Returns the first train holding a lock on the point, or null if none does.
    /// </summary>
    internal Train FindTrainAtLockedPoint(PathGrid.Point point)
    {
        foreach(Train train in mTrains)
        {
            if(train.HasLockedPoint(point) == true)
            {
                return train;
            }
        }
        return null;
    }

    internal int GetTrainCount()
    {
        return mTrains.Count;
    }

    internal bool HasTrainsOnMap()
    {
        return mTrains.Count > 0;
    }

    internal int GetTrainCount(Train.Type type)
    {
        int count = 0;
        foreach(Train train in mTrains)
        {
            if(train.TrainType == type)
            {
                ++count;
            }
        }
        return count;
    }

    internal int GetTrainCount(IRoute route)
    {
        int count = 0;

        foreach (Train train in mTrains)
        {
            if (train.GetRoute() == route)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// There is no range check, so an out-of-range index throws from the List indexer.
    /// </summary>
    internal Train GetTrain(int index)
    {
        return mTrains[index];
    }

    internal List<Train> CollectTrains(Train.Type type)
    {
        List<Train> trains = new List<Train>();
        foreach (Train train in mTrains)
        {
            if (train.TrainType == type)
            {
                trains.Add(train);
            }
        }
        return trains;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it.
    /// </summary>
    internal void CollectTrains(Train.Type type, List<Train> trains)
    {
        foreach (Train train in mTrains)
        {
            if (train.TrainType == type)
            {
                trains.Add(train);
            }
        }
    }

    internal void UpdateTrainView(Train train)
    {
        foreach(Train.Wagon wagon in train.Wagons)
        {
            UpdateWagonView(wagon);
        }
    }

    internal void UpdateWagonView(Train.Wagon wagon)
    {
        // Empty cargo entries are removed first, so the counts below cover only real cargo.
        // Passenger, oil and None wagons show no cargo objects.
        wagon.CargoContainer.RemoveEmptyCargo();

        if (wagon.CargoType == Cargo.Type.Passanger)
        {
            return;
        }

        if (wagon.CargoType == Cargo.Type.Coal)
        {
            // The old cargo meshes go back to the pool before new ones are chosen.
            RemoveCargoView(wagon);

            if ( CoalCargoInstances.Length != 9 ||
                UniqueCoalCargoInstances.Length != 3)
            {
                Debug.LogError("Coal cargo instances count must be 9. Now: " + CoalCargoInstances.Length + "Unique coal cargo instances count must be 3. Now: " + UniqueCoalCargoInstances.Length);
                return;
            }


            int cargoCountInWagon = wagon.CargoContainer.GetTotalCount();
            if(cargoCountInWagon > 0)
            {
                GameObject resultCoalCargo = null;

                // The mesh depends on the capacity and the count. Capacity 3 uses entries 0 to 2,
                // one per count. Capacity 4 uses 3, then 4 for counts 2 and 3, then 5. Capacity 5
                // uses 6, 7 and 8, with two counts each. Capacity 8 uses the unique meshes for
                // counts 1-3, 4-6 and 7 or more. For example, capacity 5 with a count of 3 selects
                // entry 7.
                if (cargoCountInWagon <= wagon.CargoCapacity)
                {
                    if (wagon.CargoCapacity == 3)
                    {
                        resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[cargoCountInWagon - 1]);
                    }
                    if (wagon.CargoCapacity == 4)
                    {
                        if (cargoCountInWagon == 1)
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[3]);
                        }
                        else if (cargoCountInWagon == 2 || cargoCountInWagon == 3)
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[4]);
                        }
                        else
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[5]);
                        }
                    }
                    if (wagon.CargoCapacity == 5)
                    {
                        if (cargoCountInWagon == 1 || cargoCountInWagon == 2)
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[6]);
                        }
                        else if (cargoCountInWagon == 3 || cargoCountInWagon == 4)
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[7]);
                        }
                        else
                        {
                            resultCoalCargo = CargoPool.Acquire(CoalCargoInstances[8]);
                        }
                    }
                    if (wagon.CargoCapacity == 8)
                    {
                        if (cargoCountInWagon >= 1 && cargoCountInWagon <= 3)
                        {
                            resultCoalCargo = CargoPool.Acquire(UniqueCoalCargoInstances[0]);
                        }
                        else if (cargoCountInWagon >= 4 && cargoCountInWagon <= 6)
                        {
                            resultCoalCargo = CargoPool.Acquire(UniqueCoalCargoInstances[1]);
                        }
                        else if (cargoCountInWagon >= 7)
                        {
                            resultCoalCargo = CargoPool.Acquire(UniqueCoalCargoInstances[2]);
                        }
                    }
                }
                else
                {
                    Debug.LogError("Wrong cargo (coal) count in wagon: " + cargoCountInWagon + ", maximum value: " + wagon.CargoCapacity);
                }
                // Any other capacity leaves no mesh selected, which reaches the error below.
                if(resultCoalCargo != null)
                {
                    // The mesh is parented at the wagon's origin with no extra offset.
                    resultCoalCargo.transform.parent = wagon.mObject.transform;
                    resultCoalCargo.transform.localPosition = Vector3.zero;
                    resultCoalCargo.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    Debug.LogError("Failed to find proper coal cargo object. Wagon capacity: " + wagon.CargoCapacity);
                }
            }
            return;

        }

        if (wagon.CargoType == Cargo.Type.Oil)
        {
            return;
        }

        if (wagon.CargoType == Cargo.Type.Container)
        {
            RemoveCargoView(wagon);

            if(ContainerCargoInstances.Length != 4)
            {
                Debug.LogError("Wrong number of Container Cargo Instances. Must be 4. Now: " + ContainerCargoInstances.Length);
                return;
            }

            int totalCargoInWagon = wagon.CargoContainer.GetTotalCount();
            int totalDestStationsInWagon = wagon.CargoContainer.GetTotalDestStationCount();

            // An empty wagon keeps no container view.
            if (totalCargoInWagon <= 0)
            {
                return;
            }

            // Every cargo unit must have a destination, and both counts must fit the capacity. For
            // example, 3 cargo with 4 destination stations is rejected.
            if( totalCargoInWagon > wagon.CargoCapacity ||
                totalDestStationsInWagon <= 0 || totalDestStationsInWagon > wagon.CargoCapacity ||
                totalCargoInWagon < totalDestStationsInWagon )
            {
                Debug.LogError("Wrong cargo count in wagon. " +
                    "TotalCargo: " + totalCargoInWagon +
                    ", TotalDestStations: " + totalDestStationsInWagon +
                    ", Wagon cargo capacity: " + wagon.CargoCapacity);
                return;
            }

            // Capacity-8 wagons stack one or two of the largest container meshes. The second
            // appears once the wagon holds 4 or more cargo.
            if(wagon.CargoCapacity == 8)
            {
                List<GameObject> resultContainerCargoList = new List<GameObject>();

                //at least 1 container
                resultContainerCargoList.Add(CargoPool.Acquire(ContainerCargoInstances[3]));

                //may be 2 containers
                if(totalCargoInWagon >= 4)
                {
                    resultContainerCargoList.Add(CargoPool.Acquire(ContainerCargoInstances[3]));
                }

                // Starts half a unit below the wagon origin. Each container is placed with its
                // centre at its half-height plus the running offset, so it sits on the one below.
                Vector3 offsetPosition = new Vector3(0.0f, -0.5f, 0.0f);

                var CargoContainer_it = wagon.CargoContainer.DestStations.GetEnumerator();
                CargoContainer_it.MoveNext();
                Station currentDestinationStation = CargoContainer_it.Current;

                foreach (GameObject containerObject in resultContainerCargoList)
                {
                    Renderer renderComponent = containerObject.GetComponent<Renderer>();
                    renderComponent.material.color = currentDestinationStation.ContainerColor;
                    containerObject.transform.rotation = Quaternion.identity;

                    // Each container takes the next destination's colour. When there are fewer
                    // stations than containers, the last colour is reused.
                    if(CargoContainer_it.MoveNext() == true)
                    {
                        currentDestinationStation = CargoContainer_it.Current;
                    }

                    containerObject.transform.parent = wagon.mObject.transform;
                    containerObject.transform.localRotation = Quaternion.identity;
                    containerObject.transform.localPosition = new Vector3(0.0f, renderComponent.bounds.extents.y + offsetPosition.y, 0.0f);

                    offsetPosition.y += renderComponent.bounds.size.y;
                }
            }
            else
            {
                List<GameObject> resultContainerCargoList = new List<GameObject>();
            
                // Other capacities get one container per destination station, with the mesh sized
                // by that station's cargo count. A count of 1 uses entry 0 and a count of 4 uses
                // entry 3, and counts outside 1 to 4 are skipped.
                foreach (Station destStation in wagon.CargoContainer.DestStations)
                {
                    int cargoCount = wagon.CargoContainer.GetCargoCount(destStation);
                    if (cargoCount <= 0 || cargoCount > ContainerCargoInstances.Length)
                    {
                        continue;
                    }
                    GameObject containerCargo = CargoPool.Acquire(ContainerCargoInstances[cargoCount - 1]);
                    containerCargo.GetComponent<Renderer>().material.color = destStation.ContainerColor;
                    resultContainerCargoList.Add(containerCargo);
                    containerCargo.transform.rotation = Quaternion.identity;
                }

                float distanceBetweenCargo = 1.0f; //this constant is to place cargo object a little bit further apart from each other. For a better visual effect

                // The total length along z is the sum of the container lengths plus 1 between each
                // neighbouring pair.
                float totalObjectsDist = 0.0f;

                foreach (GameObject cargoObject in resultContainerCargoList)
                {
                    if(totalObjectsDist > 0.0f)
                    {
                        totalObjectsDist += distanceBetweenCargo;
                    }
                    totalObjectsDist += cargoObject.GetComponent<Renderer>().bounds.size.z;
                }

                // The row is centred on the wagon, working from +half the length downward. For
                // example, lengths 2 and 3 give a total of 6 and a start of 3. The centres land at
                // 2 and -1.5, so the row spans from 3 to -3.
                float offsetZ = totalObjectsDist / 2;

                foreach (GameObject cargoObject in resultContainerCargoList)
                {
                    Renderer renderComponent = cargoObject.GetComponent<Renderer>();
                    Vector3 extents = renderComponent.bounds.extents;

                    offsetZ -= extents.z;//half of the object's size

                    // Sets each container on top of the wagon: the container's half-height plus
                    // the wagon's half-height above the wagon's origin.
                    float offY = extents.y + wagon.mObject.GetComponent<Renderer>().bounds.extents.y;
                    cargoObject.transform.parent = wagon.mObject.transform;
                    cargoObject.transform.localRotation = Quaternion.identity;
                    cargoObject.transform.localPosition = new Vector3(
                        0.0f, 
                        offY,
                        offsetZ);

                    offsetZ -= extents.z;//half of the object's size
                    offsetZ -= distanceBetweenCargo;//distance between cargo object
                }
            }

            return;
        }

        if(wagon.CargoType == Cargo.Type.None)
        {
            return;
        }
    }

    /// <summary>
    /// Each wagon's cargo is handed to the train's UnloadStation.
    /// </summary>
    internal void ClearTrainCargo(Train train)
    {
        foreach (Train.Wagon wagon in train.Wagons)
        {
            ClearWagonCargo(wagon, train.UnloadStation);
        }
    }

    internal void ClearWagonCargo(Train.Wagon wagon, Station destStation)
    {
        if (wagon.CargoContainer.GetTotalCount() > 0)
        {
            // With no station to receive it, the cargo is discarded.
            if (destStation == null)
            {
                Debug.LogError("Wagon has cargo but dest station is null");
                wagon.CargoContainer.Clear();
                UpdateWagonView(wagon);
                return;
            }
            else if (wagon.CargoType.TrainType != destStation.TrainType)
            {
                // On a train type mismatch the error is only logged, and the cargo is still
                // cleared below without being moved.
                Debug.LogError("Wagon cargo train type is not equal to dest station train type");
            }
            else
            {
                //clean up cargo in wagon
                List<Cargo> copyCargoList = wagon.CargoContainer.GetCargoList();                
                // Each cargo entry is recorded as awaiting in the statistics before it moves to
                // the station, and the station's indicator is refreshed after each move.
                foreach(Cargo cargo in copyCargoList)
                {
                    Game.Statistics.AddCargoAwait(cargo.CargoType, cargo.Count);
                    destStation.CargoContainer.MoveCargo(cargo, cargo.Count);
                    destStation.UpdateCargoInidcator();                    
                }
            }

            // The wagon is emptied and its view refreshed, which returns the cargo meshes to the
            // pool.
            wagon.CargoContainer.Clear();
            UpdateWagonView(wagon);
        }
    }

    internal void StartMoneyEarnedIndicator(Train.Wagon wagon, int money)
    {
        GameObject doneCargoIndicator = CargoInidcatorDeliveredPool.Acquire(MoneyEarnedIndicatorInstance);
        // The indicator appears 7 units above the wagon and is given the pool it came from.
        doneCargoIndicator.transform.SetPositionAndRotation(wagon.mObject.transform.position + new Vector3(0.0f, 7.0f, 0.0f), Quaternion.identity);
        CargoDeliveredIndicatorController donecargoController = doneCargoIndicator.GetComponent<CargoDeliveredIndicatorController>();
        donecargoController.Reset();
        donecargoController.SetValue(money);
        donecargoController.SetPool(CargoInidcatorDeliveredPool);
    }

    internal void StartCargoLoadedIndicator(Train.Wagon wagon, Cargo.Type cargoType, int amount)
    {
        // A cargo type with no matching template, such as None, leaves this null, so no indicator
        // is shown.
        GameObject indicatorObject = null;

        if (cargoType == Cargo.Type.Passanger)
        {
            indicatorObject = PassengersLoadIndicatoInstance;
        }
        if (cargoType == Cargo.Type.Coal)
        {
            indicatorObject = CoalLoadIndicatorInstance;
        }
        if (cargoType == Cargo.Type.Oil)
        {
            indicatorObject = OilLoadIndicatorInstance;
        }
        if (cargoType == Cargo.Type.Container)
        {
            indicatorObject = ContainerLoadIndicatorInstance;
        }

        if (indicatorObject != null)
        {
            GameObject doneCargoIndicator = CargoInidcatorDeliveredPool.Acquire(indicatorObject);
            doneCargoIndicator.transform.SetPositionAndRotation(wagon.mObject.transform.position + new Vector3(0.0f, 7.0f, 0.0f), Quaternion.identity);
            CargoDeliveredIndicatorController donecargoController = doneCargoIndicator.GetComponent<CargoDeliveredIndicatorController>();
            donecargoController.Reset();
            donecargoController.SetValue(amount);
            donecargoController.SetPool(CargoInidcatorDeliveredPool);
        }
    }

    internal void StartCargoTransshippedIndicator(Train.Wagon wagon, Cargo.Type cargoType, int amount)
    {
        // The same indicator is shown with a negated amount. For example, 5 transshipped is shown
        // as -5.
        StartCargoLoadedIndicator(wagon, cargoType, -amount);
    }

    internal void HighlightTrains(Route route)
    {
        HighlightTrains(CollectTrainsOnRoute(route).ToArray());
    }

    /// <summary>
    /// Existing highlights are cleared first, so only the given trains end up marked. A train with
    /// no locomotive gets no marker. Each train may appear only once, because Dictionary.Add throws
    /// on a repeated key.
    /// </summary>
    internal void HighlightTrains(params Train[] trains)
    {
        if(trains == null)
        {
            return;
        }
        
        RemoveHighlight();

        foreach(Train train in trains)
        {
            Train.Locomotive locomotive = train.GetFirstLocomotive();
            if(locomotive != null)
            {
                GameObject indicatorObject = TrainIndicatorPool.Acquire();
                JumpingIndicatorController indicatorController = indicatorObject.GetComponent<JumpingIndicatorController>();
                indicatorController.Show(locomotive.mObject.transform);

                HighlightedTrainDictionary.Add(train, indicatorObject);
            }
        }
    }

    internal void RemoveHighlight()
    {
        // Passes false so nothing is removed from the dictionary while its keys are being
        // enumerated. The whole dictionary is cleared afterwards.
        foreach(Train train in HighlightedTrainDictionary.Keys)
        {
            RemoveHighlight(train, false);
        }
        HighlightedTrainDictionary.Clear();
    }

    internal void RemoveHighlight(Train train)
    {
        // Ignores trains that are not highlighted. The private overload would throw on a missing
        // key.
        if(HighlightedTrainDictionary.ContainsKey(train))
        {
            RemoveHighlight(train, true);
        }
    }

    //private members

    private void RemoveHighlight(Train train, bool removeFromDictionary)
    {
        // The caller must make sure the train is a key. The marker is hidden before it goes back
        // to the pool.
        GameObject indicatorObject = HighlightedTrainDictionary[train];
        JumpingIndicatorController indicatorController = indicatorObject.GetComponent<JumpingIndicatorController>();
        indicatorController.Hide();
        TrainIndicatorPool.Release(indicatorObject);

        if (removeFromDictionary)
        {
            HighlightedTrainDictionary.Remove(train);
        }
    }

    private void RemoveCargoView(Train.Wagon wagon)
    {
        List<GameObject> objectsToDestroy = new List<GameObject>();
        // Tagged children are collected first, because unparenting them during the loop would
        // shift child indices and childCount.
        for(int childIndex = 0; childIndex < wagon.mObject.transform.childCount; ++childIndex)
        {
            GameObject childObject = wagon.mObject.transform.GetChild(childIndex).gameObject;
            if(childObject.tag == Cargo.GAME_OBJECT_TAG)
            {
                objectsToDestroy.Add(childObject);
            }
        }
        foreach(GameObject cargoObject in objectsToDestroy)
        {
            // Each cargo object is detached from the wagon before release, so it does not follow
            // the wagon or get destroyed along with it.
            cargoObject.transform.parent = null;
            CargoPool.Release(cargoObject);
        }
    }

    /// <summary>
    /// Runs when the route manager reports a deleted route. Affected trains go to the depot instead
    /// of being destroyed, and they are collected first because MoveTrainToDepo removes them from
    /// mTrains.
    /// </summary>
    private void RouteDeletedEvent(Route route)
    {
        List<Train> tempTrains = new List<Train>();

        foreach(Train train in mTrains)
        {
            if(train.GetRoute() == route)
            {
                tempTrains.Add(train);
            }
        }

        foreach(Train train in tempTrains)
        {
            MoveTrainToDepo(train);
        }
    }
}
