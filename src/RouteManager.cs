/* RouteManager.cs */

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the finished routes and one station map per train type, and pools the game objects used to
/// draw routes.
/// </summary>
class RouteManager : MonoBehaviour
{
    public delegate void RouteDeletedHandler(Route route);
    /// <summary>
    /// Raised after the route leaves mRoutes but before its points drop it, so handlers still see
    /// the route linked to its points.
    /// </summary>
    internal event RouteDeletedHandler RouteDeletedEvent;

    /// <summary>
    /// Null until Start runs.
    /// </summary>
    internal RouteViewObjectPool ViewObjectPool { get; private set; }

    [SerializeField] private GameObject[] RouteViewObjectPrefabs = null;
    [SerializeField] internal Sprite[] RoutePreviewImages = null;

    /// <summary>
    /// Shared by CreateRoute and CreateStraightRoute, so both kinds of route take indices from the
    /// same increasing counter starting at 0.
    /// </summary>
    private int NextRouteIndex = 0;
    private List<Route> mRoutes = new List<Route>();
    private Dictionary<Train.Type, StationMap> mStationMaps = new Dictionary<Train.Type, StationMap>();

    /// <summary>
    /// Three empty maps exist from construction, so GetStationMap works before any route is added.
    /// The None map is never rebuilt afterwards.
    /// </summary>
    internal RouteManager()
    {
        mStationMaps.Add(Train.Type.Cargo, new StationMap());
        mStationMaps.Add(Train.Type.Civic, new StationMap());
        mStationMaps.Add(Train.Type.None, new StationMap());
    }

    private void Start()
    {
        ViewObjectPool = new RouteViewObjectPool(RouteViewObjectPrefabs);
    }

    internal IEnumerable<Route> Routes
    {
        get { return mRoutes; }
        private set { }
    }

    internal void AddRoute(Route route)
    {
        mRoutes.Add(route);
        route.Build();
        // A type's map is rebuilt only if the route links at least two stations of that type; a
        // route with fewer connects none of them.
        RebuildStationMap(route.GetNumStations(Train.Type.Cargo) >= 2, route.GetNumStations(Train.Type.Civic) >= 2);
    }

    internal void DeleteRoute(Route route)
    {
        // Counts are taken before the route is removed because the rebuild decision needs them
        // afterwards.
        bool haveCargoRoutes = route.GetNumStations(Train.Type.Cargo) >= 2;
        bool haveCivicRoutes = route.GetNumStations(Train.Type.Civic) >= 2;

        mRoutes.Remove(route);
        RouteDeletedEvent(route);
        foreach (PathGrid.Point point in route.Points)
        {
            point.RemoveRoute(route);
        }
        route.ReleaseView();

        RebuildStationMap(haveCargoRoutes, haveCivicRoutes);
    }

    internal int RouteCount()
    {
        return mRoutes.Count;
    }

    internal bool HasRoutes()
    {
        return mRoutes.Count > 0;
    }

    internal Route GetRoute(int index)
    {
        return mRoutes[index];
    }

    /// <summary>
    /// Each route is drawn knowing which routes were already drawn; the first gets an empty list.
    /// </summary>
    internal void HighlightRoutes(IEnumerable<Route> routes)
    {
        List<Route> renderedRoutes = new List<Route>();
        foreach (Route route in routes)
        {
            route.UpdateView(renderedRoutes);
            route.SetVisible(true);
            renderedRoutes.Add(route);
        }
    }

    internal void HighlightRoute(Route route)
    {
        route.UpdateView((List<Route>)null);
        route.SetVisible(true);
    }

    internal void HideAllRoutes()
    {
        foreach (Route route in mRoutes)
        {
            route.SetVisible(false);
        }
    }

    internal StationMap GetStationMap(Train.Type trainType)
    {
        return mStationMaps[trainType];
    }

    internal Station GetRandomReachebleDestStation(Station start)
    {
        return mStationMaps[start.TrainType].GetRandomReachebleStation(start);
    }

    internal StraightRoute CreateStraightRoute(Vector2 origin, Vector2 direction)
    {
        return new StraightRoute(origin, direction, NextRouteIndex++);
    }

    internal Route CreateRoute(GameObject lineRendererObject, int viewObjectIndex)
    {
        return new Route(lineRendererObject, viewObjectIndex, this, NextRouteIndex++);
    }

    internal void RebuildStationMap()
    {
        RebuildStationMap(true, true);
    }

    /// <summary>
    /// Each map is replaced with a fresh StationMap and built from all current routes, not patched.
    /// </summary>
    private void RebuildStationMap(bool rebuildCargo, bool rebuildCivic)
    {
        if (rebuildCargo)
        {
            mStationMaps[Train.Type.Cargo] = new StationMap();
            mStationMaps[Train.Type.Cargo].Build(mRoutes, Train.Type.Cargo);
        }

        if (rebuildCivic)
        {
            mStationMaps[Train.Type.Civic] = new StationMap();
            mStationMaps[Train.Type.Civic].Build(mRoutes, Train.Type.Civic);
        }
    }

    /// <summary>
    /// Reuses released view objects, most recently released first. When none are left, it
    /// instantiates prefabs in turn, starting at a random index; for example, with 3 prefabs
    /// starting at 2, the order is 2, 0, 1, 2.
    /// </summary>
    internal class RouteViewObjectPool
    {
        private int NextPrefabInstance = 0;
        private GameObject[] RouteViewObjectPrefabs;

        private List<Tuple<GameObject, int>> RouteViewObjects = new List<Tuple<GameObject, int>>();

        internal RouteViewObjectPool(GameObject[] routeViewObjectPrefabs)
        {
            RouteViewObjectPrefabs = routeViewObjectPrefabs;

            // With no prefabs, acquire always returns null and index -1.
            if (RouteViewObjectPrefabs.Length == 0)
            {
                Debug.LogError("Array of route view object prefabs is empty.");
                return;
            }

            NextPrefabInstance = MathUtil.Random.Next(RouteViewObjectPrefabs.Length);
        }

        internal GameObject acquire(out int viewObjectIndex)
        {
            if (RouteViewObjectPrefabs.Length == 0)
            {
                viewObjectIndex = -1;
                return null;
            }
                
            if (RouteViewObjects.Count > 0)
            {
                Tuple<GameObject, int> viewObjectTuple = RouteViewObjects[RouteViewObjects.Count - 1];

                GameObject viewObject = viewObjectTuple.First;
                RouteViewObjects.RemoveAt(RouteViewObjects.Count - 1);

                viewObject.SetActive(true);
                viewObjectIndex = viewObjectTuple.Second;
                return viewObject;
            }
            else
            {
                viewObjectIndex = NextPrefabInstance % RouteViewObjectPrefabs.Length;
                GameObject viewObject = GameObject.Instantiate(RouteViewObjectPrefabs[NextPrefabInstance % RouteViewObjectPrefabs.Length]);
                NextPrefabInstance = (NextPrefabInstance + 1) % RouteViewObjectPrefabs.Length;
                return viewObject;
            }
        }

        internal void Release(GameObject viewObject, int viewObjectIndex)
        {
            // Clears the line positions so a reused object shows no old route.
            viewObject.GetComponent<LineRenderer>().positionCount = 0;
            viewObject.SetActive(false);
            RouteViewObjects.Add(Tuple.New(viewObject, viewObjectIndex));
        }
    }
}
