/*
 * Keeps a list of UI elements in step with the train manager's civic and cargo trains, and filters
 * and orders them. Every frame UpdateTrainList refills TempIngameTrains and adds or destroys
 * elements so the dictionary holds one element per civic or cargo train found. The heavier
 * UpdateTrainListView runs from a timer and when the panel is enabled: it sorts TempIngameTrains
 * by the chosen order toggle, applies the type filters, refreshes visible elements and sets their
 * sibling order. The filter and order toggle callbacks only force the timer to fire on its next
 * tick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainListPanelController : MonoBehaviour
{
	// SerializeFields
	[SerializeField] private GameObject TrainListViewContent;
	[SerializeField] private GameObject CivicTrainListElementInstance;
	[SerializeField] private GameObject CargoTrainListElementInstance;
	[SerializeField] private MultiLanguageText NoTrainsLabel;
	[SerializeField] private Toggle CivicTrainFilter;
	[SerializeField] private Toggle CargoTrainFilter;
	[SerializeField] private Toggle OrderByNumberToggle;
	[SerializeField] private Toggle OrderByIncomeToggle;
	[SerializeField] private Toggle OrderByTimeToggle;
	[SerializeField] private Toggle OrderBySpeedToggle;

	// Ingame Trains
	private Dictionary<Train, TrainListElementController> TrainControllerDictionary = new Dictionary<Train, TrainListElementController>();
	/// <summary>
	/// Refilled every frame by UpdateTrainList and sorted in place by OrderTrainList; the order it
	/// holds when the view updates becomes the on-screen order.
	/// </summary>
	private List<Train> TempIngameTrains = new List<Train>();
	/// <summary>
	/// Removals are gathered here first because removing dictionary entries while enumerating its
	/// keys would throw.
	/// </summary>
	private List<Train> TempTrainsForRemoval = new List<Train>();

	private GameUtil.TimerEventNoRepeat UpdateEvent;

	private void Start()
	{
		// The timer is advanced with unscaled delta time in Update, so Time.timeScale does not
		// slow the list refresh; forcing the first call shows the list without waiting for the
		// timer.
		UpdateEvent = new GameUtil.TimerEventNoRepeat(UpdateTrainListView, 0.75f);
		UpdateEvent.ForceCallNextUpdate();
	}

	private void OnEnable()
	{
		// Elements are rebuilt before drawing because the view looks up the dictionary entry of
		// every collected train.
		UpdateTrainList();
		UpdateTrainListView();
	}

	private void Update()
	{
		UpdateTrainList();
		UpdateEvent.Update(Time.unscaledDeltaTime);
	}

	private void UpdateTrainList()
	{
		TempIngameTrains.Clear();
		// Civic trains are collected before cargo trains, and that order remains when no order
		// toggle is on.
		Game.mTrainManager.CollectTrains(Train.Type.Civic, TempIngameTrains);
		Game.mTrainManager.CollectTrains(Train.Type.Cargo, TempIngameTrains);

		// Checks for new trains and adds them to the dictionary
		foreach (Train train in TempIngameTrains)
		{
			if (!TrainControllerDictionary.ContainsKey(train))
			{
				GameObject trainListElementObject = null;
				if (train.TrainType == Train.Type.Civic)
				{
					trainListElementObject = Instantiate(CivicTrainListElementInstance, TrainListViewContent.transform);
				}
				else if (train.TrainType == Train.Type.Cargo)
				{
					trainListElementObject = Instantiate(CargoTrainListElementInstance, TrainListViewContent.transform);
				}
				else
				{
					continue;
				}
				TrainListElementController listElementController = trainListElementObject.GetComponent<TrainListElementController>();
				listElementController.SetTrain(train);
				// New elements stay hidden until the next view update applies the type filters and
				// refreshes them.
				trainListElementObject.SetActive(false);
				TrainControllerDictionary.Add(train, listElementController);
			}
		}

		// Checks for removed trains
		foreach (Train train in TrainControllerDictionary.Keys)
		{
			if (!TempIngameTrains.Contains(train))
			{
				TempTrainsForRemoval.Add(train);
			}
		}

		foreach (Train trainForRemoval in TempTrainsForRemoval)
		{
			TrainListElementController trainListElement = TrainControllerDictionary[trainForRemoval];
			TrainControllerDictionary.Remove(trainForRemoval);
			// The dictionary entry is removed before Destroy, which takes effect at the end of the
			// frame, so no later step this frame reaches the element.
			Destroy(trainListElement.gameObject);
		}

		// Cleared so the next frame starts with no stale removals.
		TempTrainsForRemoval.Clear();
	}

	private void UpdateTrainListView()
	{
		// Sorting TempIngameTrains must come first, since the sibling loop below reads its order.
		OrderTrainList();

		int numActiveListElements = 0;
		foreach (TrainListElementController trainListElement in TrainControllerDictionary.Values)
		{
			if (trainListElement.Train.TrainType == Train.Type.Cargo)
			{
				trainListElement.gameObject.SetActive(CargoTrainFilter.isOn);
			}
			if (trainListElement.Train.TrainType == Train.Type.Civic)
			{
				trainListElement.gameObject.SetActive(CivicTrainFilter.isOn);
			}
			// Only visible elements are refreshed and counted, so the count is the number of
			// trains that pass the filters.
			if (trainListElement.gameObject.activeSelf)
			{
				trainListElement.UpdateView();
				++numActiveListElements;
			}
		}

		int index = 0;
		foreach (Train train in TempIngameTrains)
		{
			// Sibling index follows list position, so the first train in the sorted list goes to
			// the top of the content.
			TrainControllerDictionary[train].gameObject.transform.SetSiblingIndex(index);
			++index;
		}

		UpdateNoTrainsLabel(numActiveListElements);
	}

	private void OrderTrainList()
	{
		// Each enabled toggle re-sorts the whole list, so if more than one were on, the last one
		// checked (time) would decide the order.
		if (OrderByNumberToggle.isOn)
		{
			TempIngameTrains.Sort(delegate (Train a, Train b)
			{
				return a.Index.CompareTo(b.Index);
			});
		}

		if (OrderByIncomeToggle.isOn)
		{
			TempIngameTrains.Sort(delegate (Train a, Train b)
			{
				// Income is compared descending and ties fall back to ascending Index, which keeps
				// the order fixed even though List.Sort is unstable. Example: incomes 500, 200,
				// 500 for indices 3, 1, 2 sort to index 2, index 3, index 1.
				if (b.TrainStatistics.TotalIncome != a.TrainStatistics.TotalIncome)
				{
					return b.TrainStatistics.TotalIncome.CompareTo(a.TrainStatistics.TotalIncome);
				}
				return a.Index.CompareTo(b.Index);
			});
		}

		if (OrderBySpeedToggle.isOn)
		{
			TempIngameTrains.Sort(delegate (Train a, Train b)
			{
				// Same scheme as income: higher average speed first, ties by Index.
				if (b.TrainStatistics.AverageSpeed != a.TrainStatistics.AverageSpeed)
				{
					return b.TrainStatistics.AverageSpeed.CompareTo(a.TrainStatistics.AverageSpeed);
				}
				return a.Index.CompareTo(b.Index);
			});
		}

		if (OrderByTimeToggle.isOn)
		{
			TempIngameTrains.Sort(delegate (Train a, Train b)
			{
				// Longest time on route first, ties by Index.
				if (b.TrainStatistics.TimeOnRoute != a.TrainStatistics.TimeOnRoute)
				{
					return b.TrainStatistics.TimeOnRoute.CompareTo(a.TrainStatistics.TimeOnRoute);
				}
				return a.Index.CompareTo(b.Index);
			});
		}
	}

	private void UpdateNoTrainsLabel(int matchFilter)
	{
		// The label shows in two cases with different keys: no trains at all, or trains exist but
		// every element is filtered out.
		if (TempIngameTrains.Count == 0 || matchFilter == 0)
		{
			NoTrainsLabel.gameObject.SetActive(true);
			if (TempIngameTrains.Count == 0)
			{
				NoTrainsLabel.SetKey(TextMessages.Other.NoTrains.Key);
			}
			else
			{
				NoTrainsLabel.SetKey(TextMessages.Other.NoTrainsMatchFilter.Key);
			}
		}
		else
		{
			NoTrainsLabel.gameObject.SetActive(false);
		}
	}

	public void OnCivicTrainFilterToggleChanged()
	{
		// Forces the timed view update so a filter change shows on the next tick instead of after
		// the timer runs out.
		UpdateEvent.ForceCallNextUpdate();
	}

	public void OnCargoTrainFilterToggleChanged()
	{
		UpdateEvent.ForceCallNextUpdate();
	}

	public void OnTrainOrderToggleGroupChanged()
	{
		UpdateEvent.ForceCallNextUpdate();
	}
}
