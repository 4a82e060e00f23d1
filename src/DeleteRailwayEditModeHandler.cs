/*
 * Deletes railway track in one of two sub-modes, chosen when the mouse button goes down. With Ctrl
 * held, a single track piece under the cursor is deleted. Otherwise a dragged rectangle deletes
 * every grid link, route and track piece inside it. The outer handler owns the shared cursor
 * marker and passes input to whichever nested handler is in ActiveHandler. When that handler ends,
 * through mouse up, Escape, or Ctrl being released in single mode, the outer handler takes input
 * back and restores its marker and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class DeleteRailwayEditModeHandler : EditModeHandler
{
    /// <summary>
    /// Both nested handlers are built once in the constructor and reused on every activation, so
    /// their fields keep their values between uses.
    /// </summary>
    DeleteInsideArea              DeleteAreaMode;
    DeleteSingleSample            DeleteSingleMode;

    /// <summary>
    /// Null while the outer mode handles input itself; otherwise it is DeleteAreaMode or
    /// DeleteSingleMode, and every input event goes to it first.
    /// </summary>
    EditModeHandler               ActiveHandler;

    /// <summary>
    /// This marker object is also passed to DeleteAreaMode, so both handlers switch the same object
    /// on and off.
    /// </summary>
    GameObject                    CursorMarker;

    internal DeleteRailwayEditModeHandler(GameRoot gameRoot, GameObject cursorMarker, GameObject selectionBox,
                                            RailwayNetwork railwayNetwork, RouteManager routeManager) : base(gameRoot)
    {
        DeleteAreaMode = new DeleteInsideArea(cursorMarker, selectionBox, railwayNetwork, routeManager, gameRoot);
        DeleteSingleMode = new DeleteSingleSample(gameRoot);

        CursorMarker = cursorMarker;
    }

    internal override void Activate()
    {
        // Parks the marker at GameUtil.InvalidPosition3 until the first mouse move gives it a real
        // position.
        base.Activate();

        CursorMarker.SetActive(true);
        CursorMarker.transform.position = GameUtil.InvalidPosition3;
        Game.mGameRoot.ShowInGameMessages(true);
        Game.mGameRoot.SetInGameMessage( TextMessages.EditMode.DeleteRailway.Get(),
                                        TextMessages.EditMode.DeleteRailway_M1);
    }

    internal override void Deactivate()
    {
        // Ends any nested sub-mode first so its highlights and selection box are cleared before
        // the whole mode closes.
        if (ActiveHandler != null)
        {
            ActiveHandler.Deactivate();
            ActiveHandler = null;
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailway.Get(), TextMessages.EditMode.DeleteRailway_M1);
        }

        CursorMarker.SetActive(false);
        Game.mGameRoot.ShowInGameMessages(false);

        base.Deactivate();
    }

    internal override void HandleEscape()
    {
        if (ActiveHandler != null)
        {
            // The nested handlers both deactivate themselves on Escape, so IsActive then reports
            // false and control returns here; with no sub-mode, Escape leaves the delete mode
            // entirely.
            ActiveHandler.HandleEscape();
            if (!ActiveHandler.IsActive())
            {
                ActiveHandler = null;
                CursorMarker.SetActive(true);
                CursorMarker.transform.position = GameUtil.InvalidPosition3;
                Game.mGameRoot.SetInGameMessage( TextMessages.EditMode.DeleteRailway.Get(),
                                                TextMessages.EditMode.DeleteRailway_M1);
            }
        }
        else
        {
            Deactivate();
        }
    }

    internal override void HandleMouseDown()
    {
        if (ActiveHandler != null)
        {
            ActiveHandler.HandleMouseDown();
        }
        else
        {
            CursorMarker.SetActive(false);
            // Ctrl is read at press time; single mode deletes on this same press, so
            // HandleMouseDown is forwarded straight after activation.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                ActiveHandler = DeleteSingleMode;
                ActiveHandler.Activate();
                ActiveHandler.HandleMouseDown();
            }
            else
            {
                ActiveHandler = DeleteAreaMode;
                ActiveHandler.Activate();
                // The move is sent before the press so DeleteInsideArea records the current grid
                // cell in mLastCursorPosition, which HandleMouseDown then uses as the selection
                // start.
                ActiveHandler.HandleMouseMove();
                ActiveHandler.HandleMouseDown();
            }
        }
    }

    internal override void HandleMouseUp()
    {
        if (ActiveHandler != null)
        {
            // Every click or drag ends the sub-mode on release; DeleteSingleSample uses the base
            // no-op HandleMouseUp, so for it this only deactivates.
            ActiveHandler.HandleMouseUp();
            ActiveHandler.Deactivate();
            ActiveHandler = null;
            CursorMarker.SetActive(true);
            CursorMarker.transform.position = GameUtil.InvalidPosition3;
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailway.Get(), TextMessages.EditMode.DeleteRailway_M1);
        }
    }

    internal override void HandleMouseMove()
    {
        if (ActiveHandler != null)
        {
            ActiveHandler.HandleMouseMove();

            // Releasing Ctrl during a single-sample hover drops back to the outer mode; the code
            // then falls through to the Ctrl check below, finds Ctrl up and moves the marker.
            if (ActiveHandler == DeleteSingleMode && !(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                ActiveHandler.Deactivate();
                ActiveHandler = null;
                CursorMarker.SetActive(true);
                CursorMarker.transform.position = GameUtil.InvalidPosition3;
                Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailway.Get(),
                                                TextMessages.EditMode.DeleteRailway_M1);
            }
            else
            {
                // Area mode, or single mode with Ctrl still held, keeps control of the move.
                return;
            }
        }

        // With no sub-mode active, holding Ctrl starts the single-sample hover preview before any
        // click and hides the shared marker.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            ActiveHandler = DeleteSingleMode;
            ActiveHandler.Activate();
            ActiveHandler.HandleMouseMove();
            CursorMarker.SetActive(false);
        }
        else
        {
            Vector3 position;
            if (mGameRoot.GetMarkerPosition(out position))
            {
                CursorMarker.transform.position = position;
            }
        }
    }

    internal override void HandleRightMouseClick()
    {
        HandleEscape();
    }

    /// <summary>
    /// Handles the rectangle drag: the press fixes one corner, each move updates the other corner
    /// and previews what will be deleted, and the release deletes it.
    /// </summary>
    class DeleteInsideArea : EditModeHandler
    {
        GameObject                                  CursorMarker;
        GameObject                                  SelectionBox;

        RailwayNetwork                              mRailwayNetwork;
        RouteManager                                mRouteManager;


        /// <summary>
        /// True between mouse down and mouse up; while false, HandleMouseMove only moves the cursor
        /// marker.
        /// </summary>
        bool                                        mSelectionStarted = false;
        
        /// <summary>
        /// Holds the last cursor grid cell that passed IsValidCoord, so a drag that leaves the grid
        /// keeps its last valid corner.
        /// </summary>
        Vector2Int                                  mLastCursorPosition     = Vector2Int.zero;
        Vector2Int                                  mSelectionStart         = Vector2Int.zero;
        Vector2Int                                  mSelectionEnd           = Vector2Int.zero;

        /// <summary>
        /// Track pieces currently tinted DeleteRailwayColor, kept so their color can be reset when
        /// the preview changes or the mode ends.
        /// </summary>
        List<GameObject>                            mPreviousHighlightedSamples  = new List<GameObject>();

        internal DeleteInsideArea(GameObject cursorMarker, GameObject selectionBox, 
                RailwayNetwork railwayNetwork, RouteManager routeManager, GameRoot gameRoot) : base(gameRoot)
        {
            CursorMarker = cursorMarker;
            SelectionBox = selectionBox;

            mRailwayNetwork = railwayNetwork;
            mRouteManager = routeManager;
        }

        internal override void Activate()
        {
            base.Activate();

            CursorMarker.SetActive(true);
            CursorMarker.transform.position = GameUtil.InvalidPosition3;
            Game.mGameRoot.ShowInGameMessages(true);
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailwayInArea.Get(),
                                            TextMessages.EditMode.DeleteRailwayInArea_M1);
        }

        internal override void Deactivate()
        {
            // Resets every highlighted sample to OriginalRailwayColor and hides route previews, so
            // a cancelled drag leaves no tint behind.
            base.Deactivate();

            mSelectionStarted = false;
            CursorMarker.SetActive(false);
            SelectionBox.SetActive(false);

            mRouteManager.HideAllRoutes();
            foreach(GameObject sample in mPreviousHighlightedSamples)
            {
                sample.GetComponent<Renderer>().material.color = OriginalRailwayColor;
            }
            mPreviousHighlightedSamples.Clear();
        }

        internal override void HandleEscape()
        {
            Deactivate();
        }

        internal override void HandleMouseDown()
        {
            mSelectionStarted = true;
            
            // Relies on the mouse move sent just before this press for an up-to-date
            // mLastCursorPosition.
            mSelectionStart = mLastCursorPosition;

            SelectionBox.SetActive(true);

            CursorMarker.SetActive(false);
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailwayInArea.Get(),
                                            TextMessages.EditMode.DeleteRailwayInArea_M2);
        }

        internal override void HandleMouseUp()
        {
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.DeleteRailwayInArea.Get(), 
                                            TextMessages.EditMode.DeleteRailwayInArea_M1);
            mSelectionStarted = false;
            
            // The end corner comes from the last valid cursor cell rather than from the release
            // position itself.
            mSelectionEnd = mLastCursorPosition;

            SelectionBox.SetActive(false);
            CursorMarker.SetActive(true);

            mPreviousHighlightedSamples.Clear();

            // Start equal to end is a plain click with no drag, so nothing is deleted.
            if (mSelectionStart.Equals(mSelectionEnd))
            {
                return;
            }

            // Links, routes and samples are collected before anything is removed, because routes
            // and samples are found through the points' neighbour entries, which RemoveLink
            // changes.
            List<Tuple<PathGrid.Point, PathGrid.Point>> linksUnderSelection = CollectLinksUnderSelection();

            HashSet<Route> routesInSelection = CollectRoutesBetweenPoints(linksUnderSelection);
            List<GameObject> samplesInSelection = CollectSamplesBetweenPoints(linksUnderSelection);

            // Two separate loops because removing a sample destroys some of the links in other railway samples
            // After that Neighbour to remove a link might not exist
            foreach(Tuple<PathGrid.Point, PathGrid.Point> pointPair in linksUnderSelection)
            {
                // A link appears once for each endpoint inside the rectangle that lists the other
                // as a neighbour, so the same pair can be passed in both directions.
                mRailwayNetwork.mPathGrid.RemoveLink(pointPair.First, pointPair.Second);
            }

            foreach(Route route in routesInSelection)
            {
                mRouteManager.DeleteRoute(route);
            }

            foreach(GameObject sample in samplesInSelection)
            {
                // The sample is unregistered from RailwaySampleManager before the GameObject is
                // destroyed.
                Game.mGameRoot.RailwaySampleManager.Remove(sample);
                GameObject.Destroy(sample);
            }
        }

        internal override void HandleMouseMove()
        {
            Vector3 position;
            if (mGameRoot.GetMarkerPosition(out position))
            {
                Vector2Int markerCoord = mGameRoot.GetMarker2DPosition(position);
                if (mRailwayNetwork.mPathGrid.IsValidCoord(markerCoord.x, markerCoord.y))
                {
                    mLastCursorPosition = markerCoord;
                }
                

                if (mSelectionStarted)
                {
                    // The preview is rebuilt only when the end cell changes, not on every mouse
                    // move inside one cell.
                    if (mSelectionEnd != mLastCursorPosition)
                    {
                        mSelectionEnd = mLastCursorPosition;

                        UpdateSelectionBox();

                        List<Tuple<PathGrid.Point, PathGrid.Point>> linksUnderSelection = CollectLinksUnderSelection();

                        UpdateRouteView(linksUnderSelection);
                        UpdateSampleView(linksUnderSelection);
                    }
                }
                else
                {
                    CursorMarker.transform.position = position;
                }
            }
        }

        internal override void HandleRightMouseClick()
        {
            HandleEscape();
        }

        /// <summary>
        /// Spans the box between the world positions of both corners, with a floor of 5 on each
        /// horizontal axis. Example: corners at x 0 and 12, z 3 and 5 give a scale of (12, 20, 5),
        /// because the z span of 2 is raised to 5, and the box centre is their midpoint.
        /// </summary>
        void UpdateSelectionBox()
        {
            Vector3 startPosition = mRailwayNetwork.GetVector3Coord(mSelectionStart);
            Vector3 endPosition = mRailwayNetwork.GetVector3Coord(mSelectionEnd);

            float boxScaleX = Mathf.Abs(startPosition.x - endPosition.x);
            float boxScaleZ = Mathf.Abs(startPosition.z - endPosition.z);

            boxScaleX = Mathf.Max(boxScaleX, 5.0f);
            boxScaleZ = Mathf.Max(boxScaleZ, 5.0f);

            SelectionBox.transform.position = (endPosition + startPosition) / 2;
            SelectionBox.transform.localScale = new Vector3(boxScaleX, 20, boxScaleZ);
        }

        void UpdateRouteView(List<Tuple<PathGrid.Point, PathGrid.Point>> links)
        {
            HashSet<Route> routesUnderSelection = CollectRoutesBetweenPoints(links);
            List<Route> routes = new List<Route>();
            routes.AddRange(routesUnderSelection);

            // Sorting by hash code gives an order that does not depend on the order routes were
            // added to the HashSet.
            routes.Sort( (x, y) => x.GetHashCode().CompareTo(y.GetHashCode()) );

            // Routes are hidden first so routes that have left the selection stop showing.
            mRouteManager.HideAllRoutes();
            mRouteManager.HighlightRoutes(routes);
        }

        void UpdateSampleView(List<Tuple<PathGrid.Point, PathGrid.Point>> links)
        {
            // Old highlights are reset before the list is replaced, so samples that left the
            // rectangle get their original color back.
            foreach(GameObject prevHighlighted in mPreviousHighlightedSamples)
            {
                prevHighlighted.GetComponent<Renderer>().material.color = OriginalRailwayColor;
            }
            mPreviousHighlightedSamples = CollectSamplesBetweenPoints(links);
            foreach(GameObject prevHighlighted in mPreviousHighlightedSamples)
            {
                prevHighlighted.GetComponent<Renderer>().material.color = DeleteRailwayColor;
            }
        }

        /// <summary>
        /// Scans every grid cell in the inclusive rectangle between the two corners, whichever way
        /// the drag went, and keeps only links whose other end is also inside. Example: corners
        /// (5,2) and (3,4) scan x 3..5 and y 2..4, nine cells.
        /// </summary>
        List<Tuple<PathGrid.Point, PathGrid.Point>> CollectLinksUnderSelection()
        {
            List<Tuple<PathGrid.Point, PathGrid.Point>> result = new List<Tuple<PathGrid.Point, PathGrid.Point>>();

            Vector2Int smallerCoords = new Vector2Int(Mathf.Min(mSelectionStart.x, mSelectionEnd.x), Mathf.Min(mSelectionStart.y, mSelectionEnd.y));
            Vector2Int biggerCoords = new Vector2Int(Mathf.Max(mSelectionStart.x, mSelectionEnd.x), Mathf.Max(mSelectionStart.y, mSelectionEnd.y));

            for (int i = smallerCoords.x; i <= biggerCoords.x; i++)
            {
                for (int j = smallerCoords.y; j <= biggerCoords.y; j++)
                {
                    PathGrid.Point selectPoint = mRailwayNetwork.mPathGrid.GetPoint(i, j);
                    // Cells without track have no links to collect.
                    if (!selectPoint.HasNeighbours())
                    {
                        continue;
                    }

                    foreach(PathGrid.Point.Neighbour neighbour in selectPoint.Neighbours)
                    {
                        if (neighbour.point.X >= smallerCoords.x && neighbour.point.X <= biggerCoords.x &&
                            neighbour.point.Y >= smallerCoords.y && neighbour.point.Y <= biggerCoords.y)
                        {
                            result.Add(Tuple.New(selectPoint, neighbour.point));
                        }
                    }
                }
            }

            return result;
        }

        HashSet<Route> CollectRoutesBetweenPoints(List<Tuple<PathGrid.Point, PathGrid.Point>> links)
        {
            // The buffer is cleared after each pair so routes are only merged into result once per
            // pair; both directions are queried because a route may be stored on either endpoint.
            HashSet<Route> collectBuffer = new HashSet<Route>();
            HashSet<Route> result = new HashSet<Route>();
            foreach(Tuple<PathGrid.Point, PathGrid.Point> pointPair in links)
            {
                pointPair.First.GetRoutes(pointPair.Second, collectBuffer);
                pointPair.Second.GetRoutes(pointPair.First, collectBuffer);
                result.UnionWith(collectBuffer);
                collectBuffer.Clear();
            }

            return result;
        }

        List<GameObject> CollectSamplesBetweenPoints(List<Tuple<PathGrid.Point, PathGrid.Point>> links)
        {
            List<GameObject> result = new List<GameObject>();
            foreach(Tuple<PathGrid.Point, PathGrid.Point> pointPair in links)
            {
                // Only links that still exist on the first point produce a sample, so GetNeighbour
                // is never asked for a missing neighbour.
                if (pointPair.First.HasNeighbour(pointPair.Second))
                {
                    result.Add(pointPair.First.GetNeighbour(pointPair.Second).sample);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Handles the Ctrl-held mode: it tints the track piece under the cursor, previews its routes,
    /// and on click deletes that piece together with its link and routes.
    /// </summary>
    class DeleteSingleSample : EditModeHandler
    {
        /// <summary>
        /// The one sample currently tinted for deletion, or null when the cursor is over no track.
        /// </summary>
        GameObject PreviousSample;

        internal DeleteSingleSample(GameRoot gameRoot) : base(gameRoot)
        {
        }
    
        internal override void Activate()
        {
            base.Activate();

            Game.mGameRoot.ShowInGameMessages(true);
            Game.mGameRoot.SetInGameMessage(    TextMessages.EditMode.DeleteRailwaySingle.Get(),
                                                TextMessages.EditMode.DeleteRailwaySingle_M1);
        }

        internal override void Deactivate()
        {
            base.Deactivate();

            // Clears the hover preview so no route or red tint stays after the sub-mode ends.
            mGameRoot.mRouteManager.HideAllRoutes();
            if (PreviousSample != null)
            {
                PreviousSample.GetComponent<Renderer>().material.color = OriginalRailwayColor;
                PreviousSample = null;
            }
        }

        internal override void HandleEscape()
        {
            Deactivate();
        }

        internal override void HandleMouseDown()
        {
            // The sample and its routes are refreshed from the current cursor before deleting, so
            // the click acts on what is under the cursor now.
            UpdateSampleUnderCursor();
            UpdateRoutesUnderCursor();
            DestoryPreviousSample();
        }

        internal override void HandleMouseMove()
        {
            UpdateSampleUnderCursor();
            UpdateRoutesUnderCursor();
        }

        internal override void HandleRightMouseClick()
        {
            HandleEscape();
        }

        void UpdateSampleUnderCursor()
        {
            GameObject sample;
            if (mGameRoot.GetRailwaySampleUnderCursor(out sample))
            {
                // Resets the old piece only when a different one is now under the cursor, so
                // staying on one piece does not reset and re-tint it.
                if (PreviousSample != sample && PreviousSample != null)
                {
                    PreviousSample.GetComponent<Renderer>().material.color = OriginalRailwayColor;
                }
                PreviousSample = sample;
                PreviousSample.GetComponent<Renderer>().material.color = DeleteRailwayColor;
            }
            else if (PreviousSample != null)
            {
                PreviousSample.GetComponent<Renderer>().material.color = OriginalRailwayColor;
                PreviousSample = null;
            }
        }

        void UpdateRoutesUnderCursor()
        {
            mGameRoot.mRouteManager.HideAllRoutes();
            // With no sample under the cursor, routes stay hidden.
            if (PreviousSample == null)
            {
                return;
            }
            
            Vector3 position;
            if (mGameRoot.GetMarkerPosition(out position))
            {
                Vector2Int markerCoord = mGameRoot.GetMarker2DPosition(position);

                // A sample is only a GameObject, so its two grid endpoints are looked up near the
                // cursor before its routes can be read.
                Tuple<PathGrid.Point, PathGrid.Point> points = GetPointsForSample(markerCoord, PreviousSample);
                if (points.First != null)
                {
                    HashSet<Route> routesInRange = new HashSet<Route>();

                    points.First.GetRoutes(points.Second, routesInRange);
                    points.Second.GetRoutes(points.First, routesInRange);

                    List<Route> routes = new List<Route>();
                    routes.AddRange(routesInRange);

                    routes.Sort( (x, y) => x.GetHashCode().CompareTo(y.GetHashCode()) );
                    
                    mGameRoot.mRouteManager.HighlightRoutes(routes);
                }
            }
        }

        void DestoryPreviousSample()
        {
            if (PreviousSample == null)
            {
                return;
            }

            Vector3 position;
            if (mGameRoot.GetMarkerPosition(out position))
            {
                Vector2Int markerCoord = mGameRoot.GetMarker2DPosition(position);

                Tuple<PathGrid.Point, PathGrid.Point> points = GetPointsForSample(markerCoord, PreviousSample);
                // If the lookup failed, nothing is deleted and the sample stays highlighted.
                if (points.First != null)
                {
                    HashSet<Route> routesInRange = new HashSet<Route>();

                    points.First.GetRoutes(points.Second, routesInRange);
                    points.Second.GetRoutes(points.First, routesInRange);

                    // Routes over the link are deleted before the link itself is removed, while
                    // GetRoutes can still find them through the two points.
                    foreach(Route route in routesInRange)
                    {
                        mGameRoot.mRouteManager.DeleteRoute(route);
                    }

                    mGameRoot.mRailwayNetwork.mPathGrid.RemoveLink(points.First, points.Second);
                    Game.mGameRoot.RailwaySampleManager.Remove(PreviousSample);
                    GameObject.Destroy(PreviousSample);
                    PreviousSample = null;
                }
            }
        }

        /// <summary>
        /// Searches an 8 by 8 block of cells around the cursor for a point with a neighbour entry
        /// that refers to this sample. Example: coord (10,10) scans x and y from 6 to 13, since the
        /// upper bound is exclusive; the first match is returned as (point, neighbour point).
        /// </summary>
        Tuple<PathGrid.Point, PathGrid.Point> GetPointsForSample(Vector2Int coord, GameObject sample)
        {
            int areaSize = 4;
            for (int i = coord.x - areaSize; i < coord.x + areaSize; i++)
            {
                for (int j = coord.y - areaSize; j < coord.y + areaSize; j++)
                {
                    PathGrid.Point gridPoint = mGameRoot.mRailwayNetwork.mPathGrid.GetPointOrNull(i, j);
                    if (gridPoint != null && gridPoint.HasNeighbours())
                    {
                        foreach(PathGrid.Point.Neighbour neighbour in gridPoint.Neighbours)
                        {
                            if (neighbour.sample == sample)
                            {
                                return Tuple.New(gridPoint, neighbour.point);
                            }
                        }
                    }
                }
            }
            Debug.LogError("Failed to find grid points for railway sample, startCoord = " + coord + ", areaSize = "  + areaSize);
            // Both items are null on failure; callers check First before using the pair.
            return Tuple.New<PathGrid.Point, PathGrid.Point>(null, null);
        }
    }

    /// <summary>
    /// Shared by both nested handlers, so the color a highlight is reset to matches in both modes.
    /// </summary>
    static Color OriginalRailwayColor = Color.white;
    static Color DeleteRailwayColor = Color.red;
}
