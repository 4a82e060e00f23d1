/*
 * One row of the route list. It holds a Route and, when UpdateView is called, copies that route's
 * preview sprite, statistics and truncated length into editor-assigned texts. It passes delete and
 * row clicks and pointer hover on to the global route, train and camera objects. Hovering
 * highlights this route and its trains, but leaving clears every route and train highlight, not
 * only this row's.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RouteListElementController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    // Defined in Unity Editor
    [SerializeField] private UnityEngine.UI.Image RouteImage = null;
    [SerializeField] private UnityEngine.UI.Text IncomeText = null;
    [SerializeField] private UnityEngine.UI.Text PassengersDeliveredText = null;
    [SerializeField] private UnityEngine.UI.Text CoalDeliveredText = null;
    [SerializeField] private UnityEngine.UI.Text ContainerDeliveredText = null;
    [SerializeField] private UnityEngine.UI.Text OilDeliveredText = null;
    [SerializeField] private UnityEngine.UI.Text TrainCountText = null;
    [SerializeField] private UnityEngine.UI.Text CargoStationsCountText = null;
    [SerializeField] private UnityEngine.UI.Text CivicStationsCountText = null;
    [SerializeField] private UnityEngine.UI.Text LengthText = null;

    /// <summary>
    /// Null until SetRoute is called, and every other member dereferences it. The list panel
    /// therefore calls SetRoute right after instantiating the row, before any view update, click or
    /// hover can reach it.
    /// </summary>
    internal Route Route { get; private set; } = null;

    internal void SetRoute(Route route)
    {
        Route = route;
    }

    internal void UpdateView()
    {
        RouteImage.sprite = Game.mGameRoot.mRouteManager.RoutePreviewImages[Route.ViewObjectIndex];
        IncomeText.text = Route.Statistics.TotalIncome.ToString();
        PassengersDeliveredText.text = Route.Statistics.GetCargoDelivered(Cargo.Type.Passanger).ToString();
        CoalDeliveredText.text = Route.Statistics.GetCargoDelivered(Cargo.Type.Coal).ToString();
        ContainerDeliveredText.text = Route.Statistics.GetCargoDelivered(Cargo.Type.Container).ToString();
        OilDeliveredText.text = Route.Statistics.GetCargoDelivered(Cargo.Type.Oil).ToString();
        TrainCountText.text = Route.Statistics.TrainCount.ToString();
        CargoStationsCountText.text = Route.Statistics.CargoStationCount.ToString();
        CivicStationsCountText.text = Route.Statistics.CivicStationCount.ToString();
        // The cast truncates toward zero, so a length of 12.9 shows as 12.
        LengthText.text = ((int)Route.GetLength()).ToString();
    }

    public void OnDeleteRouteButtonClick()
    {
        Game.mGameRoot.mRouteManager.DeleteRoute(Route);
    }

    public void OnRouteListElementClick()
    {
        Game.mGameRoot.ZoomCameraOnPosition(Route.GetStartPosition());
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Game.mGameRoot.mRouteManager.HighlightRoute(Route);
        Game.mTrainManager.HighlightTrains(Route);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.mRouteManager.HideAllRoutes();
        Game.mTrainManager.RemoveHighlight();
    }
}
