/*
 * Keeps the route list rows in step with the route manager, then periodically sorts them and
 * filters which ones are shown. Every frame UpdateRouteList copies the manager's routes into
 * RoutesInGame, creates a hidden row for each new route and destroys rows whose route is gone, so
 * the dictionary mirrors the current route set. A timer, fed unscaled time after that sync, calls
 * UpdateRouteListView. That method refreshes statistics, sorts, shows the rows that pass the
 * filters and reorders siblings to match. The toggles and re-enabling only force the timer's next
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteListPanelController : MonoBehaviour
{
    // Defined in Unity Editor
    [SerializeField] private GameObject RouteListViewContent = null;
    [SerializeField] private GameObject RouteListElementInstance = null;
    [SerializeField] private MultiLanguageText NoRoutesLabel;
    [SerializeField] private UnityEngine.UI.Toggle CivicRouteFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle CargoRouteFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle EmptyRouteFilter = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByNumberToggle = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByIncomeToggle = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByTrainsCountToggle = null;
    [SerializeField] private UnityEngine.UI.Toggle OrderByLengthToggle = null;

    /// <summary>
    /// Refilled from the manager every frame, so a sort lasts only until the next UpdateRouteList.
    /// The sibling indices set from it are what keep the visible order.
    /// </summary>
    private List<Route> RoutesInGame = new List<Route>();
    /// <summary>
    /// Scratch list for the keys to drop, because removing from the dictionary while enumerating
    /// its Keys would throw.
    /// </summary>
    private List<Route> TempRouteListForRemoval = new List<Route>();
    private Dictionary<Route, RouteListElementController> RouteControllerDictionary = new Dictionary<Route, RouteListElementController>();
    private GameUtil.TimerEventNoRepeat UpdateEvent;

    private void OnEnable()
    {
        // The first OnEnable runs before Start, while UpdateEvent is still null, so that call is
        // skipped.
        if (UpdateEvent != null)
        {
            UpdateEvent.ForceCallNextUpdate();
        }
    }

    private void Start()
    {
        UpdateEvent = new GameUtil.TimerEventNoRepeat(UpdateRouteListView, 0.5f);
        UpdateEvent.ForceCallNextUpdate();
    }

    private void Update()
    {
        // The sync runs first so that, if the timer fires this frame, the view only indexes the
        // dictionary with routes that already have rows.
        UpdateRouteList();
        UpdateEvent.Update(Time.unscaledDeltaTime);
    }

    private void UpdateRouteList()
    {
        RoutesInGame.Clear();
        RoutesInGame.AddRange(Game.mGameRoot.mRouteManager.Routes);

        // Add new
        foreach (Route route in RoutesInGame)
        {
            if (!RouteControllerDictionary.ContainsKey(route))
            {
                var newRouteListElementGO = Instantiate(RouteListElementInstance, RouteListViewContent.transform);
                var routeController = newRouteListElementGO.GetComponent<RouteListElementController>();
                routeController.SetRoute(route);

                // Disable only after component set
                routeController.gameObject.SetActive(false);

                RouteControllerDictionary.Add(route, routeController);
            }
        }

        // Remove deleted
        foreach (Route key in RouteControllerDictionary.Keys)
        {
            if (!RoutesInGame.Contains(key))
            {
                TempRouteListForRemoval.Add(key);
            }
        }
        foreach (var key in TempRouteListForRemoval)
        {
            var routeController = RouteControllerDictionary[key];
            RouteControllerDictionary.Remove(key);
            Destroy(routeController.gameObject);
        }
        TempRouteListForRemoval.Clear();
    }

    private void UpdateRouteListView()
    {
        OrderRouteList();

        int activeCount = 0;
        foreach (RouteListElementController routeController in RouteControllerDictionary.Values)
        {
            // A route with both kinds of station counts as both, so either type filter can show
            // it. Only a route with no stations depends on EmptyRouteFilter.
            bool isCivicRoute = routeController.Route.HasStations(Train.Type.Civic);
            bool isCargoRoute = routeController.Route.HasStations(Train.Type.Cargo);

            bool show = false;
            show |= isCivicRoute && CivicRouteFilter.isOn;
            show |= isCargoRoute && CargoRouteFilter.isOn;
            show |= !isCivicRoute && !isCargoRoute && EmptyRouteFilter.isOn;

            // Hidden rows are not refreshed, so their texts may be stale until they pass the
            // filters again.
            routeController.gameObject.SetActive(show);
            if (show)
            {
                routeController.UpdateView();
                activeCount++;
            }
        }

        // Also set sibling indices, because those are independent of gameobject lifecycle
        int newIndex = 0;
        // Sibling order follows the sorted RoutesInGame, hidden rows included. For example,
        // incomes 50, 80 and 80 on indices 1, 2 and 3 give the order 2, 3, 1.
        foreach (Route route in RoutesInGame)
        {
            RouteControllerDictionary[route].gameObject.transform.SetSiblingIndex(newIndex);
            newIndex++;
        }

        UpdateNoRouteLabel(activeCount);
    }

    private void OrderRouteList()
    {
        // First update all stats, because those worry might change
        foreach (RouteListElementController routeController in RouteControllerDictionary.Values)
        {
            // Statistics are refreshed for every row, shown or not, because the comparers below
            // read TotalIncome and TrainCount.
            routeController.Route.Statistics.Update();
        }

        // Every comparer ends on Index, so if several toggles were on, the last one checked
        // decides the order. With none on, the manager's order is kept.
        if (OrderByNumberToggle.isOn)
        {
            RoutesInGame.Sort((a, b) => a.Index.CompareTo(b.Index));
        }
        if (OrderByIncomeToggle.isOn)
        {
            RoutesInGame.Sort((a, b) =>
            {
                if (a.Statistics.TotalIncome != b.Statistics.TotalIncome)
                {
                    return b.Statistics.TotalIncome.CompareTo(a.Statistics.TotalIncome);
                }
                return a.Index.CompareTo(b.Index);
            });
        }
        if (OrderByTrainsCountToggle.isOn)
        {
            RoutesInGame.Sort((a, b) =>
            {
                if (a.Statistics.TrainCount != b.Statistics.TrainCount)
                {
                    return b.Statistics.TrainCount.CompareTo(a.Statistics.TrainCount);
                }

                if (a.Statistics.TotalIncome != b.Statistics.TotalIncome)
                {
                    return b.Statistics.TotalIncome.CompareTo(a.Statistics.TotalIncome);
                }

                return a.Index.CompareTo(b.Index);
            });
        }
        if (OrderByLengthToggle.isOn)
        {
            RoutesInGame.Sort((a, b) =>
            {
                if (a.GetLength() != b.GetLength())
                {
                    return b.GetLength().CompareTo(a.GetLength());
                }

                return a.Index.CompareTo(b.Index);
            });
        }
    }

    private void UpdateNoRouteLabel(int matchFilter)
    {
        // Two cases show the label: no routes at all, or routes that all fail the filters. For
        // example, two civic-only routes with the civic filter off give activeCount 0 and the
        // filter message.
        if (Game.mGameRoot.mRouteManager.RouteCount() == 0 || matchFilter == 0)
        {
            NoRoutesLabel.gameObject.SetActive(true);
            if (Game.mGameRoot.mRouteManager.RouteCount() == 0)
            {
                NoRoutesLabel.SetKey(TextMessages.Other.NoRoutes.Key);
            }
            else
            {
                NoRoutesLabel.SetKey(TextMessages.Other.NoRoutesMatchFilter.Key);
            }
        }
        else
        {
            NoRoutesLabel.gameObject.SetActive(false);
        }
    }

    public void OnRouteFilterChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }

    public void OnRouteOrderChanged()
    {
        UpdateEvent.ForceCallNextUpdate();
    }
}
