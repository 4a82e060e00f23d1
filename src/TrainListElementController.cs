/*
 * A row in the active train list that shows one train's route image, income, timing, speed,
 * makeup, weight and cargo figures. SetTrain stores the train, passes it to the sell tooltip and
 * fills the view, and UpdateView can then be called again to refresh. Buttons move the train to
 * the depot or sell it. Holding the pointer down makes the camera follow the train until release,
 * and hovering highlights the train.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TrainListElementController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    internal Train Train { get; private set; }

    [SerializeField] Image RouteImage = default;
    [SerializeField] Text IncomeText = default;
    [SerializeField] Text TimeOnRouteText = default;
    [SerializeField] Text AvgSpeedText = default;
    [SerializeField] Text LocomotiveCountText = default;
    [SerializeField] Text WagonsCountText = default;
    [SerializeField] Text WeightText = default;
    [SerializeField] Text PoolWeightText = default;
    [SerializeField] GameObject OverloadIndicator = default;

    [SerializeField] Text CoalDeliveredText = default;
    [SerializeField] Text CoalOnBoardText = default;
    [SerializeField] Text CoalCapacityText = default;

    [SerializeField] Text ContainerDeliveredText = default;
    [SerializeField] Text ContainerOnBoardText = default;
    [SerializeField] Text ContainerCapacityText = default;

    [SerializeField] Text OilDeliveredText = default;
    [SerializeField] Text OilOnBoardText = default;
    [SerializeField] Text OilCapacityText = default;

    [SerializeField] Text PassengersDeliveredText = default;
    [SerializeField] Text PassengersOnBoardText = default;
    [SerializeField] Text PassengersCapacityText = default;

    [SerializeField] TooltipControllerSellTrain TooltipControllerSellTrain = default;

    StationRouteImageController RouteImageController;

    internal void Start()
    {
        // If this lookup fails, the error is only logged, and UpdateView then skips the route
        // image.
        RouteImageController = RouteImage.gameObject.GetComponent<StationRouteImageController>();
        if (RouteImageController == null)
        {
            Debug.LogError("Failed to get StationRouteImageController of Route image");
        }
    }

    /// <summary>
    /// If SetTrain runs before Start, RouteImageController is still null and the route image is
    /// filled only on a later UpdateView.
    /// </summary>
    internal void SetTrain(Train train)
    {
        Train = train;

        // Set the train to tooltip for the sell button to calculate sell price
        TooltipControllerSellTrain.Train = train;

        UpdateView();
    }

    internal void UpdateView()
    {
        // Try set image of the station route
        Route route = Train.GetRoute() as Route;
        if (route != null && RouteImageController != null)
        {
            RouteImageController.SetRoute(route);
        }

        // Set text
        IncomeText.text = Train.TrainStatistics.TotalIncome.ToString();
        TimeOnRouteText.text = GameUtil.FormatTime(Train.TrainStatistics.TimeOnRoute);
        AvgSpeedText.text = ((int)Train.TrainStatistics.AverageSpeed).ToString();
        LocomotiveCountText.text = Train.GetNumLocomotives().ToString();
        WagonsCountText.text = Train.GetNumWagons().ToString();
        WeightText.text = Train.TrainStatistics.WagonTotalWeight.ToString();
        PoolWeightText.text = Train.TrainStatistics.LocomotiveMaxPoolWeight.ToString();

        // Show the overload warning if train weights too much
        OverloadIndicator.SetActive(Train.TrainStatistics.WagonTotalWeight > Train.TrainStatistics.LocomotiveMaxPoolWeight);

        // Only the cargo group matching the train type is written; the other group's texts keep
        // their previous values.
        if (Train.TrainType == Train.Type.Civic)
        {
            PassengersDeliveredText.text = Train.TrainStatistics.GetCargoDelivered(Cargo.Type.Passanger).ToString();
            PassengersOnBoardText.text = Train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Passanger).ToString();
            PassengersCapacityText.text = Train.TrainStatistics.GetCargoCapacity(Cargo.Type.Passanger).ToString();
        }

        if (Train.TrainType == Train.Type.Cargo)
        {
            CoalDeliveredText.text = Train.TrainStatistics.GetCargoDelivered(Cargo.Type.Coal).ToString();
            CoalOnBoardText.text = Train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Coal).ToString();
            CoalCapacityText.text = Train.TrainStatistics.GetCargoCapacity(Cargo.Type.Coal).ToString();

            ContainerDeliveredText.text = Train.TrainStatistics.GetCargoDelivered(Cargo.Type.Container).ToString();
            ContainerOnBoardText.text = Train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Container).ToString();
            ContainerCapacityText.text = Train.TrainStatistics.GetCargoCapacity(Cargo.Type.Container).ToString();

            OilDeliveredText.text = Train.TrainStatistics.GetCargoDelivered(Cargo.Type.Oil).ToString();
            OilOnBoardText.text = Train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Oil).ToString();
            OilCapacityText.text = Train.TrainStatistics.GetCargoCapacity(Cargo.Type.Oil).ToString();
        }
    }

    public void OnMoveTrainToDepoClicked()
    {
        Game.mTrainManager.MoveTrainToDepo(Train);
    }

    public void OnSellTrainClicked()
    {
        Game.mTrainManager.SellTrain(Train);
    }

    // Game camera interaction
    public void OnPointerDown(PointerEventData eventData)
    {
        // The camera follows the train only while the pointer is held down on this row.
        Game.mGameRoot.FollowCamera(Train);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Game.mGameRoot.StopFollowingCamera();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Game.mTrainManager.HighlightTrains(new Train[]{ Train });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mTrainManager.RemoveHighlight();
    }
}
