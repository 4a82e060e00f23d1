/*
 * Binds a UI button to one evacuation station. Hovering highlights that station through the
 * station manager, leaving clears the highlight, and pressing zooms the camera onto it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EvacuationStationButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    internal Station Station;

    public void OnPointerEnter(PointerEventData eventData) {
        Game.mGameRoot.mRailwayNetwork.mStationManager.HighlightStations(new Station[] { Station });
    }

    public void OnPointerExit(PointerEventData eventData) {
        Game.mGameRoot.mRailwayNetwork.mStationManager.RemoveHighlight();
    }

    public void OnViewStationButtonPressed() {
        // Station is assigned from outside; if it is unset, pressing only logs an error.
        if (Station != null) {
            Game.mGameRoot.ZoomCameraOnStation(Station);
        }
        else {
            Debug.LogError("Evacuation station is not set to controller");
        }
    }
}
