/*
 * Deletes whole routes that pass through the railway cell nearest the cursor. Each mouse move
 * snaps the cursor to that cell, gathers the routes through it, and highlights one. If several
 * routes share the cell, a route select panel lets the player pick which one is shown. A click
 * deletes the picked or only route, and the rest of the set stays available for further clicks.
 */
using System.Collections.Generic;

using UnityEngine;

class DeleteRouteEditModeHandler : EditModeHandler
{
    GameObject CursorMarker;
    RailwayNetwork mRailwayNetwork;
    RouteManager mRouteManager;
    /// <summary>
    /// Routes through the current cursor cell; the count decides whether the select panel is used.
    /// </summary>
    HashSet<Route> mRoutesUnderCursor = new HashSet<Route>();
    /// <summary>
    /// The route currently highlighted; it is also compared with the panel's selection to spot a
    /// changed choice.
    /// </summary>
    Route PreviousHightlightedRoute;

    /// <summary>
    /// Set to GameUtil.InvalidGridPointCoord on activation so the first mouse move always
    /// refreshes.
    /// </summary>
    Vector2Int PrevGridCoord;

    internal DeleteRouteEditModeHandler(GameRoot gameRoot, GameObject cursorMarker, RailwayNetwork railwayNetwork, RouteManager routeManager) : base(gameRoot)
    {
        CursorMarker = cursorMarker;
        mRailwayNetwork = railwayNetwork;
        mRouteManager = routeManager;
    }

    internal override void Activate()
    {
        base.Activate();

        CursorMarker.SetActive(true);
        CursorMarker.transform.position = GameUtil.InvalidPosition3;
        Game.mGameRoot.ShowInGameMessages(true);
        Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRoutes.Get(), 
                                        TextMessages.EditMode.DeleteRoutes_M1);

        PrevGridCoord = GameUtil.InvalidGridPointCoord;
    }

    internal override void Deactivate()
    {
        base.Deactivate();

        HideRoutes();

        CursorMarker.SetActive(false);
        Game.mGameRoot.ShowInGameMessages(false);
    }

    internal override void HandleEscape()
    {
        Deactivate();
    }

    internal override void HandleMouseDown()
    {
        if (mRoutesUnderCursor.Count > 1)
        {
            // With several routes, the panel's current selection decides which one is deleted.
            Route selectedRoute = mGameRoot.GetSelectedRoute();
            if (selectedRoute != null)
            {
                mRouteManager.DeleteRoute(selectedRoute);
            }
            mRoutesUnderCursor.Remove(selectedRoute);
            PreviousHightlightedRoute = null;
            // Remaining routes in the cell are shown again so the player can delete them one after
            // another.
            if (mRoutesUnderCursor.Count > 0)
            {
                UpdateRoutesPreview();
            }
            else
            {
                mGameRoot.ShowRouteSelectPanel(false);
            }
            
        }
        else if (mRoutesUnderCursor.Count == 1) // Only one route, delete immediatelly
        {
            if (PreviousHightlightedRoute != null)
            {
                mRoutesUnderCursor.Clear();
                mRouteManager.DeleteRoute(PreviousHightlightedRoute);
                mGameRoot.ShowRouteSelectPanel(false);
                PreviousHightlightedRoute = null;
            }
        }
        else
        {
            mGameRoot.ShowRouteSelectPanel(false);
        }
    }
    
    internal override void HandleMouseMove()
    {
        
        Vector3 position;
        if (mGameRoot.GetMarkerPosition(out position))
        {
            Vector2Int markerCoord = GetGridCoord(position);

            // Work is skipped unless the cell or the panel selection changed, since either one
            // changes what is highlighted.
            if (markerCoord == PrevGridCoord && mGameRoot.GetSelectedRoute() == PreviousHightlightedRoute) // Nothing has changed
            {
                return;
            }

            PrevGridCoord = markerCoord;

            CursorMarker.transform.position = mRailwayNetwork.mPathGrid.GetPoint(markerCoord.x, markerCoord.y).GetPosition3D();

            if (mRailwayNetwork.mPathGrid.HasRailwayInCoord(markerCoord.x, markerCoord.y))
            {
                HashSet<Route> routesUnderCursor = mRailwayNetwork.GetUniqueRoutesInCoord(markerCoord.x, markerCoord.y);
                if (routesUnderCursor != null)
                {
                    // The same set with the same selected route needs no refresh, which keeps the
                    // panel from being rebuilt on each move.
                    if (routesUnderCursor.SetEquals(mRoutesUnderCursor) && mGameRoot.GetSelectedRoute() == PreviousHightlightedRoute)
                    {
                        return;
                    }

                    // The set returned for the cell replaces the stored one rather than being
                    // copied into it.
                    mRoutesUnderCursor = routesUnderCursor;

                    UpdateRoutesPreview();
                }
                else
                {
                    HideRoutes();
                }
            }
            else
            {
                HideRoutes();
            }
        }
        else
        {
            HideRoutes();
        }
    }
    
    internal override void HandleRightMouseClick()
    {
        HandleEscape();
    }

    void UpdateRoutesPreview()
    {
        // With several routes the panel is filled and the player's choice is highlighted; with one
        // route the panel is hidden and that route is used.
        if (mRoutesUnderCursor.Count > 1)
        {
            mGameRoot.ShowRouteSelectPanel(true);
            mGameRoot.UpdateRouteSelectPanel(mRoutesUnderCursor.GetEnumerator());
            PreviousHightlightedRoute = mGameRoot.GetSelectedRoute();
        }
        else
        {
            if (mRoutesUnderCursor.Count == 1)
            {
                var enumerator = mRoutesUnderCursor.GetEnumerator();
                enumerator.MoveNext();
                PreviousHightlightedRoute = enumerator.Current;
            }
            mGameRoot.ShowRouteSelectPanel(false);
        }

        if (PreviousHightlightedRoute != null)
        {
            // All other routes are hidden so only the chosen route is visible.
            mRouteManager.HideAllRoutes();
            mRouteManager.HighlightRoute(PreviousHightlightedRoute);
        }
    }

    void HideRoutes()
    {
        foreach (Route route in mRoutesUnderCursor)
        {
            route.SetVisible(false);
        }

        mRoutesUnderCursor.Clear();

        mGameRoot.ShowRouteSelectPanel(false);

        PreviousHightlightedRoute = null;
    }

    Vector2Int GetGridCoord(Vector3 position)
    {
        Vector2Int markerCoord = mGameRoot.GetMarker2DPosition(position);
        // Snaps the cell under the cursor to the nearest railway point, so the highlight follows
        // the track even when the cursor is just beside it.
        return mRailwayNetwork.mPathGrid.FindNearestPointOnRailway(markerCoord, position);
    }
}
