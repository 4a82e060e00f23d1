/*
 * Builds routes by clicking a sequence of railway cells. Mouse moves snap the cursor to the
 * nearest railway point, show a good or bad marker, and pass each new cell to
 * BuildRouteMoveNextPosition. Each click on track passes the cell to BuildRoutePutNextPosition.
 * RoutePointCount tracks how many points are placed so the start marker and messages fit the
 * stage. A true result from BuildRoutePutNextPosition ends the current route and resets that
 * count, the start marker and the message.
 */
using UnityEngine;

class MakeRoutesEditModeHandler : EditModeHandler
{
    GameObject                                  RouteMarkerGood;
    GameObject                                  RouteMarkerBad;

    GameObject                                  RouteMarkerStart;
    /// <summary>
    /// The start marker is scaled up while shown and set back to scale one when hidden.
    /// </summary>
    const float                                 StartMarkerScale = 1.4f;

    RailwayNetwork                              mRailwayNetwork;

    Vector2Int PrevGridCoord;

    /// <summary>
    /// Counts accepted clicks in the current route; zero means the next click places the start
    /// point.
    /// </summary>
    int RoutePointCount;

    internal MakeRoutesEditModeHandler(GameRoot gameRoot, GameObject routeMarkerGood, GameObject routeMarkerBad, GameObject routeMarkerStart, RailwayNetwork railwayNetwork) : base(gameRoot)
    {
        RouteMarkerGood        = routeMarkerGood;
        RouteMarkerBad         = routeMarkerBad;
        RouteMarkerStart       = routeMarkerStart;
        
        mRailwayNetwork = railwayNetwork;
    }

    void SetStartMarkerActive(bool active)
    {
        RouteMarkerStart.SetActive(active);
        if (active)
        {
            RouteMarkerStart.transform.localScale = new Vector3(StartMarkerScale, StartMarkerScale, StartMarkerScale);
        }
        else
        {
            RouteMarkerStart.transform.localScale = Vector3.one;
        }
    }

    internal override void Activate()
    {
        base.Activate();

        RoutePointCount = 0;

        Game.mGameRoot.ShowInGameMessages(true);
        Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.MakeRoutes.Get(), TextMessages.EditMode.MakeRoutes_M1);

        // Makes sure the first mouse move after activation is never skipped as unchanged.
        PrevGridCoord = GameUtil.InvalidGridPointCoord;

        Game.mGameRoot.mRailwayNetwork.mStationManager.SetPointInidcatorVisible(true);
    }

    internal override void Deactivate()
    {
        base.Deactivate();

        RouteMarkerGood.SetActive(false);
        RouteMarkerBad.SetActive(false);
        SetStartMarkerActive(false);
        // Drops any route still being built so leaving the mode does not keep a half-finished
        // route.
        mRailwayNetwork.ClearNewRoute();
        
        Game.mGameRoot.ShowInGameMessages(false);

        Game.mGameRoot.mRailwayNetwork.mStationManager.SetPointInidcatorVisible(false);
    }

    internal override void HandleEscape()
    {
        Deactivate();
    }

    internal override void HandleMouseDown()
    {
        Vector3 position;
        if (mGameRoot.GetMarkerPosition(out position))
        {
            Vector2Int markerCoord = GetGridCoord(position);

            PrevGridCoord = markerCoord;

            // Clicks off the track are ignored and do not count as points.
            if (mRailwayNetwork.mPathGrid.HasRailwayInCoord(markerCoord.x, markerCoord.y))
            {
                if (mRailwayNetwork.BuildRoutePutNextPosition(markerCoord))
                {
                    Game.mGameRoot.SetInGameMessage(    TextMessages.EditMode.MakeRoutes.Get(), 
                                                        TextMessages.EditMode.MakeRoutes_M1);
                    // The route is finished, so the stored cell is cleared and the next move
                    // always refreshes the markers.
                    PrevGridCoord = GameUtil.InvalidGridPointCoord;
                    SetStartMarkerActive(false);
                    RoutePointCount = 0;
                }
                else
                {
                    // The first point gets the start marker at its grid position and the
                    // second-stage message; later points only change the message.
                    if (RoutePointCount == 0)
                    {
                        SetStartMarkerActive(true);
                        PathGrid.Point startPoint = mRailwayNetwork.mPathGrid.GetPointOrNull(markerCoord.x, markerCoord.y);
                        if (startPoint != null)
                        {
                            RouteMarkerStart.transform.position = startPoint.GetPosition3D();
                        }
                        Game.mGameRoot.SetInGameMessage(    TextMessages.EditMode.MakeRoutes.Get(), 
                                                            TextMessages.EditMode.MakeRoutes_M2);
                    }
                    else
                    {
                        Game.mGameRoot.SetInGameMessage(    TextMessages.EditMode.MakeRoutes.Get(), 
                                                            TextMessages.EditMode.MakeRoutes_M3);
                    }

                    RoutePointCount++;
                }
            }            
        }
    }

    internal override void HandleMouseMove()
    {
        Vector3 position;
        if (mGameRoot.GetMarkerPosition(out position))
        {
            Vector2Int markerCoord = GetGridCoord(position);

            // Moves within the same snapped cell are ignored, so the route preview is only rebuilt
            // on a cell change.
            if (markerCoord == PrevGridCoord)
            {
                return;
            }

            PrevGridCoord = markerCoord;

            if (mRailwayNetwork.mPathGrid.HasRailwayInCoord(markerCoord.x, markerCoord.y))
            {
                ActivateRouteMarker(RouteMarkerGood).transform.position = mRailwayNetwork.mPathGrid.GetPoint(markerCoord.x, markerCoord.y).GetPosition3D();
                mRailwayNetwork.BuildRouteMoveNextPosition(markerCoord);
            }
            else
            {
                // Off the track, the bad marker follows the raw cursor position because there is
                // no grid point to snap to.
                ActivateRouteMarker(RouteMarkerBad).transform.position = position;
            }
        }
    }

    internal override void HandleRightMouseClick()
    {
        HandleEscape();
    }

    /// <summary>
    /// Shows the given marker, hides the other, and returns the shown one so the caller can set its
    /// position in one expression.
    /// </summary>
    GameObject ActivateRouteMarker(GameObject marker)
    {
        marker.SetActive(true);
        if (marker == RouteMarkerBad)
        {
            RouteMarkerGood.SetActive(false);
        }
        else
        {
            RouteMarkerBad.SetActive(false);
        }
        
        return marker;
    }

    Vector2Int GetGridCoord(Vector3 position)
    {
        Vector2Int markerCoord = mGameRoot.GetMarker2DPosition(position);
        // Snaps to the nearest railway point using the same lookup as route deletion, so both
        // modes pick the same cell for a cursor position.
        return mRailwayNetwork.mPathGrid.FindNearestPointOnRailway(markerCoord, position);
    }
}
