/*
 * Runs the train editor as a mode that keeps a table of sub-modes keyed by string and passes
 * escape, mouse and right-click events to whichever one is current. After each passed event, a
 * sub-mode that has deactivated itself is replaced by the "None" entry, which is null. With no
 * sub-mode active, clicking a wagon detaches it and starts a wagon drag, Ctrl-clicking starts
 * dragging its whole train, and moving the mouse highlights the route of the train under the
 * cursor. The wagon-placing sub-modes snap a held wagon to the nearest route, test it against
 * trains there and tint it green or red before committing. The train-placing sub-modes carry a
 * train on a private straight route until it sits over a real one. Public entry points store a
 * prefab or train on a sub-mode before switching to it, because that sub-mode's Activate reads
 * those fields.
 */
using System.Collections.Generic;
using UnityEngine;

class TrainEditorEditModeHandler : EditModeHandler
{
      /// <summary>
      /// Shared base for modes that hold one wagon at a time, obtained from CreateNewWagon. While
      /// the mouse moves, the wagon is either tentatively inserted into a train (mEditedTrain) or
      /// left on a route (mRoute, mRoutePosition) as the seed of a new train. ApplyChanges commits
      /// whichever of the two is set.
      /// </summary>
      private abstract class PlaceLocomotiveOrWagonEditModeHandler : EditModeHandler
      {
            protected TrainManager mTrainManager;
            protected RailwayNetwork mRailwayNetwork;
            protected RouteManager mRouteManager;

            /// <summary>
            /// Material the held wagon had when it was created. ResetPreviouseEditedTrain restores
            /// it after TryInsertIntoTrain has given the wagon a train's preferred material.
            /// </summary>
            Material mOriginalMaterial;

            protected Train.Wagon mWagon { get; private set; }

            Train mEditedTrain;
            /// <summary>
            /// Position of mEditedTrain recorded when that train was chosen, so that
            /// ResetPreviouseEditedTrain can put the train back after a tentative insert.
            /// </summary>
            float mOriginalPosition;

            Route mRoute;
            /// <summary>
            /// Distance along mRoute of the point nearest the cursor, as returned by
            /// GetNearestRoutes. It marks the cursor, not the start of the wagon.
            /// </summary>
            float mRoutePosition;

            internal PlaceLocomotiveOrWagonEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot)
            {
                  mTrainManager = trainManager;
                  mRailwayNetwork = railwayNetwork;
                  mRouteManager = routeManager;
            }

            /// <summary>
            /// CreateNewWagon may return null, as the drag handler does when it has no wagon to
            /// give. In that case mOriginalMaterial is left as it was.
            /// </summary>
            internal override void Activate()
            {
                  base.Activate();
                  mWagon = CreateNewWagon();
                  if (mWagon != null)
                  {
                        mOriginalMaterial = mWagon.mOriginalMaterial;
                  }
            }
            /// <summary>
            /// The edited train is reset before the wagon is destroyed, because the reset still
            /// uses mWagon to restore its colour and material. Only a wagon that was never placed
            /// is destroyed here, since a successful placement has already swapped mWagon for a new
            /// wagon or for null.
            /// </summary>
            internal override void Deactivate()
            {
                  base.Deactivate();
                  ResetPreviouseEditedTrain();
                  mRoute = null;
                  if (mWagon != null)
                  {
                        mTrainManager.DestroyWagon(mWagon);
                        mWagon = null;
                        mOriginalMaterial = null;
                  }
                  // Hides the train info panel that TryInsertIntoTrain shows when a wagon first
                  // enters a train.
                  Game.mGameRoot.EditedTrainInfoPanelController.gameObject.SetActive(false);
            }

            internal override void HandleEscape()
            {
                  Deactivate();
            }

            /// <summary>
            /// The train that received the wagon is ignored here; only the drag handler's
            /// HandleMouseUp uses it.
            /// </summary>
            internal override void HandleMouseDown()
            {
                  Train editedTrain;
                  ApplyChanges(out editedTrain);
            }
            internal override void HandleMouseMove()
            {
                  MoveWagon();
            }

            /// <summary>
            /// Commits the preview in one of three ways. If the wagon is tentatively in a train,
            /// that train is bought into and applied. Otherwise, if the wagon sits on a route, a
            /// new train is created from it. Otherwise nothing happens. editedTrain is null when
            /// the purchase fails or there is no target; when CreateTrain itself fails, editedTrain
            /// holds whatever CreateTrain wrote.
            /// </summary>
            protected void ApplyChanges(out Train editedTrain)
            {
                  if (mEditedTrain != null)
                  {
                        // If BoughtOrBuy refuses, the tentative insert stays as it is and the
                        // wagon stays held, so the user can move on or try again.
                        if (mWagon.BoughtOrBuy())
                        {
                              editedTrain = mEditedTrain;
                              // Apply makes the insert permanent. mEditedTrain is then cleared so
                              // that a later reset does not undo the committed train.
                              mEditedTrain.GetEditableTrain().Apply();
                              mEditedTrain = null;
                              // The green preview tint is replaced by white once the wagon is part
                              // of a real train.
                              mWagon.mObject.GetComponent<Renderer>().material.color = Color.white;
                              // A fresh wagon is created so the user can keep placing. A null
                              // result, as the drag handler gives after its one wagon, ends the
                              // mode through Deactivate. mWagon is already null by then, so the
                              // placed wagon is not destroyed.
                              mWagon = CreateNewWagon();
                              if (mWagon == null)
                              {
                                    Deactivate();
                              }
                              else
                              {
                                    mOriginalMaterial = mWagon.mOriginalMaterial;
                              }
                        }
                        else
                        {
                              editedTrain = null;
                        }
                  }
                  else if (mRoute != null)
                  {
                        if (mWagon.BoughtOrBuy())
                        {
                              // The new train is created at the cursor distance, passed through
                              // the route's GetValidPosition. If CreateTrain fails, nothing is
                              // cleared and the same wagon stays held.
                              if (mTrainManager.CreateTrain(mWagon, mRoute, mRoute.GetValidPosition(mRoutePosition), out editedTrain))
                              {
                                    // With mRoute cleared, a second click before the next mouse
                                    // move takes the empty branch instead of creating another
                                    // train from the freshly created wagon.
                                    mRoute = null;

                                    mWagon.mObject.GetComponent<Renderer>().material.color = Color.white;
                                    mWagon = CreateNewWagon();
                                    if (mWagon == null)
                                    {
                                          Deactivate();
                                    }
                                    else
                                    {
                                          mOriginalMaterial = mWagon.mOriginalMaterial;
                                    }
                              }
                        }
                        else
                        {
                              editedTrain = null;
                        }
                  }
                  else
                  {
                        editedTrain = null;
                  }
            }

            /// <summary>
            /// Runs on each mouse move. The wagon is first put at the raw cursor point, then routes
            /// near the cursor are gathered, a route is chosen, and the wagon is placed on it and
            /// checked against the trains there. Each way of failing clears the tentative insert,
            /// so a stale preview never stays behind.
            /// </summary>
            protected void MoveWagon()
            {
                  Vector3 position;
                  if (mGameRoot.GetCursorPosition(out position))
                  {
                        mWagon.SetPosition(position);
                        // The rotation is reset so a wagon lifted off a route does not keep that
                        // route's heading while it floats at the cursor.
                        mWagon.ResetRotation();
                        // Routes that carry a train near the cursor are preferred over empty ones,
                        // so the wagon snaps to a train for coupling even when an empty track lies
                        // just as close. Empty nearby routes are used only when no occupied route
                        // is found.
                        HashSet<Route> routesWithTrain = mRailwayNetwork.mPathGrid.CollectRoutesWithTrainNearCoord(mGameRoot.GetMarker2DPosition(position));
                        HashSet<Route> routesNearCursor = routesWithTrain.Count > 0 ? routesWithTrain : mRailwayNetwork.mPathGrid.CollectRoutesNearCoord(mGameRoot.GetMarker2DPosition(position));
                        if (routesNearCursor.Count > 0)
                        {
                              List<Route> closestRoutes;
                              List<float> routeDistances;
                              List<Vector3> locations;
                              // Only a positive count from GetNearestRoutes counts as a hit. A
                              // count of zero falls to the branch that drops the route and resets
                              // the edited train.
                              if (Route.GetNearestRoutes(routesNearCursor, position, 10f,
                                    out closestRoutes, out routeDistances, out locations) > 0)
                              {
                                    if (closestRoutes.Count == 1)
                                    {
                                          mGameRoot.ShowRouteSelectPanel(false);
                                          mRoute = closestRoutes[0];
                                          mRoutePosition = routeDistances[0];
                                    }
                                    else
                                    {
                                          // With several candidates, the route select panel
                                          // decides. The selected index is used to index
                                          // routeDistances, so it must refer to the same list that
                                          // was just passed to UpdateRouteSelectPanel.
                                          mGameRoot.ShowRouteSelectPanel(true);
                                          mGameRoot.UpdateRouteSelectPanel(closestRoutes.GetEnumerator());
                                          mRoute = mGameRoot.GetSelectedRoute();
                                          mRoutePosition = routeDistances[mGameRoot.GetSelectedRouteIndex()];
                                    }
                                    // The route position is the cursor point, and the wagon is
                                    // offset by half its length so its middle sits under the
                                    // cursor. For a wagon of length 12 at route distance 40, the
                                    // wagon starts at 34.
                                    mWagon.SetPosition(mRoute, mRoutePosition - (mWagon.mLength / 2));
                                    // TryInsertIntoTrain reads mRoute and mRoutePosition, so it
                                    // has to run after both are set above.
                                    TryInsertIntoTrain();
                                    // All routes are hidden first so that only the chosen route
                                    // remains highlighted.
                                    mRouteManager.HideAllRoutes();
                                    mRouteManager.HighlightRoute(mRoute);
                              }
                              else
                              {
                                    // Clearing mRoute makes a click in this state do nothing,
                                    // because ApplyChanges takes its last branch.
                                    mRoute = null;
                                    ResetPreviouseEditedTrain();
                              }
                        }
                        else
                        {
                              mRoute = null;
                              ResetPreviouseEditedTrain();
                        }
                  }
                  else
                  {
                        // Only the tentative insert and the highlights are reset here; mRoute
                        // keeps its last value.
                        ResetPreviouseEditedTrain();
                  }
            }

            /// <summary>
            /// Finds a train on mRoute whose span contains the cursor distance and that accepts the
            /// wagon there. It tries each train as it stands, then once more with the train shifted
            /// back by one wagon length, and the first train that accepts wins. It then switches
            /// the tentative insert to that train, or, if none accepted, tints the wagon for
            /// new-train creation and shows the reason for refusal.
            /// </summary>
            private void TryInsertIntoTrain()
            {
                  // Holds the refusal reason reported to the user. Only a first-try result other
                  // than WagonOutsideTrain is stored, and the shifted retry's refusal is never
                  // stored, so a later train can overwrite an earlier reason.
                  Train.EditableTrain.CheckInsertResult checkResult = Train.EditableTrain.CheckInsertResult.Unknown;
                  float extraPositionChange = 0f;
                  Train insertIntoTrain = null;
                  List<Train> trains = mTrainManager.CollectTrainsOnRoute(mRoute);
                  foreach (Train train in trains)
                  {
                        if (train.GetRoute().IsPositionInsideInterval(mRoutePosition, train.GetEditableTrain().GetPosition(), train.GetTrainLength()))
                        {
                              if (train.GetEditableTrain().CanInsertWagon(mWagon, mRoutePosition, out Train.EditableTrain.CheckInsertResult tempCheckResult))
                              {
                                    insertIntoTrain = train;
                                    checkResult = tempCheckResult;
                                    break;
                              }

                              float originalPosition = train.GetEditableTrain().GetPosition();
                              // Trial shift, run through GetValidPosition. For example, a train at
                              // 100 with a wagon of length 12 is tried at 88, and its insertion is
                              // then checked at the cursor distance. The train's position is
                              // restored on both outcomes before the loop goes on.
                              train.GetEditableTrain().SetPosition(train.GetRoute().GetValidPosition(originalPosition - mWagon.mLength));
                              if (train.GetEditableTrain().CanInsertWagon(mWagon, train.GetRoute().GetValidPosition(mRoutePosition), out Train.EditableTrain.CheckInsertResult tempCheckResult2))
                              {
                                    insertIntoTrain = train;
                                    checkResult = tempCheckResult2;
                                    // The wagon length is remembered, so the later shift in
                                    // TryInsertIntoTrain moves the train as far as the trial shift
                                    // did.
                                    extraPositionChange = mWagon.mLength;
                                    // The trial shift is undone at once. The real shift is applied
                                    // in the insert branch below, after any previous edited train
                                    // has been reset.
                                    train.GetEditableTrain().SetPosition(originalPosition);
                                    break;
                              }
                              train.GetEditableTrain().SetPosition(originalPosition);
                              if (tempCheckResult != Train.EditableTrain.CheckInsertResult.WagonOutsideTrain)
                              {
                                    checkResult = tempCheckResult;
                              }
                        }
                  }
                  // When the target train changes, including to or from null, the previous train
                  // is restored first. The new train's position is recorded before any shift, so
                  // that a reset can return to it.
                  if (insertIntoTrain != mEditedTrain)
                  {
                        ResetPreviouseEditedTrain();
                        mEditedTrain = insertIntoTrain;
                        if (mEditedTrain != null)
                        {
                              mOriginalPosition = mEditedTrain.GetEditableTrain().GetPosition();
                        }
                  }
                  if (mEditedTrain == null)
                  {
                        // No train accepted the wagon. It turns green if it could start a new
                        // train on its own at the cursor distance; otherwise it turns red, with a
                        // message chosen from checkResult. Unknown and WagonOutsideTrain fall
                        // through to the single-wagon-train message.
                        if (Train.CanCreateTrain(mWagon, mRoute, mRoute.GetValidPosition(mRoutePosition)))
                        {
                              mWagon.mObject.GetComponent<Renderer>().material.color = Color.green;
                              Game.mGameRoot.HideInGameInfoMessage();
                        }
                        else
                        {
                              mWagon.mObject.GetComponent<Renderer>().material.color = Color.red;
                              // For a locomotive the text always concerns a civic locomotive; for
                              // other wagons the civic or cargo variant follows the wagon's cargo
                              // train type.
                              if (checkResult == Train.EditableTrain.CheckInsertResult.WrongWagonType)
                              {
                                    if (mWagon.IsLocomotive())
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.WrongWagonTypeCivicLocomotiveToCargoTrain.Get());
                                    }
                                    else if (mWagon.CargoType.TrainType == Train.Type.Civic)
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.WrongWagonTypeCivicWagonToCargoTrain.Get());
                                    }
                                    else
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.WrongWagonTypeCargoWagonToCivicTrain.Get());
                                    }
                              }
                              else if (checkResult == Train.EditableTrain.CheckInsertResult.CantInterlock)
                              {
                                    Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantInterlock.Get());
                              }
                              else if (checkResult == Train.EditableTrain.CheckInsertResult.AnotherTrainBlocks)
                              {
                                    if (mWagon.IsLocomotive())
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantInsertLocomotiveAnotherTrainBlocks.Get());
                                    }
                                    else
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantInsertWagonAnotherTrainBlocks.Get());
                                    }
                              }
                              else if (checkResult == Train.EditableTrain.CheckInsertResult.WrongWagonLocoTrainPosition)
                              {
                                    if (mWagon.IsLocomotive())
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.LocomotiveCanBeInsertedInfront.Get());
                                    }
                                    else
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.WagonsCanBeInsertedBehind.Get());
                                    }
                              }
                              else
                              {
                                    Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantCreateSingleWagonTrain.Get());
                              }
                        }
                  }
                  else
                  {
                        // The wagon is not yet in this train only on the first move onto it. On
                        // later moves into the same train, InsertWagon just repositions the wagon,
                        // and the info panel and material are left alone.
                        bool newTrain = !mEditedTrain.HasWagon(mWagon);
                        if (newTrain)
                        {
                              // TrainInfoCurrent is filled before the insert and TrainInfoNew
                              // after it, so the panel shows the train without and with the new
                              // wagon.
                              mEditedTrain.GetEditableTrain().FillInfo(Game.mGameRoot.EditedTrainInfoPanelController.TrainInfoCurrent);
                              // The train's preferred material replaces the wagon's own only while
                              // the wagon is in that train. ResetPreviouseEditedTrain puts
                              // mOriginalMaterial back.
                              Material material = mEditedTrain.GetPreferedMaterial();
                              if (material != null)
                              {
                                    mWagon.SetMaterial(material);
                              }
                        }
                        if (extraPositionChange == 0)
                        {
                              mWagon.mObject.GetComponent<Renderer>().material.color = Color.green;
                              mEditedTrain.GetEditableTrain().InsertWagon(mWagon, mRoutePosition);
                              Game.mGameRoot.HideInGameInfoMessage();
                        }
                        else
                        {
                              // Applies the shift found by the trial above, then re-records
                              // mOriginalPosition. From here on, a reset restores the shifted
                              // position.
                              mEditedTrain.GetEditableTrain().SetPosition(mEditedTrain.GetRoute().GetValidPosition(mEditedTrain.GetEditableTrain().GetPosition() - extraPositionChange));
                              mOriginalPosition = mEditedTrain.GetEditableTrain().GetPosition();
                              mWagon.mObject.GetComponent<Renderer>().material.color = Color.green;
                              mEditedTrain.GetEditableTrain().InsertWagon(mWagon, mRoutePosition);
                              Game.mGameRoot.HideInGameInfoMessage();
                        }
                        if (newTrain)
                        {
                              mEditedTrain.GetEditableTrain().FillInfo(Game.mGameRoot.EditedTrainInfoPanelController.TrainInfoNew);
                              Game.mGameRoot.EditedTrainInfoPanelController.gameObject.SetActive(true);
                              Game.mGameRoot.EditedTrainInfoPanelController.UpdateView();
                        }
                  }
            }

            /// <summary>
            /// Undoes the preview. It returns the edited train to its recorded position, removes
            /// the tentative insert with Reset and gives the held wagon back its original material.
            /// It also hides the route select panel, all route highlights and the train info panel.
            /// It does nothing to a train when mEditedTrain is null, and it may be called
            /// repeatedly.
            /// </summary>
            private void ResetPreviouseEditedTrain()
            {
                  mGameRoot.ShowRouteSelectPanel(false);
                  mRouteManager.HideAllRoutes();
                  if (mEditedTrain != null)
                  {
                        mEditedTrain.GetEditableTrain().SetPosition(mOriginalPosition);
                        mEditedTrain.GetEditableTrain().Reset();
                        mEditedTrain = null;
                        mWagon.mObject.GetComponent<Renderer>().material.color = Color.green;
                  }
                  if (mWagon != null && mOriginalMaterial != null)
                  {
                        mWagon.SetMaterial(mOriginalMaterial);
                  }
                  Game.mGameRoot.EditedTrainInfoPanelController.gameObject.SetActive(false);
            }

            /// <summary>
            /// Returns the next wagon to hold, or null to make ApplyChanges end the mode after a
            /// placement.
            /// </summary>
            internal abstract Train.Wagon CreateNewWagon();
      }

      /// <summary>
      /// Places new wagons built from WagonPrefab, which must be set before Activate;
      /// HandleAddWagon does this. The mode stays active after each placement, so several wagons
      /// can be placed in a row.
      /// </summary>
      private class PlaceWagonEditModeHandler : PlaceLocomotiveOrWagonEditModeHandler
      {
            internal GameObject WagonPrefab;

            internal PlaceWagonEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot,
                   trainManager,
                   railwayNetwork,
                   routeManager)
            {
            }

            internal override void Activate()
            {
                  base.Activate();
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_PlaceWagon_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
            }

            internal override void HandleRightMouseClick()
            {
                  HandleEscape();
            }

            internal override Train.Wagon CreateNewWagon()
            {
                  Train.Wagon wagon = mTrainManager.CreateWagon(WagonPrefab);
                  // The new wagon is parked at GameUtil.InvalidPosition3 until the first mouse
                  // move places it at the cursor.
                  wagon.mObject.transform.position = GameUtil.InvalidPosition3;
                  // New wagons take the colour panel's material for new trains, which becomes
                  // mOriginalMaterial in the base class.
                  wagon.SetMaterial(Game.mGameRoot.ColorSelectPanelController.GetNewTrainMaterial());
                  return wagon;
            }
      }

      /// <summary>
      /// Same as the wagon mode, but builds locomotives from LocomotivePrefab, which
      /// HandleAddLocomotive sets before switching here.
      /// </summary>
      private class PlaceLocomotiveEditModeHandler : PlaceLocomotiveOrWagonEditModeHandler
      {
            internal GameObject LocomotivePrefab;

            internal PlaceLocomotiveEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot,
                  trainManager,
                  railwayNetwork,
                  routeManager)
            {
            }

            internal override void Activate()
            {
                  base.Activate();
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_PlaceLocomotive_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
            }

            internal override void HandleRightMouseClick()
            {
                  HandleEscape();
            }

            internal override Train.Wagon CreateNewWagon()
            {
                  Train.Wagon wagon = mTrainManager.CreateLocomotive(LocomotivePrefab);
                  wagon.mObject.transform.position = GameUtil.InvalidPosition3;
                  wagon.SetMaterial(Game.mGameRoot.ColorSelectPanelController.GetNewTrainMaterial());
                  return wagon;
            }

      }

      /// <summary>
      /// Drops one wagon that HandleMouseDownSelf has already removed from mSourceTrain. The drop
      /// happens on mouse release, not on press. CreateNewWagon gives out mDraggedWagon once and
      /// null after that, so one successful drop ends the mode.
      /// </summary>
      private class DragAndDropWagonEditModeHandler : PlaceLocomotiveOrWagonEditModeHandler
      {
            internal Train.Wagon mDraggedWagon;
            internal Train mSourceTrain;

            internal DragAndDropWagonEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot,
                  trainManager,
                  railwayNetwork,
                  routeManager)
            {
            }

            internal override void Activate()
            {
                  base.Activate();
            }

            /// <summary>
            /// After Activate, mDraggedWagon is null, and an undropped wagon is destroyed by the
            /// base Deactivate. Escaping a drag therefore destroys the wagon; it is not put back
            /// into mSourceTrain.
            /// </summary>
            internal override void Deactivate()
            {
                  base.Deactivate();
                  mSourceTrain = null;
                  if (mDraggedWagon != null)
                  {
                        mTrainManager.DestroyWagon(mDraggedWagon);
                  }
            }

            internal override void HandleMouseDown()
            {
            }

            /// <summary>
            /// The wagon and source train are captured first, because ApplyChanges can replace
            /// mWagon and deactivation clears mSourceTrain. Cargo is cleared whenever the wagon
            /// ends up anywhere but its source train, including when the drop fails and editedTrain
            /// is null. Example: dragged from train A and dropped into B, the cargo is cleared;
            /// dropped back into A, it is kept.
            /// </summary>
            internal override void HandleMouseUp()
            {
                  Train.Wagon editedWagon = mWagon;
                  Train sourceTrain = mSourceTrain;
                  ApplyChanges(out Train editedTrain);
                  if (sourceTrain != editedTrain)
                  {
                        mTrainManager.ClearWagonCargo(editedWagon, sourceTrain.UnloadStation);
                  }

                  // A successful drop has already deactivated the mode inside ApplyChanges. This
                  // ends a failed drop too, and the base Deactivate then destroys the wagon.
                  if (IsActive())
                  {
                        Deactivate();
                  }
            }

            internal override void HandleRightMouseClick()
            {
                  HandleEscape();
            }

            /// <summary>
            /// The place-locomotive text is set first and then replaced according to the dragged
            /// wagon's type. On the call after a drop, only the first text is set before the mode
            /// ends.
            /// </summary>
            internal override Train.Wagon CreateNewWagon()
            {
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_PlaceLocomotive_M1);

                  if (mDraggedWagon != null)
                  {
                        if (mDraggedWagon.IsLocomotive())
                        {
                              Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_DragLocomotive_M1);
                        }
                        else
                        {
                              Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_DragWagon_M1);
                        }
                  }

                  // The wagon is handed over once; clearing the field makes the next call return
                  // null.
                  Train.Wagon wagon = mDraggedWagon;
                  mDraggedWagon = null;
                  return wagon;
            }
      }

      /// <summary>
      /// Shared base for modes that move a whole train. mTrain is set by the outer class before
      /// Activate. While the train is over no real route it rides mTempRoute, a straight route
      /// created once per handler whose origin follows the cursor.
      /// </summary>
      private abstract class PlaceTrainEditModeHandler : EditModeHandler
      {
            protected TrainManager mTrainManager;
            protected RailwayNetwork mRailwayNetwork;
            protected RouteManager mRouteManager;

            internal Train mTrain;
            internal Train.Wagon mWagon;

            internal protected StraightRoute mTempRoute;

            /// <summary>
            /// Half the train length, set in Activate. It is the offset that puts the train's
            /// middle under the cursor.
            /// </summary>
            float mTrainPosition;

            Route mRoute;
            float mRoutePosition;

            internal PlaceTrainEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot)
            {
                  mTrainManager = trainManager;
                  mRailwayNetwork = railwayNetwork;
                  mRouteManager = routeManager;
                  // The temporary route is built once here and reused each time this mode is
                  // activated.
                  mTempRoute = mRouteManager.CreateStraightRoute(Vector2.zero, Vector2.left);
            }

            internal override void Activate()
            {
                  base.Activate();
                  // Without a train there is nothing to drag, so the mode ends before any call is
                  // made on a null train.
                  if (mTrain == null)
                  {
                        Deactivate();
                        return;
                  }
                  // Dragging is started before the train is moved off its route and its cargo is
                  // cleared.
                  mTrain.GetEditableTrain().StartDragging();

                  mTrain.SetRoute(mTempRoute);
                  mTrainManager.ClearTrainCargo(mTrain);

                  // For example, a train of length 60 gives 30. On a route, the train then starts
                  // 30 before the cursor's route distance.
                  mTrainPosition = mTrain.GetTrainLength() / 2;
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
                  if (mTrain != null)
                  {
                        // A train still held when the mode ends, for example after escape, is sent
                        // to the depot or destroyed by TrainManager. TryPlaceTrain clears mTrain
                        // before calling Deactivate so a placed train is not affected.
                        mTrainManager.MoveTrainToDepoOrDestroy(mTrain);
                  }
                  mGameRoot.ShowRouteSelectPanel(false);
                  mRouteManager.HideAllRoutes();
                  mTrain = null;
                  mWagon = null;
                  mRoute = null;
            }

            internal IRoute GetTempRoute()
            {
                  return mTempRoute;
            }

            /// <summary>
            /// Used by HandleRunTrainFromDepo to park the temporary route at
            /// GameUtil.InvalidPosition2 until the first mouse move.
            /// </summary>
            internal void SetRouteOrigin(Vector2 origin)
            {
                  mTempRoute.SetOrigin(origin);
            }


            /// <summary>
            /// Each move shifts the temporary route's origin to half a train length along +x from
            /// the cursor, then puts the train on the nearest route near the cursor, or on the
            /// route chosen in the select panel. If no route qualifies, the train goes back onto
            /// the temporary route. Unlike wagon placement, routes carrying trains get no priority.
            /// </summary>
            internal protected void MoveTrainToCursor()
            {
                  Vector3 position;
                  if (mGameRoot.GetCursorPosition(out position))
                  {
                        HashSet<Route> routes = mRailwayNetwork.mPathGrid.CollectRoutesNearCoord(mGameRoot.GetMarker2DPosition(position));

                        mTempRoute.SetOrigin(new Vector2(position.x + mTrainPosition, position.z));
                        if (routes.Count > 0)
                        {
                              List<Route> closestRoutes;
                              List<float> routeDistances;
                              List<Vector3> locations;
                              if (Route.GetNearestRoutes(routes, position, 10f,
                                    out closestRoutes, out routeDistances, out locations) > 0)
                              {
                                    if (closestRoutes.Count == 1)
                                    {
                                          mGameRoot.ShowRouteSelectPanel(false);
                                          PutTrainToRoute(closestRoutes[0], routeDistances[0]);
                                    }
                                    else
                                    {
                                          mGameRoot.ShowRouteSelectPanel(true);
                                          mGameRoot.UpdateRouteSelectPanel(closestRoutes.GetEnumerator());
                                          PutTrainToRoute(mGameRoot.GetSelectedRoute(), routeDistances[mGameRoot.GetSelectedRouteIndex()]);
                                    }
                              }
                              else
                              {
                                    PutTrainToTempRoute();
                              }

                        }
                        else
                        {
                              PutTrainToTempRoute();
                        }
                  }
                  else
                  {
                        // With no cursor point, the train stays where it last was; only the select
                        // panel is hidden.
                        mGameRoot.ShowRouteSelectPanel(false);
                  }
            }

            /// <summary>
            /// A train left on the temporary route, or one whose Start fails, goes to the depot or
            /// is destroyed. The fields are cleared before Deactivate so that Deactivate does not
            /// handle the same train a second time.
            /// </summary>
            internal protected void TryPlaceTrain()
            {
                  if (mTrain.GetRoute() == mTempRoute)
                  {
                        mTrainManager.MoveTrainToDepoOrDestroy(mTrain);
                  }
                  else if (!mTrain.GetEditableTrain().Start())
                  {
                        mTrainManager.MoveTrainToDepoOrDestroy(mTrain);
                  }

                  mTrain = null;
                  mWagon = null;
                  mRoute = null;
                  Deactivate();
            }

            /// <summary>
            /// On the temporary route the train sits at position 0 in plain white. UpdateWagons
            /// redraws the wagons at their new places.
            /// </summary>
            private void PutTrainToTempRoute()
            {
                  mRoute = null;
                  mTrain.SetRoute(mTempRoute);
                  mTrain.GetEditableTrain().SetPosition(0);
                  for (int wagonIndex = 0; wagonIndex < mTrain.GetNumLocoWagons(); ++wagonIndex)
                  {
                        mTrain.GetWagonAt(wagonIndex).mObject.GetComponent<Renderer>().material.color = Color.white;
                  }
                  mTrain.GetEditableTrain().UpdateWagons();
                  mRouteManager.HideAllRoutes();
                  mGameRoot.ShowRouteSelectPanel(false);
            }
            /// <summary>
            /// Places the train so its middle is at the cursor distance, run through
            /// GetValidPosition. It is tinted red unless CanStart holds, which previews whether
            /// TryPlaceTrain's Start is likely to succeed.
            /// </summary>
            private void PutTrainToRoute(Route route, float routePosition)
            {
                  mRoute = route;
                  mRoutePosition = routePosition;

                  mTrain.SetRoute(mRoute);
                  mTrain.GetEditableTrain().SetPosition(mRoute.GetValidPosition(mRoutePosition - mTrainPosition));
                  Color trainColor = Color.red;
                  if (mTrain.GetEditableTrain().CanStart())
                  {
                        trainColor = Color.white;
                  }
                  for (int wagonIndex = 0; wagonIndex < mTrain.GetNumLocoWagons(); ++wagonIndex)
                  {
                        mTrain.GetWagonAt(wagonIndex).mObject.GetComponent<Renderer>().material.color = trainColor;
                  }
                  mTrain.GetEditableTrain().UpdateWagons();
                  mRouteManager.HideAllRoutes();
                  mRouteManager.HighlightRoute(mRoute);
            }
      }

      /// <summary>
      /// Entered by Ctrl-clicking a train with no sub-mode active. The press that started the drag
      /// is ignored, and the train is placed when the button is released.
      /// </summary>
      private class DragAndDropTrainEditModeHandler : PlaceTrainEditModeHandler
      {
            internal DragAndDropTrainEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot,
                  trainManager,
                  railwayNetwork,
                  routeManager)
            {
            }

            internal override void Activate()
            {
                  base.Activate();
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_DragTrain_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
            }

            internal override void HandleEscape()
            {
                  Deactivate();
            }

            internal override void HandleMouseUp()
            {
                  TryPlaceTrain();
            }

            internal override void HandleRightMouseClick()
            {
                  HandleEscape();
            }

            internal override void HandleMouseDown()
            {
            }

            internal override void HandleMouseMove()
            {
                  MoveTrainToCursor();
            }
      }

      /// <summary>
      /// Places a train that is new or taken from the depot. Unlike the drag mode, the placement
      /// happens on mouse press.
      /// </summary>
      private class PlaceNewTrainEditModeHandler : PlaceTrainEditModeHandler
      {
            internal PlaceNewTrainEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  RailwayNetwork railwayNetwork,
                  RouteManager routeManager) : base(gameRoot,
                  trainManager,
                  railwayNetwork,
                  routeManager)
            {
            }

            internal override void Activate()
            {
                  base.Activate();
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_PlaceTrain_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
            }

            internal override void HandleEscape()
            {
                  Deactivate();
            }

            internal override void HandleMouseDown()
            {
                  TryPlaceTrain();
            }

            internal override void HandleMouseMove()
            {
                  MoveTrainToCursor();
            }

            internal override void HandleRightMouseClick()
            {
                  HandleEscape();
            }
      }

      /// <summary>
      /// Flips the Rotated flag of the clicked wagon and redraws its train. The mode stays active
      /// so several wagons can be turned. A locomotive whose wagon number is 1 is refused with a
      /// message.
      /// </summary>
      private class RotateWagonEditModeHandler : EditModeHandler
      {
            TrainManager mTrainManager;

            internal RotateWagonEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager) : base(gameRoot)
            {
                  mTrainManager = trainManager;
            }

            internal override void Activate()
            {
                  base.Activate();
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_RotateWagon_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
            }

            internal override void HandleEscape()
            {
                  Deactivate();
            }

            internal override void HandleMouseDown()
            {
                  if (mGameRoot.GetWagonUnderObjectCursor(out RaycastHit hit))
                  {
                        GameObject hitGameObject = hit.collider.gameObject;
                        if (mTrainManager.FindTrainAndWagon(hitGameObject, out Train train, out Train.Wagon hitWagon))
                        {
                              if (hitWagon.CanBeRotated)
                              {
                                    if (hitWagon.IsLocomotive() && train.GetWagonNumber(hitWagon) == 1)
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantRotateFirstLocomotive.Get());
                                    }
                                    else
                                    {
                                          hitWagon.Rotated = !hitWagon.Rotated;
                                          // UpdateWagons is needed for the new orientation to
                                          // appear on the wagons.
                                          train.GetEditableTrain().UpdateWagons();
                                    }
                              }
                              else
                              {
                                    if (hitWagon.IsLocomotive())
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantRotateLocomotive.Get());
                                    }
                                    else
                                    {
                                          Game.mGameRoot.SetInGameInfoMessage(TextMessages.Info.CantRotateWagon.Get());
                                    }
                              }
                        }
                  }
            }

            internal override void HandleMouseMove()
            {
            }

            internal override void HandleRightMouseClick()
            {
            }
      }

      /// <summary>
      /// Paints wagons with the colour panel's current material and keeps that panel visible while
      /// active. A press paints the wagon under the cursor, and moving with the button held paints
      /// every wagon passed over. Scroll events go to the panel only while the cursor is over a
      /// wagon.
      /// </summary>
      private class ChangeWagonColorEditModeHandler : EditModeHandler
      {
            TrainManager mTrainManager;
            GameObject ColorSelectPanel;
            ColorSelectPanelController ColorPanelController;
            bool MousePressed;

            internal ChangeWagonColorEditModeHandler(GameRoot gameRoot,
                  TrainManager trainManager,
                  GameObject colorSelectPanel) : base(gameRoot)
            {
                  mTrainManager = trainManager;
                  ColorSelectPanel = colorSelectPanel;
                  ColorPanelController = ColorSelectPanel.GetComponent<ColorSelectPanelController>();
            }

            internal override void Activate()
            {
                  base.Activate();
                  MousePressed = false;
                  ColorSelectPanel.SetActive(true);
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_SetTrainColor_M1);
            }

            internal override void Deactivate()
            {
                  base.Deactivate();
                  ColorSelectPanel.SetActive(false);
            }

            internal override void HandleEscape()
            {
                  Deactivate();
            }

            internal override void HandleMouseDown()
            {
                  // The wagon under the cursor is painted first, then the flag is set so that
                  // later moves keep painting until release.
                  TrySetColor();
                  MousePressed = true;
            }

            internal override void HandleMouseUp()
            {
                  MousePressed = false;
            }

            internal override void HandleMouseMove()
            {
                  if (mGameRoot.GetWagonUnderObjectCursor(out RaycastHit hit))
                  {
                        // Scroll handling on the colour panel is switched on only while the cursor
                        // is over a wagon and off otherwise.
                        ColorPanelController.SetHandleScrollEvents(true);
                        if (MousePressed)
                        {
                              TrySetColor(hit.collider.gameObject);
                        }
                  }
                  else
                  {
                        ColorPanelController.SetHandleScrollEvents(false);
                  }
            }

            internal override void HandleRightMouseClick()
            {
            }

            private void TrySetColor()
            {
                  if (mGameRoot.GetWagonUnderObjectCursor(out RaycastHit hit))
                  {
                        TrySetColor(hit.collider.gameObject);
                  }
            }
            private void TrySetColor(GameObject wagonObject)
            {
                  if (mTrainManager.FindTrainAndWagon(wagonObject, out Train train, out Train.Wagon hitWagon))
                  {
                        // Ctrl is read at the moment of each paint, so pressing or releasing it
                        // mid-stroke switches between painting one wagon and painting the whole
                        // train.
                        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                        {
                              train.SetMaterial(ColorPanelController.GetCurrentMaterial());
                        }
                        else
                        {
                              hitWagon.SetMaterial(ColorPanelController.GetCurrentMaterial());
                        }
                  }
            }
      }

      /// <summary>
      /// Keys into mEditModes. NONE_MODE maps to null, so switching to it is a known key that
      /// leaves no sub-mode active.
      /// </summary>
      const string PLACE_WAGON_MODE = "PlaceWagon";
      const string PLACE_LOCOMOTIVE_MODE = "PlaceLocomotive";

      const string DRAG_DROP_WAGON_MODE = "DragAndDropWagon";
      const string DRAG_DROP_TRAIN_MODE = "DragAndDropTrain";

      const string PLACE_TRAIN_MODE = "PlaceTrain";

      const string ROTATE_WAGON_MODE = "RotateWagon";
      const string CHANGE_WAGON_COLOR_MODE = "ChangeWagonColor";
      const string NONE_MODE = "None";

      /// <summary>
      /// When this is null, the outer handler handles input itself through the methods ending in
      /// Self.
      /// </summary>
      EditModeHandler mCurrentEditModeHandler = null;
      Dictionary<string, EditModeHandler> mEditModes = new Dictionary<string, EditModeHandler>();

      TrainManager mTrainManager;
      RailwayNetwork mRailwayNetwork;
      RouteManager mRouteManager;

      GameObject mTrainEditorPanel;
      GameObject mLocoWagonInfoPanel;

      /// <summary>
      /// Route highlighted for the train under the cursor. It is used only while no sub-mode is
      /// active, and ChangeEditMode hides it when a sub-mode starts.
      /// </summary>
      Route TrainRouteView = null;

      internal TrainEditorEditModeHandler(GameRoot gameRoot, GameObject trainEditorPanel, GameObject colorSelectPanel,
            GameObject locoWagonInfoPanel,
            TrainManager trainManager, RailwayNetwork railwayNetwork, RouteManager routeManager) : base(gameRoot)
      {
            mTrainEditorPanel = trainEditorPanel;
            mTrainManager = trainManager;
            mRailwayNetwork = railwayNetwork;
            mRouteManager = routeManager;
            mLocoWagonInfoPanel = locoWagonInfoPanel;

            mEditModes.Add(PLACE_WAGON_MODE, new PlaceWagonEditModeHandler(gameRoot, mTrainManager, mRailwayNetwork, mRouteManager));
            mEditModes.Add(PLACE_LOCOMOTIVE_MODE, new PlaceLocomotiveEditModeHandler(gameRoot, mTrainManager, mRailwayNetwork, mRouteManager));
            mEditModes.Add(DRAG_DROP_WAGON_MODE, new DragAndDropWagonEditModeHandler(gameRoot, mTrainManager, mRailwayNetwork, mRouteManager));
            mEditModes.Add(DRAG_DROP_TRAIN_MODE, new DragAndDropTrainEditModeHandler(gameRoot, mTrainManager, mRailwayNetwork, mRouteManager));
            mEditModes.Add(PLACE_TRAIN_MODE, new PlaceNewTrainEditModeHandler(gameRoot, mTrainManager, mRailwayNetwork, mRouteManager));
            mEditModes.Add(ROTATE_WAGON_MODE, new RotateWagonEditModeHandler(gameRoot, mTrainManager));
            mEditModes.Add(CHANGE_WAGON_COLOR_MODE, new ChangeWagonColorEditModeHandler(gameRoot, mTrainManager, colorSelectPanel));

            mEditModes.Add(NONE_MODE, null);
      }

      /// <summary>
      /// Trains are switched inactive for the whole editing session and switched back on in
      /// Deactivate.
      /// </summary>
      internal override void Activate()
      {
            base.Activate();
            mTrainEditorPanel.SetActive(true);
            mTrainManager.SetTrainsActive(false);
            Game.mGameRoot.ShowInGameMessages(true);
            Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_M1);
      }

      /// <summary>
      /// The sub-mode is ended first so its own cleanup, such as destroying a held wagon or
      /// returning a train to the depot, happens before CheckTrains and before trains run again.
      /// The station map is rebuilt last, after all edits are final.
      /// </summary>
      internal override void Deactivate()
      {
            base.Deactivate();
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.Deactivate();
                  mCurrentEditModeHandler = null;
            }
            mTrainEditorPanel.SetActive(false);
            mLocoWagonInfoPanel.SetActive(false);
            mTrainManager.CheckTrains();
            mTrainManager.SetTrainsActive(true);
            Game.mGameRoot.ShowInGameMessages(false);
            HideTrainRouteView();
            Game.mGameRoot.mRouteManager.RebuildStationMap();
      }

      /// <summary>
      /// The first escape ends the current sub-mode; an escape with no sub-mode active ends the
      /// editor.
      /// </summary>
      internal override void HandleEscape()
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.HandleEscape();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        ChangeEditMode(NONE_MODE);
                  }
            }
            else
            {
                  Deactivate();
            }
      }

      /// <summary>
      /// After the event is passed on, a sub-mode that deactivated itself is cleared through
      /// ChangeEditMode, which calls its Deactivate again. Sub-mode Deactivate methods therefore
      /// have to tolerate a second call; the shown ones null their fields for this.
      /// </summary>
      internal override void HandleMouseDown()
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.HandleMouseDown();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        ChangeEditMode(NONE_MODE);
                  }
            }
            else
            {
                  HandleMouseDownSelf();
            }
      }
      internal override void HandleMouseMove()
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.HandleMouseMove();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        ChangeEditMode(NONE_MODE);
                  }
            }
            else
            {
                  HandleMouseMoveSelf();
            }
      }
      internal override void HandleMouseUp()
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.HandleMouseUp();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        ChangeEditMode(NONE_MODE);
                  }
            }
            else
            {
                  HandleMouseUpSelf();
            }
      }
      /// <summary>
      /// With no sub-mode active, a right click does nothing.
      /// </summary>
      internal override void HandleRightMouseClick()
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.HandleRightMouseClick();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        ChangeEditMode(NONE_MODE);
                  }
            }
      }

      /// <summary>
      /// A plain click lifts the wagon out of its train and starts a wagon drag. A Ctrl-click
      /// starts a drag of the whole train. The target fields are stored before ChangeEditMode
      /// because the sub-mode's Activate reads them.
      /// </summary>
      private void HandleMouseDownSelf()
      {

            if (mGameRoot.GetWagonUnderObjectCursor(out RaycastHit hit))
            {
                  GameObject hitGameObject = hit.collider.gameObject;
                  if (mTrainManager.FindTrainAndWagon(hitGameObject, out Train train, out Train.Wagon hitWagon))
                  {
                        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                        {
                              ((DragAndDropTrainEditModeHandler)mEditModes[DRAG_DROP_TRAIN_MODE]).mTrain = train;
                              ((DragAndDropTrainEditModeHandler)mEditModes[DRAG_DROP_TRAIN_MODE]).mWagon = hitWagon;
                              ChangeEditMode(DRAG_DROP_TRAIN_MODE);
                        }
                        else
                        {
                              // The wagon leaves its source train at once, before any drop is
                              // attempted.
                              train.GetEditableTrain().RemoveWagon(hitWagon);
                              ((DragAndDropWagonEditModeHandler)mEditModes[DRAG_DROP_WAGON_MODE]).mDraggedWagon = hitWagon;
                              ((DragAndDropWagonEditModeHandler)mEditModes[DRAG_DROP_WAGON_MODE]).mSourceTrain = train;
                              ChangeEditMode(DRAG_DROP_WAGON_MODE);
                        }
                  }
            }
      }
      private void HandleMouseMoveSelf()
      {
            UpdateTrainRouteView();
      }

      private void HandleMouseUpSelf()
      {
            // Do Nothing
      }

      /// <summary>
      /// Clears the visibility of the shown route and forgets it, so the next Show starts from
      /// nothing.
      /// </summary>
      private void HideTrainRouteView()
      {
            if (TrainRouteView != null)
            {
                  TrainRouteView.SetVisible(false);
                  TrainRouteView = null;
            }
      }

      private void ShowTrainRouteView()
      {
            if (TrainRouteView != null)
            {
                  mRouteManager.HighlightRoutes(new Route[] { TrainRouteView });
            }
      }

      /// <summary>
      /// The highlight changes only when the cursor's train has a different route, so moving over
      /// the same train does not re-highlight it on every move. If the train's route is not a
      /// Route, the cast gives null, and the view is hidden and stays empty.
      /// </summary>
      private void UpdateTrainRouteView()
      {
            if (mGameRoot.GetTrainWagonUnderCursor(out Train train, out Train.Wagon hitWagon))
            {
                  Route wagonRoute = train.GetRoute() as Route;
                  if (wagonRoute != TrainRouteView)
                  {
                        HideTrainRouteView();
                        TrainRouteView = wagonRoute;
                        ShowTrainRouteView();
                  }
            }
            else
            {
                  HideTrainRouteView();
            }
      }

      /// <summary>
      /// Deactivates the current sub-mode, looks up and activates the new one, and falls back to
      /// NONE_MODE if activation leaves it inactive. The recursion ends because NONE_MODE maps to
      /// null. An unknown name is logged and leaves no sub-mode. Switching to NONE_MODE restores
      /// the editor's default message; any other name hides the train route view.
      /// </summary>
      private void ChangeEditMode(string modeName)
      {
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.Deactivate();
                  mCurrentEditModeHandler = null;
            }
            if (mEditModes.ContainsKey(modeName))
            {
                  mCurrentEditModeHandler = mEditModes[modeName];
            }
            else
            {
                  Debug.Log("No mode with name '" + modeName + "'");
            }
            if (mCurrentEditModeHandler != null)
            {
                  mCurrentEditModeHandler.Activate();
                  if (!mCurrentEditModeHandler.IsActive())
                  {
                        Debug.LogError("Failed to activate TrainEditor edit mode '" + modeName + "' switching to mode 'none'");
                        ChangeEditMode(NONE_MODE);
                  }
            }

            if (modeName == NONE_MODE)
            {
                  Game.mGameRoot.SetInGameMessage(TextMessages.EditMode.TrainEditor.Get(), TextMessages.EditMode.TrainEditor_M1);
            }
            else
            {
                  HideTrainRouteView();
            }
      }

      /// <summary>
      /// If this mode is already active, ChangeEditMode deactivates it first, destroying the held
      /// locomotive, and Activate then builds one from the new prefab.
      /// </summary>
      internal void HandleAddLocomotive(int index)
      {
            ((PlaceLocomotiveEditModeHandler)mEditModes[PLACE_LOCOMOTIVE_MODE]).LocomotivePrefab = mTrainManager.GetLocomotiveInstance(index);
            ChangeEditMode(PLACE_LOCOMOTIVE_MODE);
      }

      internal void HandleAddLocomotive(GameObject locomotiveInstance)
      {
            ((PlaceLocomotiveEditModeHandler)mEditModes[PLACE_LOCOMOTIVE_MODE]).LocomotivePrefab = locomotiveInstance;
            ChangeEditMode(PLACE_LOCOMOTIVE_MODE);
      }

      /// <summary>
      /// As with locomotives, the prefab is stored before switching so that Activate creates the
      /// wagon from it.
      /// </summary>
      internal void HandleAddWagon(int index)
      {
            ((PlaceWagonEditModeHandler)mEditModes[PLACE_WAGON_MODE]).WagonPrefab = mTrainManager.GetWagonInstance(index);
            ChangeEditMode(PLACE_WAGON_MODE);
      }
      internal void HandleAddWagon(GameObject wagonInstance)
      {
            ((PlaceWagonEditModeHandler)mEditModes[PLACE_WAGON_MODE]).WagonPrefab = wagonInstance;
            ChangeEditMode(PLACE_WAGON_MODE);
      }

      /// <summary>
      /// The train is built on the place-train handler's temporary route. An empty result is
      /// destroyed and no mode change happens. The wagon stored alongside it is looked up at half
      /// the train length.
      /// </summary>
      internal void HandleAddTrain()
      {
            Train train = mTrainManager.StartTrain(((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).GetTempRoute());
            if (train != null && train.IsEmpty())
            {
                  mTrainManager.DestroyTrain(train);
                  train = null;
            }
            if (train != null)
            {
                  Train.Wagon wagon = train.GetWagon(train.GetTrainLength() / 2);
                  ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).mTrain = train;
                  ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).mWagon = wagon;
                  ChangeEditMode(PLACE_TRAIN_MODE);
            }
      }

      /// <summary>
      /// When StartTrainFromDepo fails, nothing changes. On success, the temporary route is parked
      /// at GameUtil.InvalidPosition2 until the first mouse move brings it to the cursor.
      /// </summary>
      internal void HandleRunTrainFromDepo(Train train)
      {
            if (mTrainManager.StartTrainFromDepo(train, ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).GetTempRoute()))
            {
                  ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).SetRouteOrigin(GameUtil.InvalidPosition2);
                  Train.Wagon wagon = train.GetWagon(train.GetTrainLength()/2);
                  ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).mTrain = train;
                  ((PlaceNewTrainEditModeHandler)mEditModes[PLACE_TRAIN_MODE]).mWagon = wagon;
                  ChangeEditMode(PLACE_TRAIN_MODE);
            }
      }

      /// <summary>
      /// Works as a toggle. Any active sub-mode, not only rotation, is ended with no new mode
      /// entered. For example, pressing this while colouring ends colouring without starting
      /// rotation.
      /// </summary>
      internal void HandleRotateWagon()
      {
            if (mCurrentEditModeHandler == null)
            {
                  ChangeEditMode(ROTATE_WAGON_MODE);
            }
            else
            {
                  ChangeEditMode(NONE_MODE);
            }
      }

      /// <summary>
      /// Same toggle as HandleRotateWagon: an active sub-mode of any kind is ended instead of the
      /// colour mode being started.
      /// </summary>
      internal void HandleChangeWagonColor()
      {
            if (mCurrentEditModeHandler == null)
            {
                  ChangeEditMode(CHANGE_WAGON_COLOR_MODE);
            }
            else
            {
                  ChangeEditMode(NONE_MODE);
            }
      }
}
