/*
 * Runs railway building as a two-state loop held in Started. Idle, the cursor marker follows the
 * pointer; a click on a valid position pins the start and finish markers there and opens a price
 * indicator. Started, each mouse move snaps the pointer to an allowed finish cell and previews
 * that path with its price and affordability; a click builds it and chains the next segment from
 * its end. Escape or right click cancels an open segment first and leaves the mode only when none
 * is open.
 */
using UnityEngine;

class BuildRailwayEditModeHandler : EditModeHandler
{
    /// <summary>
    /// Chooses the branch of every mouse and escape handler; true from the click that fixes a start
    /// until a cancel, a deactivation or a build that ends on existing railway.
    /// </summary>
    private bool Started = false;
    private GameObject StartMarker;
    private GameObject FinishMarker;
    private GameObject CursorMarker;
    private RailwayBuilderFinishMarkerController FinishMarkerContorller;

    private RailwayNetwork mRailwayNetwork;

    internal BuildRailwayEditModeHandler(GameRoot gameRoot, GameObject startMarker, GameObject finishMarker, GameObject cursorMarker, RailwayNetwork railwayNetwork)
        : base(gameRoot)
    {
        StartMarker = startMarker;
        FinishMarker = finishMarker;
        CursorMarker = cursorMarker;
        mRailwayNetwork = railwayNetwork;
        // Looked up once, so the finish marker must carry this component when the handler is
        // built.
        FinishMarkerContorller = FinishMarker.GetComponent<RailwayBuilderFinishMarkerController>();
    }

    internal override void Activate()
    {
        base.Activate();
        CursorMarker.SetActive(true);
        // Parked at an invalid position until the next mouse move puts it under the pointer.
        CursorMarker.transform.position = GameUtil.InvalidPosition3;
        Started = false;
        Game.mGameRoot.ShowInGameMessages(true);
        Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.BuildRailway.Get(), TextMessages.EditMode.BuildRailway_M1);
        Game.mGameRoot.mRailwayNetwork.mStationManager.SetPointInidcatorVisible(true);
    }

    internal override void Deactivate()
    {
        base.Deactivate();
        CursorMarker.SetActive(false);
        StartMarker.SetActive(false);
        FinishMarker.SetActive(false);
        mRailwayNetwork.ClearNewPath();
        Started = false;
        Game.mGameRoot.ShowInGameMessages(false);
        Game.mGameRoot.mRailwayNetwork.mStationManager.SetPointInidcatorVisible(false);
    }

    internal override void HandleEscape()
    {
        if (Started)
        {
            StopSegmentBuilding();
        }
        else
        {
            Deactivate();
        }
    }

    private void StopSegmentBuilding()
    {
        StartMarker.SetActive(false);
        FinishMarker.SetActive(false);
        mRailwayNetwork.ClearNewPath();
        CursorMarker.SetActive(true);
        CursorMarker.transform.position = GameUtil.InvalidPosition3;
        Started = false;
        Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.BuildRailway.Get(), TextMessages.EditMode.BuildRailway_M1);
    }

    internal override void HandleMouseDown()
    {
        if (!Started)
        {
            Vector3 startPosition;
            // A click where no marker position is found does nothing.
            if (mGameRoot.GetMarkerPosition(out startPosition))
            {
                Started = true;
                StartMarker.SetActive(true);
                FinishMarker.SetActive(true);
                CursorMarker.SetActive(false);

                StartMarker.transform.position = startPosition;
                // Finish starts on the start point with the indicator at 0, so the preview begins
                // from a zero-length segment.
                FinishMarker.transform.position = startPosition;
                FinishMarkerContorller.CreateNewInidcator();
                FinishMarkerContorller.SetInidcatorValue(0);
                Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.BuildRailway.Get(), TextMessages.EditMode.BuildRailway_M2);
            }
        }
        else
        {
            Vector3 finishPosition;
            if (mGameRoot.GetMarkerPosition(out finishPosition))
            {
                Vector2Int intStartPosition = mGameRoot.GetMarker2DPosition(StartMarker.transform.position);
                // Snapping is redone from the click position, so the built segment is the one a
                // mouse move here would preview.
                Vector2Int intFinishPosition = GetValidFinishMarkerPosition(intStartPosition, mGameRoot.GetMarker2DPosition(finishPosition));
                // Read before BuildNewPath, so it reflects only railway already present at the
                // finish cell.
                bool isUnderPass = mRailwayNetwork.mPathGrid.HasRailwayInCoord(intFinishPosition.x, intFinishPosition.y);
                int price = 0;
                bool built = mRailwayNetwork.BuildNewPath(intStartPosition, intFinishPosition, out price);
                // Moves even when building fails, leaving the segment open for another click.
                FinishMarker.transform.position = mGameRoot.GetPointCoord3D(intFinishPosition);
                if (built)
                {
                    // On success the end becomes the next start, so successive clicks lay a
                    // continuous chain.
                    StartMarker.transform.position = FinishMarker.transform.position;
                    FinishMarkerContorller.SetInidcatorValue(price);
                    FinishMarkerContorller.SetPriceAffordable(true);
                    FinishMarkerContorller.ReleaseInidicator();

                    // Ending on existing railway closes the chain and returns to the idle state
                    // instead of opening another segment.
                    if (isUnderPass)
                    {
                        CursorMarker.SetActive(true);
                        StartMarker.SetActive(false);
                        FinishMarker.SetActive(false);
                        Started = false;
                        Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.BuildRailway.Get(), TextMessages.EditMode.BuildRailway_M1);
                    }
                    else
                    {
                        FinishMarkerContorller.CreateNewInidcator();
                        FinishMarkerContorller.SetInidcatorValue(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Snaps a raw finish cell by its offset from the start. Offsets (1,1), (1,2) and (2,1) become
    /// the diagonal (2,2); (1,3) becomes (1,4) and (3,1) becomes (4,1), each keeping its signs.
    /// Other offsets pass through unchanged. Start (5,5) with pointer (6,7) gives (7,7), and
    /// pointer (4,8) gives (4,9).
    /// </summary>
    private Vector2Int GetValidFinishMarkerPosition(Vector2Int startPosition, Vector2Int finishOriginalPosition)
    {
        int distanceX = finishOriginalPosition.x - startPosition.x;
        int distanceY = finishOriginalPosition.y - startPosition.y;
        int absDistanceX = Mathf.Abs(distanceX);
        int absDistanceY = Mathf.Abs(distanceY);
        // A zero distance yields -1, but signs are used only where both distances are nonzero.
        int signX = distanceX > 0 ? 1 : -1;
        int signY = distanceY > 0 ? 1 : -1;

        if ((absDistanceX == 1 && absDistanceY == 1)
            || (absDistanceX == 1 && absDistanceY == 2)
            || (absDistanceX == 2 && absDistanceY == 1)) // X == 2 && Y == 2 is valid case
        {
            return mRailwayNetwork.mPathGrid.MakeValidCoord(startPosition.x + signX * 2, startPosition.y + signY * 2);
        }
        else if ((absDistanceX == 1 && absDistanceY == 3)
            || (absDistanceX == 3 && absDistanceY == 1))
        {
            if (absDistanceX == 1)
            {
                return mRailwayNetwork.mPathGrid.MakeValidCoord(startPosition.x + signX, startPosition.y + signY * 4);
            }
            else if (absDistanceY == 1)
            {
                return mRailwayNetwork.mPathGrid.MakeValidCoord(startPosition.x + signX * 4, startPosition.y + signY);
            }
        }

        return finishOriginalPosition;       
    }

    internal override void HandleMouseMove()
    {
        Vector3 markerPosition;
        if (mGameRoot.GetMarkerPosition(out markerPosition))
        {
            if (Started)
            {
                Vector2Int intStartPosition = mGameRoot.GetMarker2DPosition(StartMarker.transform.position);
                Vector2Int intFinishPosition = GetValidFinishMarkerPosition(intStartPosition, mGameRoot.GetMarker2DPosition(markerPosition));
                // The previewed price is marked affordable or not by whether Game.Statistics can
                // spend it now.
                int price = mRailwayNetwork.ShowNewPath(intStartPosition, intFinishPosition);
                FinishMarker.transform.position = mGameRoot.GetPointCoord3D(intFinishPosition);
                FinishMarkerContorller.SetInidcatorValue(price);

                if (Game.Statistics.CanSpendMoney(price))
                {
                    FinishMarkerContorller.SetPriceAffordable(true);
                }
                else
                {
                    FinishMarkerContorller.SetPriceAffordable(false);
                }
            }
            else
            {
                CursorMarker.transform.position = markerPosition;
            }
        }
    }

    internal override void HandleRightMouseClick()
    {
        HandleEscape();
        
    }
}
