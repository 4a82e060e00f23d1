/*
 * Shows preview images for a caller-supplied sequence of routes and lets the mouse wheel move a
 * selection among them, enlarging the selected preview. ShowRoutes rebuilds only when the sequence
 * differs from the one shown. It keeps the previous selection if that route is still present and
 * otherwise selects the middle entry. Previews are pooled: ClearPreview deactivates them and
 * returns them to the pool, and Acquire reuses pooled ones before instantiating. The panel holds
 * an input priority while enabled and clears its previews on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteSelectPanelController : MonoBehaviour
{
    private static Vector3 NormalScale = Vector3.one;
    private static Vector3 SelectedScale = new Vector3(1.3f, 1.3f, 1.3f);

    // Defined in Unity Editor
    [SerializeField] private GameObject RoutePriviewPrefab = null;

    /// <summary>
    /// Filled together with DisplayedRoutes in Acquire and cleared together with it, so one index
    /// addresses a route and its preview.
    /// </summary>
    private List<GameObject> PreviewObjectsInUse = new List<GameObject>();
    private List<GameObject> PreviewObjectsPool = new List<GameObject>();
    private List<Route> DisplayedRoutes = new List<Route>();
    /// <summary>
    /// -1 means nothing is displayed. Any other value is a valid index into both lists.
    /// </summary>
    private int SelectedRouteIndex = -1;

    private bool Started = false;

    /// <summary>
    /// Start also registers the priority, so OnEnable skips the first activation to avoid adding it
    /// twice.
    /// </summary>
    void OnEnable()
    {
        if (Started)
        {
            Game.Input.AddHandlerPriority(Game.GameInput.RouteSelectPanel);
        }
    }

    private void OnDisable()
    {
        Game.Input.RemoveHandlerPriority(Game.GameInput.RouteSelectPanel);
        ClearPreview();
    }

    void Start()
    {
        Started = true;
        Game.Input.AddHandlerPriority(Game.GameInput.RouteSelectPanel);
    }

    void Update()
    {
        if (!Game.Input.CanHandleInput(Game.GameInput.RouteSelectPanel))
        {
            return;
        }

        if (SelectedRouteIndex == -1)
        {
            return;
        }

        if (Input.mouseScrollDelta != Vector2.zero)
        {
            GetSelectedPreview().transform.localScale = NormalScale;

            // Scrolling up moves toward index 0, and the result is clamped. For example, index 0
            // with a notch of -1 becomes 1, while a notch of +1 stays at 0.
            SelectedRouteIndex -= Mathf.RoundToInt(Input.mouseScrollDelta.y);

            if (SelectedRouteIndex < 0)
            {
                SelectedRouteIndex = 0;
            }
            if (SelectedRouteIndex >= DisplayedRoutes.Count)
            {
                SelectedRouteIndex = DisplayedRoutes.Count - 1;
            }

            GetSelectedPreview().transform.localScale = SelectedScale;
        }
    }

    internal Route GetSelectedRoute()
    {
        if (SelectedRouteIndex == -1)
        {
            return null;
        }
        return DisplayedRoutes[SelectedRouteIndex];
    }

    internal int GetSelectedRouteIndex()
    {
        return SelectedRouteIndex;
    }

    private GameObject GetSelectedPreview()
    {
        if (SelectedRouteIndex == -1)
        {
            return null;
        }
        return PreviewObjectsInUse[SelectedRouteIndex];
    }

    internal void ShowRoutes(IEnumerator<Route> routesEnumerator)
    {
        if (Algorithms.EqualSequence(DisplayedRoutes.GetEnumerator(), routesEnumerator))
        {
            // Same data ordered same way, no point doing anything
            return;
        }


        // Garantee we hold on to the index
        Route previousSelectedRoute = GetSelectedRoute();

        // The selected route was read above, before ClearPreview resets the index to -1.
        ClearPreview();
        while (routesEnumerator.MoveNext())
        {
            Acquire(routesEnumerator.Current);
        }

        // The default is the middle entry: five routes select index 2, and four routes also select
        // index 2.
        SelectedRouteIndex = DisplayedRoutes.Count > 0 ? DisplayedRoutes.Count / 2 : -1;
        if (previousSelectedRoute != null)
        {
            var newSelectedRouteIndex = DisplayedRoutes.FindIndex(a => a == previousSelectedRoute);
            if (newSelectedRouteIndex != -1)
            {
                SelectedRouteIndex = newSelectedRouteIndex;
            }
        }

        // Update only selected's scale
        if (GetSelectedPreview() != null)
        {
            GetSelectedPreview().transform.localScale = SelectedScale;
        }

        // Lastly set siblings heirachy order that  they display correnctly
        foreach (var preview in PreviewObjectsInUse)
        {
            // Move to last but dont't set active
            preview.transform.SetParent(null);
            // Re-parenting moves each preview to the end of the panel's children in list order, so
            // they draw in DisplayedRoutes order.
            preview.transform.SetParent(gameObject.transform);
        }
    }

    private void Acquire(Route route)
    {
        GameObject preview;
        if (PreviewObjectsPool.Count > 0)
        {
            // Pooled previews are taken from the end, which avoids shifting the list.
            preview = PreviewObjectsPool[PreviewObjectsPool.Count - 1];
            PreviewObjectsPool.RemoveAt(PreviewObjectsPool.Count - 1);
        }
        else
        {
            preview = Instantiate(RoutePriviewPrefab, gameObject.transform);

        }
        PreviewObjectsInUse.Add(preview);
        DisplayedRoutes.Add(route);

        preview.GetComponent<UnityEngine.UI.Image>().sprite = Game.mGameRoot.mRouteManager.RoutePreviewImages[route.ViewObjectIndex];
        preview.SetActive(true);
    }

    private void ClearPreview()
    {
        DisplayedRoutes.Clear();
        foreach (var preview in PreviewObjectsInUse)
        {
            preview.transform.localScale = NormalScale;
            preview.SetActive(false);
        }
        PreviewObjectsPool.AddRange(PreviewObjectsInUse);
        PreviewObjectsInUse.Clear();

        SelectedRouteIndex = -1;
    }
}
