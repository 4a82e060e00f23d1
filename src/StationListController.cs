/*
 * Builds one row per station in Reset and then periodically sorts the rows and filters which are
 * shown. Reset collects civic and cargo stations, instantiates the matching row prefab for each
 * and creates the timer. The timer's callback, UpdateStationView, reapplies ordering, visibility,
 * sibling order and the empty label. Nothing here adds or removes rows after Reset. The toggle
 * handlers only force the timer's next call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the station list, filtering and ordering its elements.
/// </summary>
public class StationListController : MonoBehaviour
{
    // Defined in Unity Editor
    [SerializeField] private GameObject StationListContent = null;
    [SerializeField] private GameObject CivicStationListElementInstance = null;
    [SerializeField] private GameObject CargoStationListElementInstance = null;
    [SerializeField] private MultiLanguageText NoStationsLabel;
    [SerializeField] private UnityEngine.UI.Toggle CivicStationFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle CargoStationFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle OpenedStationFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByNumberToggle = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByPassengersToggle = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByCargoToggle = null;

    private List<Station> Stations = new List<Station>();
    private Dictionary<Station, StationListElementController> StationControllerDictionary = new Dictionary<Station, StationListElementController>();
    private GameUtil.TimerEventNoRepeat UpdateEvent;

    /// <summary>
    /// Update dereferences UpdateEvent without a null check, so Reset must be called before this
    /// component's first Update.
    /// </summary>
    internal void Reset()
    {
        UpdateEvent = new GameUtil.TimerEventNoRepeat(UpdateStationView, 0.5f);
        UpdateEvent.ForceCallNextUpdate();

        var civicStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Civic);
        var cargoStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Cargo);

        Stations.AddRange(civicStations);
        Stations.AddRange(cargoStations);

        foreach (var station in civicStations)
        {
            var stationObj = Instantiate(CivicStationListElementInstance, StationListContent.transform);
            var stationController = stationObj.GetComponent<StationListElementController>();
            stationController.Station = station;
            StationControllerDictionary.Add(station, stationController);
            // Initial visibility reflects only whether the station is open. The type filters are
            // applied on the first timer call.
            stationController.gameObject.SetActive(station.Enabled);
        }
        foreach (var station in cargoStations)
        {
            var stationObj = Instantiate(CargoStationListElementInstance, StationListContent.transform);
            var stationController = stationObj.GetComponent<StationListElementController>();
            stationController.Station = station;
            StationControllerDictionary.Add(station, stationController);
            stationController.gameObject.SetActive(station.Enabled);
        }
        NoStationsLabel.gameObject.SetActive(false);
        // The key is set once because, in this list, the label has a single meaning: no row is
        // active.
        NoStationsLabel.SetKey(TextMessages.Other.NoStationsMatchFilter.Key);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateEvent.Update(Time.unscaledDeltaTime);
    }

    private void UpdateStationView()
    {
        OrderStationsList();

        int activeCount = 0;
        foreach (var stationController in StationControllerDictionary.Values)
        {
            // The station's type sets visibility first, then a closed station can be hidden
            // further. For example, a closed civic station with the civic filter and
            // OpenedStationFilter both on ends up hidden.
            if (stationController.Station.TrainType == Train.Type.Civic)
            {
                stationController.gameObject.SetActive(CivicStationFilter.isOn);
            }
            if (stationController.Station.TrainType == Train.Type.Cargo)
            {
                stationController.gameObject.SetActive(CargoStationFilter.isOn);
            }

            if (!stationController.Station.Enabled)
            {
                // The & on two bools gives a bool, and it can never turn on a row that the type
                // filter hid.
                stationController.gameObject.SetActive(stationController.gameObject.activeSelf & !OpenedStationFilter.isOn);
            }

            if (stationController.gameObject.activeSelf)
            {
                stationController.UpdateView();
                activeCount++;
            }
        }

        // Also set sibling indices, because those are independent of gameobject lifecycle
        int newIndex = 0;
        // Every row gets a sibling index in sorted order, hidden ones included.
        foreach (Station station in Stations)
        {
            StationControllerDictionary[station].gameObject.transform.SetSiblingIndex(newIndex);
            newIndex++;
        }

        // Shown whenever no row is active, which includes having no stations at all.
        NoStationsLabel.gameObject.SetActive(activeCount == 0);
    }

    private void OrderStationsList()
    {
        if (OrderByNumberToggle.isOn)
        {
            // Each enabled toggle re-sorts, and every comparer ends on Index, so the last enabled
            // one decides the order. With none on, the list keeps its previous order.
            Stations.Sort((a, b) => a.Index.CompareTo(b.Index));
        }
        if (OrderByPassengersToggle.isOn)
        {
            Stations.Sort((a, b) =>
            {
                // Stations with the larger passenger count come first, and equal counts fall back
                // to ascending Index.
                int bPas = b.CargoContainer.GetCargoCount(Cargo.Type.Passanger);
                int aPas = a.CargoContainer.GetCargoCount(Cargo.Type.Passanger);
                if (aPas != bPas)
                {
                    return bPas.CompareTo(aPas);
                }
                return a.Index.CompareTo(b.Index);
            });
        }
        if (OrderByCargoToggle.isOn)
        {
            Stations.Sort((a, b) =>
            {
                // The total is coal plus oil plus container counts. For example, 3 coal, 0 oil and
                // 4 containers give 7, which ranks above a station with 5.
                int aCar = a.CargoContainer.GetCargoCount(Cargo.Type.Coal) + a.CargoContainer.GetCargoCount(Cargo.Type.Oil) + a.CargoContainer.GetCargoCount(Cargo.Type.Container);
                int bCar = b.CargoContainer.GetCargoCount(Cargo.Type.Coal) + b.CargoContainer.GetCargoCount(Cargo.Type.Oil) + b.CargoContainer.GetCargoCount(Cargo.Type.Container);
                if (aCar != bCar)
                {
                    return bCar.CompareTo(aCar);
                }
                return a.Index.CompareTo(b.Index);
            });
        }
    }

    public void OnCargoStationsFilterChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }

    public void OnCivicStationsFilterChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }

    public void OnOpenedStationsFilterChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }

    public void OnStationOrderToggleGroupChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }
}
