/*
 * Shows live statistics for the train the train manager reports as selected, and lets the player
 * sell it, send it to the depot or have the camera follow it. Update refreshes the display when
 * the selection changes or once 0.15 seconds have passed, and deactivates the panel when nothing
 * is selected. Following is started by the follow toggle or, while it is off, by holding the
 * pointer down on the panel; StartFollowTrain and StopFollowTrian pair camera following with
 * subscribing to the camera's behaviour change event. SelectedTrainChangeHandler, hooked up in
 * Reset, together with OnEnable and OnDisable, keeps the highlight on the selected train and drops
 * following when the selection moves away.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrainStatisticsPanelController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	// General Train Info
	[SerializeField] private Text TrainTypeL;
	[SerializeField] private Text StationsOnRouteText;
	[SerializeField] private Text TotalIncomeText;
	[SerializeField] private Text IncomePerMinuteText;
	[SerializeField] private Text TimeOnRouteText;
	[SerializeField] private Text CurrentMaxSpeedText;
	[SerializeField] private Text MaxSpeedText;
	[SerializeField] private Text AverageSpeedText;
	[SerializeField] private Text CurrentSpeedText;
	[SerializeField] private Text PassedDistanceText;
	[SerializeField] private Text LocomotiveMaxPoolWeight;
	[SerializeField] private Text WagonTotalWeight;

	// Cargo Info
	[SerializeField] private GameObject CoalImage;
	[SerializeField] private GameObject ContainerImage;
	[SerializeField] private GameObject OilImage;
	[SerializeField] private GameObject PassengerImage;

	[SerializeField] private Text CoalDeliveredText;
	[SerializeField] private Text ContainerDeliveredText;
	[SerializeField] private Text OilDeliveredText;
	[SerializeField] private Text PassengerDeliveredText;

	[SerializeField] private Text CoalOnBoardText;
	[SerializeField] private Text ContainerOnBoardText;
	[SerializeField] private Text OilOnBoardText;
	[SerializeField] private Text PassengerOnBoardText;

	[SerializeField] private Text CoalCapacityText;
	[SerializeField] private Text ContainerCapacityText;
	[SerializeField] private Text OilCapacityText;
	[SerializeField] private Text PassengerCapacityText;

	[SerializeField] private GameObject OverloadIndicator;

	[SerializeField] private StationRouteImageController RouteImageContorller;

	[SerializeField] private Toggle FollowToggle;
	[SerializeField] private TooltipControllerSellTrain TooltipControllerSellTrain;

	// Last displayed train (should be the same as selected train, unless selected train is null)
	private Train CurrentTrain;
	/// <summary>
	/// Seconds since the last refresh, checked against 0.15 in Update.
	/// </summary>
	private float CurrentTime;

	// ------------------------------------------------------------------------

	internal void OnEnable()
	{
		TooltipControllerSellTrain.Train = Game.mTrainManager.SelectedTrain;
		if(Game.mTrainManager == null)
		{
			return;
		}
		if (Game.mTrainManager.SelectedTrain != null)
		{
			// The selected train is highlighted while the panel is shown; OnDisable removes the
			// highlight.
			Game.mTrainManager.HighlightTrains(new Train[] { Game.mTrainManager.SelectedTrain } );

			// Re-enabling for the same train with the toggle still on resumes following, which
			// Hide had stopped; in every other case the toggle is turned off.
			if(CurrentTrain == Game.mTrainManager.SelectedTrain && FollowToggle.isOn)
			{
				StartFollowTrain();
				return;
			}
		}
		GameUtil.UI.SetToggleValueSilent(FollowToggle, false);
	}
    internal void OnDisable()
    {
		if (Game.mTrainManager.SelectedTrain != null)
		{
			Game.mTrainManager.RemoveHighlight(Game.mTrainManager.SelectedTrain);
		}
    }

    internal void Hide()
	{
		// Following is stopped before deactivation; OnEnable may restart it if the same train is
		// still selected and the toggle is on.
		StopFollowTrian();
		gameObject.SetActive(false);
	}

	internal void Reset()
	{
        // Subscribes SelectedTrainChangeHandler to the train manager's selection change event.
        Game.mGameRoot.mTrainManager.SelectedTrainChangedEvent += SelectedTrainChangeHandler;
	}

	private void Update()
	{
		TooltipControllerSellTrain.Train = Game.mTrainManager.SelectedTrain;

		// With no selection the panel hides itself; CurrentTime is set high so that, once
		// reactivated, the first Update passes the 0.15 second check and refreshes at once.
		if (Game.mTrainManager.SelectedTrain == null)
		{
			gameObject.SetActive(false);
			CurrentTime = 10f;
			CurrentTrain = null;
			return;
		}

		// Time.deltaTime is scaled game time, so with Time.timeScale at 0 only a selection change
		// triggers a refresh.
		CurrentTime += Time.deltaTime;
		if (CurrentTime >= 0.15f || CurrentTrain != Game.mTrainManager.SelectedTrain)
		{
			CurrentTrain = Game.mTrainManager.SelectedTrain;
			CurrentTime = 0;
			UpdateStatisticsDisplay();
		}
	}

	private void UpdateStatisticsDisplay()
	{
		// Reached only after Update has confirmed that a train is selected.
		var train = Game.mTrainManager.SelectedTrain;
		if (train.TrainType == Train.Type.Cargo || train.TrainType == Train.Type.Civic)
		{
			// Cargo trains show the coal, container and oil rows; civic trains show only the
			// passenger row.
			bool isCargoTrain = train.TrainType == Train.Type.Cargo;
			bool isCivicTrain = train.TrainType == Train.Type.Civic;
			CoalImage.SetActive(isCargoTrain);
			ContainerImage.SetActive(isCargoTrain);
			OilImage.SetActive(isCargoTrain);
			PassengerImage.SetActive(isCivicTrain);

			CoalDeliveredText.gameObject.SetActive(isCargoTrain);
			ContainerDeliveredText.gameObject.SetActive(isCargoTrain);
			OilDeliveredText.gameObject.SetActive(isCargoTrain);
			PassengerDeliveredText.gameObject.SetActive(isCivicTrain);

			CoalOnBoardText.gameObject.SetActive(isCargoTrain);
			ContainerOnBoardText.gameObject.SetActive(isCargoTrain);
			OilOnBoardText.gameObject.SetActive(isCargoTrain);
			PassengerOnBoardText.gameObject.SetActive(isCivicTrain);

			CoalCapacityText.gameObject.SetActive(isCargoTrain);
			ContainerCapacityText.gameObject.SetActive(isCargoTrain);
			OilCapacityText.gameObject.SetActive(isCargoTrain);
			PassengerCapacityText.gameObject.SetActive(isCivicTrain);

			// All four cargo values are written whatever the type; rows hidden above simply are
			// not seen.
			CoalDeliveredText.text = train.TrainStatistics.GetCargoDelivered(Cargo.Type.Coal).ToString();
			ContainerDeliveredText.text = train.TrainStatistics.GetCargoDelivered(Cargo.Type.Container).ToString();
			OilDeliveredText.text = train.TrainStatistics.GetCargoDelivered(Cargo.Type.Oil).ToString();
			PassengerDeliveredText.text = train.TrainStatistics.GetCargoDelivered(Cargo.Type.Passanger).ToString();

			CoalOnBoardText.text = train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Coal).ToString();
			ContainerOnBoardText.text = train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Container).ToString();
			OilOnBoardText.text = train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Oil).ToString();
			PassengerOnBoardText.text = train.TrainStatistics.GetCurrentCargoAmount(Cargo.Type.Passanger).ToString();

			CoalCapacityText.text = train.TrainStatistics.GetCargoCapacity(Cargo.Type.Coal).ToString();
			ContainerCapacityText.text = train.TrainStatistics.GetCargoCapacity(Cargo.Type.Container).ToString();
			OilCapacityText.text = train.TrainStatistics.GetCargoCapacity(Cargo.Type.Oil).ToString();
			PassengerCapacityText.text = train.TrainStatistics.GetCargoCapacity(Cargo.Type.Passanger).ToString();

			TrainTypeL.text = isCargoTrain ? TextMessages.Trains.CargoTrain.Get() : TextMessages.Trains.CivicTrain.Get();
			StationsOnRouteText.text = train.TrainStatistics.NumStationsOnRoute.ToString();
			TotalIncomeText.text = train.TrainStatistics.TotalIncome.ToString();
			// Casting to int truncates toward zero, so 59.9 shows as 59.
			IncomePerMinuteText.text = ((int)train.TrainStatistics.IncomePerMinute).ToString();
			TimeOnRouteText.text = GameUtil.FormatTime(train.TrainStatistics.TimeOnRoute);
			CurrentMaxSpeedText.text = ((int)train.TrainStatistics.CurrentMaxSpeed).ToString();
			MaxSpeedText.text = ((int)train.TrainStatistics.MaxSpeed).ToString();
			AverageSpeedText.text = ((int)train.TrainStatistics.AverageSpeed).ToString();
			CurrentSpeedText.text = ((int)train.TrainStatistics.CurrentSpeed).ToString();
			PassedDistanceText.text = ((int)train.TrainStatistics.PassedDistance).ToString();
			LocomotiveMaxPoolWeight.text = train.TrainStatistics.LocomotiveMaxPoolWeight.ToString();
			WagonTotalWeight.text = train.TrainStatistics.WagonTotalWeight.ToString();
			// Shown only when wagon weight strictly exceeds the locomotive's limit: 120 against
			// 100 shows it, 100 against 100 does not.
			OverloadIndicator.SetActive(train.TrainStatistics.WagonTotalWeight > train.TrainStatistics.LocomotiveMaxPoolWeight);

			// Only a Route instance updates the route image; any other result leaves the
			// previously shown route.
			Route route = train.GetRoute() as Route;
			if (route != null)
			{
				RouteImageContorller.SetRoute(route);
			}
		}
		else
		{
			Debug.LogError("Bad train type: " + train.TrainType + ", must be " + Train.Type.Cargo + " or " + Train.Type.Civic);
			return;
		}
	}

	private void StopFollowTrian()
	{
		// Removing a handler that was never added does nothing for a C# event, so this can run
		// whether or not following was started.
		Game.mGameRoot.CameraController.ChangeBehaviourEvent -= CameraBehaviourChangedHandler;
		Game.mGameRoot.StopFollowingCamera();
	}

	private void StartFollowTrain()
	{
		if (Game.mTrainManager.SelectedTrain != null)
		{
			Game.mGameRoot.FollowCamera(Game.mTrainManager.SelectedTrain);
			// The handler is subscribed only once following has begun, so it sees later camera
			// behaviour changes.
			Game.mGameRoot.CameraController.ChangeBehaviourEvent += CameraBehaviourChangedHandler;
		}
	}

	// ------------------------------------------------------------------------
	// Button Callbacks

	public void OnSellTrainButtonClicked()
	{
		// Following stops before the sale is requested, whether or not a train is selected.
		StopFollowTrian();
		if (Game.mTrainManager.SelectedTrain != null)
		{
			Game.mTrainManager.SellTrain(Game.mTrainManager.SelectedTrain);
		}
	}

	public void OnMoveToDepoButtonClicked()
	{
		StopFollowTrian();
		if (Game.mTrainManager.SelectedTrain != null)
		{
			Game.mTrainManager.MoveTrainToDepo(Game.mTrainManager.SelectedTrain);
		}
	}

	public void OnFollowToggleChanged()
	{
		if (FollowToggle.isOn)
		{
			StartFollowTrain();
		}
		else
		{
			StopFollowTrian();
		}
	}

	/// <summary>
	/// Following stops only if the panel was showing the train that lost selection. A null new
	/// selection clears CurrentTrain and hides the panel. The highlight moves from old to new only
	/// when they differ.
	/// </summary>
	private void SelectedTrainChangeHandler(Train oldSelected, Train newSelected)
	{
		if(CurrentTrain == oldSelected)
		{
			GameUtil.UI.SetToggleValueSilent(FollowToggle, false);
			StopFollowTrian();
		}

		if(newSelected == null)
		{
			CurrentTrain = null;
			gameObject.SetActive(false);
		}

		if(oldSelected != newSelected)
		{
			if(oldSelected != null)
			{
				Game.mTrainManager.RemoveHighlight(oldSelected);
			}
			if(newSelected != null)
			{
				Game.mTrainManager.HighlightTrains(new Train[] { newSelected } );
			}
		}
    }

	public void OnPointerDown(PointerEventData eventData)
	{
		// While the toggle is off, holding the pointer down follows the train and releasing stops
		// it; with the toggle on, presses leave following alone.
		if (Game.mTrainManager.SelectedTrain != null && !FollowToggle.isOn)
		{
			StartFollowTrain();
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (Game.mTrainManager.SelectedTrain != null && !FollowToggle.isOn)
		{
			StopFollowTrian();
		}
	}

	public void CameraBehaviourChangedHandler()
	{
		// If the camera follows something other than the selected train while the panel is shown
		// with the toggle on, the toggle is turned off to match.
		if(gameObject.activeSelf && FollowToggle.isOn && Game.mGameRoot.CameraController.FollowedTrain != Game.mTrainManager.SelectedTrain)
		{
			GameUtil.UI.SetToggleValueSilent(FollowToggle, false);
		}
    }
}
