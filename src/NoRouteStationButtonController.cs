/*
 * Button for the stations of one train type that have no routes. It shows their count, highlights
 * them while hovered and moves the camera through them one per press. Update deactivates the
 * object when the count reaches zero, and nothing here reactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NoRouteStationButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Train.Type TrainType;
    [SerializeField]
    private Text StationCountText;

    private int NextStationIndex;

    void Start()
    {
        // Train.Type.None is only logged as a setting error; execution continues.
        if (TrainType == Train.Type.None)
        {
            Debug.LogError("Incorrect train type " + TrainType);
        }
    }

    // Update is called once per frame
    void Update()
    {
        int stationCount = Game.mGameRoot.mRailwayNetwork.mStationManager.StationCountNoRoutes(TrainType);
        if (stationCount == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        StationCountText.text = stationCount.ToString();
    }

    /// <summary>
    /// The list is fetched again on each press, so the index is taken modulo the current count.
    /// With 3 stations, presses visit 0, 1, 2, 0; if the list shrinks to 2 while the index is 2, it
    /// wraps to station 0.
    /// </summary>
    public void OnViewStationButtonPressed()
    {
        List<Station> stationsNoRoutes = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStationsNoRoutes(TrainType);
        if (stationsNoRoutes.Count > 0)
        {
            Game.mGameRoot.ZoomCameraOnStation(stationsNoRoutes[NextStationIndex % stationsNoRoutes.Count]);
            NextStationIndex = (NextStationIndex + 1) % stationsNoRoutes.Count;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        List<Station> stationsNoRoutes = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStationsNoRoutes(TrainType);
        Game.mGameRoot.mRailwayNetwork.mStationManager.HighlightStations(stationsNoRoutes.ToArray());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.mRailwayNetwork.mStationManager.RemoveHighlight();
    }
}
