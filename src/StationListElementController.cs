/*
 * A list row that mirrors one Station: its enabled state, its cargo counts and a row of route
 * preview images, all refreshed when UpdateView is called. The Station property must be set before
 * UpdateView or any pointer event, because every step reads it. Route previews are pooled in a
 * list that grows or shrinks to match the station's unique routes, and each one receives its route
 * through StationRouteImageController.SetRoute. Hovering highlights the station through the
 * station manager, and clicking zooms the camera onto it.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine;

public class StationListElementController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] Image StationEnabledImage = default;
    [SerializeField] Image StationDisabledImage = default;

    [SerializeField] Text PassengersCountText = default;
    [SerializeField] Text CoalCountText = default;
    [SerializeField] Text OilCountText = default;
    [SerializeField] Text ContainerCountText = default;

    [SerializeField] GameObject StationRouteListViewContent = default;
    [SerializeField] GameObject StationRouteImageInstance = default;
    [SerializeField] GameObject NoRoutesLabel = default;

    internal Station Station { get; set; }
    /// <summary>
    /// Kept in the same order as the instantiated children, so index i holds the preview for the
    /// i-th route returned by GetUniqueRoutes.
    /// </summary>
    List<StationRouteImageController> StationRoutePreviewControllers = new List<StationRouteImageController>();

    /// <summary>
    /// Once a missing text reference sets this flag, cargo counts are never written again by this
    /// component, so the error is logged only once rather than on every refresh.
    /// </summary>
    bool Errors = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    internal void UpdateView()
    {
        UpdateEnableInicator();
        UpdateCargoCount();
        UpdateRoutes();
    }

    void UpdateEnableInicator()
    {
        StationEnabledImage.gameObject.SetActive(Station.Enabled);
        StationDisabledImage.gameObject.SetActive(!Station.Enabled);
    }

    void UpdateCargoCount()
    {
        if (Errors) { return; }

        // Civic stations show only the passenger count and Cargo stations show coal, oil and
        // container counts; for any other train type the texts are left untouched.
        if (Station.TrainType == Train.Type.Civic)
        {
            if (PassengersCountText == null)
            {
                Debug.LogError("PassengersCountText reference is null");
                Errors = true;
                return;
            }

            PassengersCountText.text = Station.CargoContainer.GetCargoCount(Cargo.Type.Passanger).ToString();
        }

        if (Station.TrainType == Train.Type.Cargo)
        {
            // All three references are checked before returning, so each missing one gets its own
            // log line.
            if (CoalCountText == null)
            {
                Debug.LogError("CoalCountText reference is null");
                Errors = true;
            }

            if (OilCountText == null)
            {
                Debug.LogError("OilCountText reference is null");
                Errors = true;
            }

            if (ContainerCountText == null)
            {
                Debug.LogError("ContainerCountText reference is null");
                Errors = true;
            }

            if (Errors) { return; }

            CoalCountText.text = Station.CargoContainer.GetCargoCount(Cargo.Type.Coal).ToString();
            OilCountText.text = Station.CargoContainer.GetCargoCount(Cargo.Type.Oil).ToString();
            ContainerCountText.text = Station.CargoContainer.GetCargoCount(Cargo.Type.Container).ToString();
        }
    }

    void UpdateRoutes()
    {
        var routes = Station.GetUniqueRoutes();

        // Example: with 2 previews and 3 routes, one preview is instantiated; with 4 previews and
        // 1 route, the last three are destroyed from the end.
        if (StationRoutePreviewControllers.Count != routes.Count)
        {
            while (StationRoutePreviewControllers.Count > routes.Count)
            {
                var controller = StationRoutePreviewControllers[StationRoutePreviewControllers.Count - 1];
                Destroy(controller.gameObject);
                // The controller is removed from the list right away, because Destroy only takes
                // effect at the end of the frame and the loop condition relies on Count.
                StationRoutePreviewControllers.RemoveAt(StationRoutePreviewControllers.Count - 1);
            }

            while (StationRoutePreviewControllers.Count < routes.Count)
            {
                var obj = Instantiate(StationRouteImageInstance, StationRouteListViewContent.transform);
                var controller = obj.GetComponent<StationRouteImageController>();
                StationRoutePreviewControllers.Add(controller);
            }
        }

        int i = 0;
        // After the resize the list length equals routes.Count, so i stays in range while the
        // routes are enumerated.
        foreach (var route in routes)
        {
            StationRoutePreviewControllers[i].SetRoute(route);
            ++i;
        }

        // Don't show text when there are actually routes to view
        NoRoutesLabel.SetActive(routes.Count == 0);
    }

    public void OnStationListElementClick()
    {
        Game.mGameRoot.ZoomCameraOnStation(Station);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Game.mGameRoot.mRailwayNetwork.mStationManager.HighlightStations(new Station[] { Station });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.mRailwayNetwork.mStationManager.RemoveHighlight();
    }
}
