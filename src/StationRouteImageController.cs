/*
 * A preview image for one route. SetRoute stores the route and sets the Image sprite to the route
 * manager's preview at the route's ViewObjectIndex. Hovering highlights the route, leaving hides
 * all routes, and a click zooms to the route's start. Hover and click do nothing until a route is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StationRouteImageController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    internal Route Route;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Route != null)
        {
            Game.mGameRoot.mRouteManager.HighlightRoute(Route);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.mRouteManager.HideAllRoutes();
    }

    internal void SetRoute(Route route)
    {
        Route = route;

        // Requires an Image component on the same GameObject.
        var image = gameObject.GetComponent<Image>();
        image.sprite = Game.mGameRoot.mRouteManager.RoutePreviewImages[Route.ViewObjectIndex];
    }

    public void OnButtonClick()
    {
        if (Route != null)
        {
            Game.mGameRoot.ZoomCameraOnPosition(Route.GetStartPosition());
        }
    }
}
