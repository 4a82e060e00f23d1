/*
 * Drives one loaded level by fetching the managers on its own GameObject, hiding every overlay
 * panel at start and sending mouse and keyboard input to whichever edit-mode handler is current.
 * Mode changes pass through ResetEditMode and then ChangeCurrentEditMode. Leaving in-game mode
 * pauses the game speed, and returning resumes it unless it was already paused, while the UI
 * frame, list buttons and speed buttons follow the new mode. Two pause flags coexist: Game.Paused,
 * set by the menu, upgrades and game-over panels, makes Update handle only Cancel, while
 * Game.Speed.Paused only halts the simulation. Screen points are mapped to the board by raycasting
 * from MainCamera onto the y = 0 plane and snapping to the CellSize grid. A static WeakReference
 * exposes the live instance from the end of Start until OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Unity adds these four components when GameRoot is attached, so Start's GetComponent calls for
/// them succeed. GraphicsQualityController, UpgradeManager, RailwayNetwork and HelpButtonManager
/// are also fetched with GetComponent but are not required here, so they must already be on this
/// GameObject or the Reset calls that follow will throw.
/// </summary>
[RequireComponent(typeof(RouteManager))]
[RequireComponent(typeof(TrainManager))]
[RequireComponent(typeof(RailwaySamplePool))]
[RequireComponent(typeof(TooltipManager))]
public class GameRoot : MonoBehaviour
{
    /// <summary>
    /// Marker objects are handed to the edit-mode handlers in Start, and SetMarkerActive hides all
    /// seven of them in Awake before the first frame renders.
    /// </summary>
    [SerializeField]
    Camera MainCamera;
    [SerializeField]
    GameObject StartMarker;
    [SerializeField]
    GameObject FinishMarker;
    [SerializeField]
    GameObject CursorMarker;
    [SerializeField]
    GameObject RouteMarkerGood;
    [SerializeField]
    GameObject RouteMarkerBad;
    [SerializeField]
    GameObject RouteMarkerStart;
    [SerializeField]
    GameObject DeleteRailwaySelection;
    /// <summary>
    /// Internal so other code can move the camera directly; the zoom and rotate buttons below also
    /// only forward to it.
    /// </summary>
    [SerializeField]
    internal CameraController CameraController;
    [SerializeField]
    GameObject mTrainEditorPanel;
    [SerializeField]
    GameObject mTrainColorSelectPanel;
    [SerializeField]
    GameObject mLocoWagonInfoPanel;
    [SerializeField]
    GameObject mPauseGameMenuPanel;
    [SerializeField]
    GameObject mInGameMessagePanel;
    [SerializeField]
    GameObject mTrainStatisticsPanel;
    [SerializeField]
    GameObject mPopUpMessagePanel;
    [SerializeField]
    GameObject mNoRouteCivicStationButton;
    [SerializeField]
    GameObject mNoRouteCargoStationButton;
    [SerializeField]
    GameObject RouteSelectPanel;
    [SerializeField]
    GameObject DetailedStatisticsPanel;
    [SerializeField]
    GameOverPanelController GameOverPanelController;
    [SerializeField]
    Text GameSpeedText;
    [SerializeField]
    Button MenuButton;
    /// <summary>
    /// Not serialized; Start takes it from MenuButton's child, and SetMenuSpeedButtonsInteractable
    /// recolours it, so that method must not run before Start.
    /// </summary>
    Text MenuButtonText;
    [SerializeField]
    Button PauseGameSpeedButton;
    [SerializeField]
    Button ResumeGameSpeedButton;
    [SerializeField]
    Button FasterGameSpeedButton;
    [SerializeField]
    Button SlowerGameSpeedButton;
    [SerializeField]
    Button ZoomInButton;
    [SerializeField]
    Button ZoomOutButton;
    [SerializeField]
    Button RotateLeftButton;
    [SerializeField]
    Button RotateRightButton;
    [SerializeField]
    Button ResetRotationButton;
    [SerializeField]
    GameObject _OpenTutorialButton;
    [SerializeField]
    GameObject _BuildRailwayButton;
    [SerializeField]
    GameObject _MakeRouteButton;
    [SerializeField]
    GameObject _TrainEditorButton;
    [SerializeField]
    GameObject DeleteRailwayButton;
    [SerializeField]
    GameObject DeleteRouteButton;
    [SerializeField]
    GameObject UpgradeButton;
    [SerializeField]
    GameObject TrainListButton;
    [SerializeField]
    GameObject TrainListPanel;
    [SerializeField]
    GameObject RouteListButton;
    [SerializeField]
    GameObject RouteListPanel;
    [SerializeField]
    GameObject StationListButton;
    [SerializeField]
    GameObject StationListPanel;
    [SerializeField]
    GameObject InGameFrame;
    [SerializeField]
    GameObject ReturnToGameButton;
    [SerializeField]
    GameObject GamePausedLabel;

    /// <summary>
    /// The evacuation and survival widgets are deactivated in Start and exposed internally so that
    /// game-mode code can show and update them.
    /// </summary>
    [SerializeField]
    internal EvacuationStationButtonController CivicEvacuationStationButtonController;
    [SerializeField]
    internal EvacuationStationButtonController CargoEvacuationStationButtonController;
    [SerializeField]
    internal GameObject EvacuationIndicatorPanel;
    [SerializeField]
    internal Text EvacuationIndicatorTimeLeftText;
    [SerializeField]
    internal Text EvacuationIndicatorPassengersLeftText;

    [SerializeField]
    internal SurvivalOverflowStationButtonController SurvivalOverflowStationButtonController;

    [SerializeField]
    UpgradePanelController UpgradePanelController;
    [SerializeField]
    OpenUpgradePanelButtonController OpenUpgradePanelButtonController;
    [SerializeField]
    internal EditedTrainInfoPanelController EditedTrainInfoPanelController;
    [SerializeField]
    VideoPlayerPanelController VideoPlayerPanelController;
    [SerializeField]
    GameObject HighlightBigButtonPrefab;
    [SerializeField]
    GameModeInfoPanelController GameModeInfoPanelController;
    [SerializeField]
    GameObject PanelInGame;
    [SerializeField]
    Button HideUIButton;
    [SerializeField]
    Button ShowUIButton;
    /// <summary>
    /// Controllers are looked up in Start from the serialized panel objects rather than assigned in
    /// the inspector.
    /// </summary>
    InGameMessageContoller InGameMessageContoller;
    PopUpMessagePanelController PopUpMessagePanelController;
    RouteSelectPanelController RouteSelectPanelController;
    TrainStatisticsPanelController TrainStatisticsPanelController;
    internal ColorSelectPanelController ColorSelectPanelController;
    GraphicsQualityController GraphicsQualityController;
    RailwaySamplePool mRailwaySamplePool;
    HelpButtonManager HelpButtonManager;
    /// <summary>
    /// These two are never assigned in this class; ShowTutorialPanel logs an error and returns
    /// while either one is null.
    /// </summary>
    internal TutorialPanelController TutorialPanelController;
    internal TutorialLauncher TutorialLauncher;

    /// <summary>
    /// Null until Start finishes, and cleared again in OnDestroy, so between level loads no stale
    /// instance is visible.
    /// </summary>
    private static GameRoot _WeakReference = null;
    internal static GameRoot WeakReference
    {
        get
        {
            return _WeakReference;
        }
    }

    /// <summary>
    /// Read-only access to the big right-side buttons, for code outside this class that needs to
    /// highlight them or toggle their visibility.
    /// </summary>
    internal GameObject OpenTutorialButton
    {
        get
        {
            return _OpenTutorialButton;
        }
    }

    internal GameObject BuildRailwayButton
    {
        get
        {
            return _BuildRailwayButton;
        }
    }

    internal GameObject MakeRouteButton
    {
        get
        {
            return _MakeRouteButton;
        }
    }

    internal GameObject TrainEditorButton
    {
        get
        {
            return _TrainEditorButton;
        }
    }

    /// <summary>
    /// Defaults only; Start overwrites both counts from the level data before the railway network
    /// is sized from them.
    /// </summary>
    private int WidthCells = 10;
    private int HeightCells = 10;
    /// <summary>
    /// World units per grid cell, used both for snapping the cursor and for converting grid
    /// coordinates back to 3D.
    /// </summary>
    private float CellSize = 10f;
    /// <summary>
    /// A horizontal plane through the origin with an upward normal; every cursor position is found
    /// by intersecting a camera ray with it.
    /// </summary>
    private Plane CollisionPlane = new Plane(Vector3.up, Vector3.zero);

    /// <summary>
    /// Groups the right-side buttons so ResetEditMode can hide them together in the train editor on
    /// narrow screens and bring them back later.
    /// </summary>
    private MultipleGameObjectActivator RightSideButtonActivator = new MultipleGameObjectActivator();

    /// <summary>
    /// The tutorial button joins the group only when a tutorial is still needed, so in any other
    /// case Hide and UnHide leave it alone and it stays off as set in Start.
    /// </summary>
    private void InitRightSideButtonActivator()
    {
        if (TutorialLauncher.TutorialNeeded())
        {
            RightSideButtonActivator.Add(_OpenTutorialButton);
        }

        RightSideButtonActivator.Add(UpgradeButton);
        RightSideButtonActivator.Add(_BuildRailwayButton);
        RightSideButtonActivator.Add(DeleteRailwayButton);
        RightSideButtonActivator.Add(_MakeRouteButton);
        RightSideButtonActivator.Add(DeleteRouteButton);
        RightSideButtonActivator.Add(_TrainEditorButton);
    }

    /// <summary>
    /// The frame and the return button appear and disappear together; the paused label is refreshed
    /// afterwards because its visibility depends on the return button.
    /// </summary>
    void SetEditModeFrameActive(bool active)
    {
        InGameFrame.SetActive(active);
        ReturnToGameButton.SetActive(active);
        UpdateGamePausedLabel();
    }

    /// <summary>
    /// While the edit frame is up the label stays hidden, because entering an edit mode pauses the
    /// speed on its own in ChangeCurrentEditMode; outside edit mode the label mirrors
    /// Game.Speed.Paused.
    /// </summary>
    void UpdateGamePausedLabel()
    {
        if (ReturnToGameButton.activeSelf)
        {
            GamePausedLabel.SetActive(false);
        }
        else
        {
            GamePausedLabel.SetActive(Game.Speed.Paused);
        }
        
    }

    HighlightUIManager HighlightUIManager = new HighlightUIManager();
    /// <summary>
    /// All three big mode buttons share one highlight prefab.
    /// </summary>
    private void InitHighlightUIManager()
    {
        HighlightUIManager.Add(BuildRailwayButton, HighlightBigButtonPrefab);
        HighlightUIManager.Add(MakeRouteButton, HighlightBigButtonPrefab);
        HighlightUIManager.Add(TrainEditorButton, HighlightBigButtonPrefab);
    }

    internal void HighlightUIElement(GameObject element)
    {
        HighlightUIManager.Highlight(element);
    }

    /// <summary>
    /// ResetEditMode maps each value to exactly one handler created in Start.
    /// </summary>
    internal enum EditMode
    {
        InGame,
        BuildRailway,
        MakeRoutes,
        DeleteRoute,
        DeleteRailway,
        TrainEditor,
    }

    #region Instances
    /// <summary>
    /// Assigned in Awake or Start and only readable from outside.
    /// </summary>
    internal DetailedStatisticsPanelController DetailedStatisticsPanelController
    {
        get;
        private set;
    }

    internal RouteManager mRouteManager
    {
        get;
        private set;
    }

    internal TrainManager mTrainManager
    {
        get;
        private set;
    }

    internal RailwayNetwork mRailwayNetwork
    {
        get;
        private set;
    }

    internal PopUpMessageManager PopUpMessageManager
    {
        get;
        private set;
    }

    internal UpgradeManager UpgradeManager
    {
        get;
        private set;
    }

    internal RailwaySampleManager RailwaySampleManager
    {
        get;
        private set;
    }

    internal TooltipManager TooltipManager
    {
        get;
        private set;
    }

    #endregion

    /// <summary>
    /// Awake runs before every Start in the scene, so the static game and design state, graphics
    /// quality and upgrades are reset before other components read them in their own Start.
    /// </summary>
    void Awake()
    {
        SetMarkerActive(false);
        GameDesign.Reset();
        Game.Reset();
        GraphicsQualityController = GetComponent<GraphicsQualityController>();
        GraphicsQualityController.Reset();

        // Fetched here rather than in Start so the upgrade state is already reset when other
        // scripts start.
        UpgradeManager = GetComponent<UpgradeManager>();
        UpgradeManager.Reset();
    }

    /// <summary>
    /// Order matters: components are fetched, then the Game statics are set, then the network is
    /// sized from level data, then the handlers that depend on all of these are built, then the
    /// panels are hidden, and only last is the instance published.
    /// </summary>
    void Start()
    {
        mRailwaySamplePool = GetComponent<RailwaySamplePool>();
        mRouteManager = GetComponent<RouteManager>();
        mTrainManager = GetComponent<TrainManager>();
        // The train manager receives the route manager, so the route manager must be fetched
        // first.
        mTrainManager.Reset(mRouteManager);
        mRailwayNetwork = GetComponent<RailwayNetwork>();
        TooltipManager = GetComponent<TooltipManager>();
        HelpButtonManager = GetComponent<HelpButtonManager>();
        InGameMessageContoller = mInGameMessagePanel.GetComponent<InGameMessageContoller>();
        PopUpMessagePanelController = mPopUpMessagePanel.GetComponent<PopUpMessagePanelController>();
        RouteSelectPanelController = RouteSelectPanel.GetComponent<RouteSelectPanelController>();
        DetailedStatisticsPanelController = DetailedStatisticsPanel.GetComponent<DetailedStatisticsPanelController>();
        TrainStatisticsPanelController = mTrainStatisticsPanel.GetComponent<TrainStatisticsPanelController>();
        ColorSelectPanelController = mTrainColorSelectPanel.GetComponent<ColorSelectPanelController>();

        MenuButtonText = MenuButton.GetComponentInChildren<Text>();

        ColorSelectPanelController.Reset();
        TooltipManager.Reset();
        DetailedStatisticsPanelController.Reset();

        // Level dimensions must be read before the network reset below, which is sized from them.
        WidthCells = LevelLoader.CurrentLevelData.WidthCells;
        HeightCells = LevelLoader.CurrentLevelData.HeightCells;

        PopUpMessageManager = new PopUpMessageManager(PopUpMessagePanelController);

        RailwaySampleManager = new RailwaySampleManager();

        // Game's static links point at this level's root and train manager before any handler is
        // built.
        Game.mGameRoot = this;
        Game.mTrainManager = mTrainManager;
        // The network is sized one larger than the cell count on each axis, so a 10 by 10 cell
        // level yields an 11 by 11 network.
        mRailwayNetwork.Reset(mRailwaySamplePool, mRouteManager, WidthCells + 1, HeightCells + 1);

        // Each handler is built once and reused for the life of the level. CursorMarker is shared
        // by the build, delete-railway and delete-route handlers, and ChangeCurrentEditMode keeps
        // only one handler active at a time.
        mEditModeHandlerInGame = new EditModeHandlerInGame(this);
        mBuildRailwayEditModeHandler = new BuildRailwayEditModeHandler(
            this, StartMarker, FinishMarker, CursorMarker, mRailwayNetwork);
        mDeleteRailwayEditModeHandler = new DeleteRailwayEditModeHandler(
            this, CursorMarker, DeleteRailwaySelection, mRailwayNetwork, mRouteManager);
        mMakeRoutesEditModeHandler = new MakeRoutesEditModeHandler(
            this, RouteMarkerGood, RouteMarkerBad, RouteMarkerStart, mRailwayNetwork);
        mDeleteRouteEditModeHandler = new DeleteRouteEditModeHandler(
            this, CursorMarker, mRailwayNetwork, mRouteManager);
        mTrainEditorEditModeHandler = new TrainEditorEditModeHandler(
            this, mTrainEditorPanel, mTrainColorSelectPanel, mLocoWagonInfoPanel,
            mTrainManager, mRailwayNetwork, mRouteManager);

        // The level starts in the in-game handler without calling Activate on it, which matches
        // mEditMode's initial InGame value.
        mCurrentEditModeHandler = mEditModeHandlerInGame;

        OpenTutorialButton.SetActive(false);
        mTrainEditorPanel.SetActive(false);
        mTrainColorSelectPanel.SetActive(false);
        mLocoWagonInfoPanel.SetActive(false);
        mPauseGameMenuPanel.SetActive(false);
        mInGameMessagePanel.SetActive(false);
        mTrainStatisticsPanel.SetActive(false);
        mPopUpMessagePanel.SetActive(false);
        mNoRouteCivicStationButton.SetActive(false);
        mNoRouteCargoStationButton.SetActive(false);
        RouteSelectPanel.SetActive(false);
        UpgradePanelController.gameObject.SetActive(false);
        UpgradePanelController.Reset();
        OpenUpgradePanelButtonController.Reset();
        EditedTrainInfoPanelController.gameObject.SetActive(false);
        VideoPlayerPanelController.gameObject.SetActive(false);
        ShowUIButton.gameObject.SetActive(false);
        GameOverPanelController.gameObject.SetActive(false);
        // Only the pause button is visible at start; UpdatePauseResumeSpeedButtons later keeps
        // exactly one of the two shown.
        ResumeGameSpeedButton.gameObject.SetActive(false);
        GameSpeedText.text = Game.Speed.GetSpeedString();

        TrainListPanel.SetActive(false);
        RouteListPanel.SetActive(false);
        StationListPanel.SetActive(false);

        CivicEvacuationStationButtonController.gameObject.SetActive(false);
        CargoEvacuationStationButtonController.gameObject.SetActive(false);
        EvacuationIndicatorPanel.SetActive(false);
        SurvivalOverflowStationButtonController.gameObject.SetActive(false);

        // Also refreshes the paused label, which now follows Game.Speed.Paused because the return
        // button is hidden.
        SetEditModeFrameActive(false);

        Game.ResetGameMode();
        CameraController.Reset();
        TrainStatisticsPanelController.Reset();
        HelpButtonManager.Reset();
        StationListPanel.GetComponent<StationListController>().Reset();

        InitHighlightUIManager();
        GameModeInfoPanelController.gameObject.SetActive(false);
        // The panel starts hidden but already knows this level's mode; Update opens it whenever
        // its NeedShow flag is set.
        GameModeInfoPanelController.SetGameMode(LevelLoader.GameModeType);
        InitRightSideButtonActivator();

        // A non-null value here means the previous level's root was never destroyed, since
        // OnDestroy clears the field.
        if (null != _WeakReference)
        {
            Debug.LogError("Internal error. GameRoot.WeakReference must be null when loading level");
        }
        _WeakReference = this;
    }

    /// <summary>
    /// Clears the static link so that the next level's Start does not report the error.
    /// </summary>
    void OnDestroy()
    {
        _WeakReference = null;
    }

    /// <summary>
    /// Game.Update runs after every Update in the frame, and it runs even while Game.Paused is set,
    /// because nothing here checks that flag.
    /// </summary>
    void LateUpdate()
    {
        Game.Update();
    }

    /// <summary>
    /// While Game.Paused is set only Cancel is handled, to close whatever overlay is open.
    /// Otherwise the order is: game-mode info, pop-ups, mouse, keys, then the no-route indicators.
    /// </summary>
    void Update()
    {
        if (Game.Paused)
        {
            UpdateGamePaused();
            return;
        }

        if (GameModeInfoPanelController.NeedShow)
        {
            ShowGameModeInformationPanel();
        }

        PopUpMessageManager.Update();
        ProcessMouseInput();
        ProcessKeyInput();
        UpdateStationNoRouteIndicator();
    }

    /// <summary>
    /// Clears the train selection, statistics and highlights before the scene goes away; it is
    /// called on quit, on return to the main menu and on reload.
    /// </summary>
    private void OnGameLevelUnloading()
    {
        HideTrainStatistics();
        mTrainManager.SelectedTrain = null;
        mTrainManager.RemoveHighlight();
        mRailwayNetwork.mStationManager.RemoveHighlight();
    }

    private void OnApplicationQuit()
    {
        OnGameLevelUnloading();
        Game.SavePlayerData();
    }

    /// <summary>
    /// Losing focus and being paused by the OS both end in the same handler.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus == false)
        {
            ProcessLostFocusOrPaused();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            ProcessLostFocusOrPaused();
        }
    }

    /// <summary>
    /// An active edit mode is dropped first, which lets ChangeCurrentEditMode restore the game
    /// speed, and then the pause menu is opened. If Game.Paused is already set, only the tooltip is
    /// hidden.
    /// </summary>
    private void ProcessLostFocusOrPaused()
    {
        if (!Game.Paused)
        {
            if (mEditMode != EditMode.InGame)
            {
                ResetEditMode(EditMode.InGame);
            }
            OnPauseMenuButtonClick();
        }
        TooltipManager.Hide();
    }

    /// <summary>
    /// Each check is independent, so one Cancel press closes every open overlay among these four in
    /// the same frame.
    /// </summary>
    private void UpdateGamePaused()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            if (mPauseGameMenuPanel.activeSelf)
            {
                OnResumeGameButtonClick();
            }
            if (UpgradePanelController.gameObject.activeSelf)
            {
                OnCloseUpgradesButtonClick();
            }
            if (GameModeInfoPanelController.gameObject.activeSelf)
            {
                HideGameModeInformationPanel();
            }
            if (VideoPlayerPanelController.gameObject.activeSelf)
            {
                OnCloseVideoPlayerButtonClicked();
            }
        }
    }

    /// <summary>
    /// Reacts when the right button is released, not when it is pressed.
    /// </summary>
    private void ProcessMouseInput()
    {
        if (Input.GetMouseButtonUp(1))
        {
            HandleRightMouseButtonClick();
        }
    }

    /// <summary>
    /// Clicks over UI are ignored. After the handler runs, the pending left-press flag is cleared
    /// so a later OnMouseUp is not forwarded, and if the handler reports that it is no longer
    /// active the game returns to in-game mode.
    /// </summary>
    private void HandleRightMouseButtonClick()
    {
        if (mCurrentEditModeHandler == null)
        {
            return;
        }

        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        mCurrentEditModeHandler.HandleRightMouseClick();
        mMouseDownInjected = false;

        if (!mCurrentEditModeHandler.IsActive())
        {
            ResetEditMode(EditMode.InGame);
        }
    }

    /// <summary>
    /// In in-game mode, Cancel first closes any open list: ViewListPanel on an already active panel
    /// turns it off and leaves the other two off. The handler then gets the escape, and if that
    /// ends it the mode falls back to InGame.
    /// </summary>
    private void ProcessKeyInput()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            if (mCurrentEditModeHandler == mEditModeHandlerInGame)
            {
                if (TrainListPanel.activeSelf)
                {
                    ViewListPanel(TrainListPanel);
                }
                if (RouteListPanel.activeSelf)
                {
                    ViewListPanel(RouteListPanel);
                }
                if (StationListPanel.activeSelf)
                {
                    ViewListPanel(StationListPanel);
                }
            }
            mCurrentEditModeHandler.HandleEscape();
            if (!mCurrentEditModeHandler.IsActive())
            {
                ResetEditMode(EditMode.InGame);
            }
        }

        // Unlike the toolbar buttons, these hotkeys do not toggle: pressing B while already
        // building does nothing, because ResetEditMode returns early for the current mode.
        if (Input.GetKeyDown(KeyCode.B))
        {
            HelpButtonManager.OnBuildRailwayButtonClicked();
            ResetEditMode(EditMode.BuildRailway);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            HelpButtonManager.OnMakeRouteButtonClicked();
            ResetEditMode(EditMode.MakeRoutes);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            HelpButtonManager.OnTrainEditorButtonClicked();
            ResetEditMode(EditMode.TrainEditor);
        }

        // F1 works in any edit mode; the keys below apply only in in-game mode.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            ShowGameModeInformationPanel();
        }

        if (mCurrentEditModeHandler == mEditModeHandlerInGame)
        {
            if (Input.GetKeyDown(KeyCode.U))
            {
                OnOpenUpgradesButtonClick();
            }

            // P and Space toggle on the simulation speed's pause state, not on Game.Paused.
            if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Space))
            {
                if (Game.Speed.Paused)
                {
                    OnResumeGameSpeedButtonClick();
                }
                else
                {
                    OnPauseGameSpeedButtonClick();
                }
            }

            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                OnDecreaseGameSpeedButtonClick();
            }

            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus) ||
                Input.GetKeyDown(KeyCode.Equals))
            {
                OnIncreaseGameSpeedButtonClick();
            }
        }
    }

    /// <summary>
    /// Showing the panel greys out the menu and speed buttons; HideGameModeInformationPanel
    /// re-enables them only if the game is in in-game mode.
    /// </summary>
    private void ShowGameModeInformationPanel()
    {
        SetMenuSpeedButtonsInteractable(false);
        GameModeInfoPanelController.gameObject.SetActive(true);
        TooltipManager.Hide();
    }

    private void HideGameModeInformationPanel()
    {
        UpdateMenuSpeedButtonsInteractable();
        GameModeInfoPanelController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both buttons are only ever switched on here. The activeSelf test comes first, so once a
    /// button is showing its station count is no longer computed each frame.
    /// </summary>
    private void UpdateStationNoRouteIndicator()
    {
        if (!mNoRouteCargoStationButton.activeSelf &&
            mRailwayNetwork.mStationManager.StationCountNoRoutes(Train.Type.Cargo) > 0)
        {
            mNoRouteCargoStationButton.SetActive(true);
        }

        if (!mNoRouteCivicStationButton.activeSelf &&
            mRailwayNetwork.mStationManager.StationCountNoRoutes(Train.Type.Civic) > 0)
        {
            mNoRouteCivicStationButton.SetActive(true);
        }
    }

    private void SetMarkerActive(bool active)
    {
        StartMarker.SetActive(active);
        FinishMarker.SetActive(active);
        CursorMarker.SetActive(active);
        RouteMarkerGood.SetActive(active);
        RouteMarkerBad.SetActive(active);
        RouteMarkerStart.SetActive(active);
        DeleteRailwaySelection.SetActive(active);
    }

    /// <summary>
    /// Menu, speed and camera buttons are usable only while the in-game handler is current.
    /// </summary>
    private void UpdateMenuSpeedButtonsInteractable()
    {
        SetMenuSpeedButtonsInteractable(mCurrentEditModeHandler == mEditModeHandlerInGame);
    }

    /// <summary>
    /// The disabled look is a light grey of 200/255 ≈ 0.78 per channel at about 50% alpha (128/255
    /// ≈ 0.50); the enabled look is opaque white.
    /// </summary>
    private void SetMenuSpeedButtonsInteractable(bool interactable)
    {
        MenuButton.interactable = interactable;
        PauseGameSpeedButton.interactable = interactable;
        ResumeGameSpeedButton.interactable = interactable;
        FasterGameSpeedButton.interactable = interactable;
        SlowerGameSpeedButton.interactable = interactable;
        ZoomInButton.interactable = interactable;
        ZoomOutButton.interactable = interactable;
        RotateLeftButton.interactable = interactable;
        RotateRightButton.interactable = interactable;
        ResetRotationButton.interactable = interactable;
        if (interactable)
        {
            GameSpeedText.color = new Color(1, 1, 1, 1);
            MenuButtonText.color = new Color(1, 1, 1, 1);
        }
        else
        {
            GameSpeedText.color = new Color(200.0f / 255, 200.0f / 255, 200.0f / 255, 128.0f / 255);
            MenuButtonText.color = new Color(200.0f / 255, 200.0f / 255, 200.0f / 255, 128.0f / 255);
        }
    }

    /// <summary>
    /// Speed bookkeeping only applies on the edge between in-game and an edit mode. For example,
    /// going from running InGame to BuildRailway stores false and pauses; BuildRailway to
    /// MakeRoutes takes neither branch, so the speed stays paused; MakeRoutes back to InGame sees
    /// false and resumes. If the speed was already paused on leaving InGame, the stored true keeps
    /// it paused on return.
    /// </summary>
    private void ChangeCurrentEditMode(EditModeHandler newEditModeHandler)
    {
        if (newEditModeHandler == mEditModeHandlerInGame)
        {
            if (!GameSpeedWasPausedBeforeEditModeReset)
            {
                Game.Speed.Resume();
            }
        }
        else if (mCurrentEditModeHandler == mEditModeHandlerInGame)
        {
            GameSpeedWasPausedBeforeEditModeReset = Game.Speed.Paused;
            if (!GameSpeedWasPausedBeforeEditModeReset)
            {
                Game.Speed.PauseNow();
            }
        }

        // The outgoing handler is deactivated before the incoming one is activated, so the shared
        // marker objects end up owned by the new handler.
        mCurrentEditModeHandler.Deactivate();
        mCurrentEditModeHandler = newEditModeHandler;
        mCurrentEditModeHandler.Activate();
    }

    /// <summary>
    /// mEditMode and mCurrentEditModeHandler are kept in step only by ResetEditMode; changing one
    /// without the other would break the many handler comparisons in this class.
    /// </summary>
    EditMode mEditMode = EditMode.InGame;
    EditModeHandler mCurrentEditModeHandler;
    EditModeHandlerInGame mEditModeHandlerInGame;
    BuildRailwayEditModeHandler mBuildRailwayEditModeHandler;
    DeleteRailwayEditModeHandler mDeleteRailwayEditModeHandler;
    MakeRoutesEditModeHandler mMakeRoutesEditModeHandler;
    DeleteRouteEditModeHandler mDeleteRouteEditModeHandler;
    TrainEditorEditModeHandler mTrainEditorEditModeHandler;

    /// <summary>
    /// True only when OnMouseDown forwarded a press to the handler, so OnMouseUp never sends a
    /// release whose press started over UI; it is cleared on every mode change and after a right
    /// click.
    /// </summary>
    bool mMouseDownInjected = false;
    /// <summary>
    /// Records the speed state at the moment in-game mode was left, so that returning restores it
    /// instead of always resuming.
    /// </summary>
    bool GameSpeedWasPausedBeforeEditModeReset = false;
    internal EditMode GetEditMode()
    {
        return mEditMode;
    }
    /// <summary>
    /// Returns early for the current mode, so repeated requests cause no deactivate and activate
    /// cycle. Exactly one of the mode tests below matches, and the UI updates after it then act on
    /// the new handler.
    /// </summary>
    private void ResetEditMode(EditMode newMode)
    {
        if (newMode == mEditMode)
        {
            return;
        }

        mEditMode = newMode;
        mMouseDownInjected = false;

        if (mEditMode == EditMode.InGame)
        {
            ChangeCurrentEditMode(mEditModeHandlerInGame);
        }
        if (mEditMode == EditMode.BuildRailway)
        {
            ChangeCurrentEditMode(mBuildRailwayEditModeHandler);
        }
        if (mEditMode == EditMode.DeleteRailway)
        {
            ChangeCurrentEditMode(mDeleteRailwayEditModeHandler);
        }
        if (mEditMode == EditMode.MakeRoutes)
        {
            ChangeCurrentEditMode(mMakeRoutesEditModeHandler);
        }
        if (mEditMode == EditMode.DeleteRoute)
        {
            ChangeCurrentEditMode(mDeleteRouteEditModeHandler);
        }
        if (mEditMode == EditMode.TrainEditor)
        {
            ChangeCurrentEditMode(mTrainEditorEditModeHandler);
        }

        // The right-side buttons are restored in every mode except the train editor, which may
        // hide them below.
        if (mCurrentEditModeHandler != mTrainEditorEditModeHandler)
        {
            RightSideButtonActivator.UnHide();
        }

        if (mCurrentEditModeHandler == mEditModeHandlerInGame)
        {
            UpdateMenuSpeedButtonsInteractable();
            SetEditModeFrameActive(false);
            GameSpeedText.text = Game.Speed.GetSpeedString();
            ShowTrainStatistics();
            ShowListsButtons();
        }
        else
        {
            TooltipManager.Hide();
            if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
            {
                HideListsButtons();
                HideListsPanels();

                // On screens narrower than 1920 pixels the right-side buttons are hidden while the
                // train editor is open.
                if (UnityEngine.Screen.width < 1920)
                {
                    RightSideButtonActivator.Hide();
                }
            }
            else
            {
                ShowListsButtons();
            }
            // Here this always disables the buttons, since the current handler is not the in-game
            // one.
            UpdateMenuSpeedButtonsInteractable();
            SetEditModeFrameActive(true);
            HideTrainStatistics();
        }
    }

    /// <summary>
    /// Setting Game.Paused makes Update handle only Cancel, and the cursor is freed for the menu;
    /// OnResumeGameButtonClick confines it to the window again.
    /// </summary>
    public void OnPauseMenuButtonClick()
    {
        mPauseGameMenuPanel.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Game.Paused = true;
        SetMenuSpeedButtonsInteractable(false);
    }

    public void OnResumeGameButtonClick()
    {
        mPauseGameMenuPanel.SetActive(false);
        Cursor.lockState = CursorLockMode.Confined;
        Game.Paused = false;
        UpdateMenuSpeedButtonsInteractable();
    }

    public void OnQuitToMainMenuButtonClick()
    {
        OnGameLevelUnloading();
        // Time.timeScale is global in Unity and survives scene loads, so it is set back to normal
        // before loading.
        Time.timeScale = 1.0f;
        LevelLoader.LoadMainMenu();
        Game.Paused = false;
    }

    public void OnReloadLevelButtonClick()
    {
        OnGameLevelUnloading();
        Time.timeScale = 1.0f;
        LevelLoader.ReloadLevel();
        Game.Paused = false;
    }

    /// <summary>
    /// Clears the pause set by ShowGameOverPanel and lets the current game mode decide how play
    /// continues.
    /// </summary>
    public void OnContinuePlayingAfterGameOverButtonClick()
    {
        Game.Paused = false;
        Cursor.lockState = CursorLockMode.Confined;
        GameOverPanelController.gameObject.SetActive(false);
        Game.CurrentGameMode.ContinueAfterGameOver();
    }

    public void OnStopEditingGameModeButtonClick()
    {
        ResetEditMode(EditMode.InGame);
    }

    /// <summary>
    /// The toolbar buttons toggle: clicking the button of the active mode goes back to in-game
    /// mode. This button and the route and train editor buttons also notify the help manager, while
    /// the two delete buttons do not.
    /// </summary>
    public void OnRailwayButtonClick()
    {
        HelpButtonManager.OnBuildRailwayButtonClicked();
        if (mCurrentEditModeHandler == mBuildRailwayEditModeHandler)
        {
            ResetEditMode(EditMode.InGame);
        }
        else
        {
            ResetEditMode(EditMode.BuildRailway);
        }
    }

    public void OnRailwayDeleteButtonClick()
    {
        if (mCurrentEditModeHandler == mDeleteRailwayEditModeHandler)
        {
            ResetEditMode(EditMode.InGame);
        }
        else
        {
            ResetEditMode(EditMode.DeleteRailway);
        }
    }

    public void OnRouteButtonClick()
    {
        HelpButtonManager.OnMakeRouteButtonClicked();
        if (mCurrentEditModeHandler == mMakeRoutesEditModeHandler)
        {
            ResetEditMode(EditMode.InGame);
        }
        else
        {
            ResetEditMode(EditMode.MakeRoutes);
        }
    }

    public void OnRouteDeleteButtonClick()
    {
        if (mCurrentEditModeHandler == mDeleteRouteEditModeHandler)
        {
            ResetEditMode(EditMode.InGame);
        }
        else
        {
            ResetEditMode(EditMode.DeleteRoute);
        }
    }

    public void OnTrainEditorButtonClick()
    {
        HelpButtonManager.OnTrainEditorButtonClicked();
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            ResetEditMode(EditMode.InGame);
        }
        else
        {
            ResetEditMode(EditMode.TrainEditor);
        }
    }

    /// <summary>
    /// Wagon actions from the editor UI are ignored unless the train editor handler is current.
    /// </summary>
    public void OnRotateWagonButtonClick()
    {
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            mTrainEditorEditModeHandler.HandleRotateWagon();
        }
    }

    public void OnSelectWagonColorButtonClick()
    {
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            mTrainEditorEditModeHandler.HandleChangeWagonColor();
        }
    }

    /// <summary>
    /// Each speed button changes the speed, refreshes the speed text and then swaps which of the
    /// pause and resume buttons is visible.
    /// </summary>
    public void OnPauseGameSpeedButtonClick()
    {
        Game.Speed.Pause();
        GameSpeedText.text = Game.Speed.GetSpeedString();
        UpdatePauseResumeSpeedButtons();
    }

    public void OnResumeGameSpeedButtonClick()
    {
        Game.Speed.Resume();
        GameSpeedText.text = Game.Speed.GetSpeedString();
        UpdatePauseResumeSpeedButtons();
    }

    public void OnIncreaseGameSpeedButtonClick()
    {
        Game.Speed.IncreaseSpeed();
        GameSpeedText.text = Game.Speed.GetSpeedString();
        UpdatePauseResumeSpeedButtons();
    }

    public void OnDecreaseGameSpeedButtonClick()
    {
        Game.Speed.DecreaseSpeed();
        GameSpeedText.text = Game.Speed.GetSpeedString();
        UpdatePauseResumeSpeedButtons();
    }

    /// <summary>
    /// Exactly one of the two buttons is visible, and the paused label is updated with them.
    /// </summary>
    private void UpdatePauseResumeSpeedButtons()
    {
        ResumeGameSpeedButton.gameObject.SetActive(Game.Speed.Paused);
        PauseGameSpeedButton.gameObject.SetActive(!Game.Speed.Paused);
        UpdateGamePausedLabel();
    }

    public void OnZoomInButtonClick()
    {
        CameraController.ZoomIn();
    }

    public void OnZoomOutButtonClick()
    {
        CameraController.ZoomOut();
    }

    public void OnRotateLeftButtonClick()
    {
        CameraController.RotateLeft();
    }

    public void OnRotateRightButtonClick()
    {
        CameraController.RotateRight();
    }

    public void OnResetRotationButtonClick()
    {
        CameraController.ResetRotation();
    }

    public void OnTrainListButtonClick()
    {
        ViewListPanel(TrainListPanel);
    }

    public void OnRouteListButtonClick()
    {
        ViewListPanel(RouteListPanel);
    }

    public void OnStationListButtonClick()
    {
        ViewListPanel(StationListPanel);
    }

    /// <summary>
    /// Toggles the requested panel and closes the other two. For example, with the route list open,
    /// a train-list click gives Train true, Route false and Station false; a second train-list
    /// click turns Train false as well.
    /// </summary>
    private void ViewListPanel(GameObject panelToView)
    {
        TrainListPanel.SetActive(TrainListPanel == panelToView && !TrainListPanel.activeSelf);
        RouteListPanel.SetActive(RouteListPanel == panelToView && !RouteListPanel.activeSelf);
        StationListPanel.SetActive(StationListPanel == panelToView && !StationListPanel.activeSelf);
        HideTrainStatistics();
    }

    public void OnOpenTutorialButtonClick()
    {
        ShowTutorialPanel();
    }

    /// <summary>
    /// Both tutorial references must be set from outside first. A new slide is prepared before the
    /// panel is shown, and the menu and speed buttons are greyed out until HideTutorialPanel.
    /// </summary>
    internal void ShowTutorialPanel()
    {
        if (TutorialPanelController == null)
        {
            Debug.LogError("No TutorialPanelController set to game root.");
            return;
        }
        if (TutorialLauncher == null)
        {
            Debug.LogError("No TutorialLauncher set to game root.");
            return;
        }
        if (TutorialLauncher.NeedShowNewSlide)
        {
            TutorialPanelController.ShowNewSlide();
        }
        TutorialPanelController.gameObject.SetActive(true);
        SetMenuSpeedButtonsInteractable(false);
    }

    internal void HideTutorialPanel()
    {
        TutorialPanelController.gameObject.SetActive(false);
        UpdateMenuSpeedButtonsInteractable();
    }

    /// <summary>
    /// The upgrade panel sets Game.Paused, so Cancel in UpdateGamePaused closes it; closing it also
    /// refreshes the count on the open-upgrades button.
    /// </summary>
    public void OnOpenUpgradesButtonClick()
    {
        UpgradePanelController.gameObject.SetActive(true);
        UpgradePanelController.UpdateView();
        Game.Paused = true;
        SetMenuSpeedButtonsInteractable(false);
        TooltipManager.Hide();
    }

    public void OnCloseUpgradesButtonClick()
    {
        UpgradePanelController.gameObject.SetActive(false);
        Game.Paused = false;
        OpenUpgradePanelButtonController.UpdateCountIndicator();
        UpdateMenuSpeedButtonsInteractable();
    }

    public void OnShowGameModeInformationButtonClick()
    {
        ShowGameModeInformationPanel();
    }

    public void OnHideGameModeInformationButtonClick()
    {
        HideGameModeInformationPanel();
    }

    /// <summary>
    /// Called by the editor UI with the prefab to add; ignored outside train editor mode.
    /// </summary>
    public void HandleAddWagonButtonClick(GameObject wagonPrefab)
    {
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            mTrainEditorEditModeHandler.HandleAddWagon(wagonPrefab);
        }
    }

    public void HandleAddLocomotiveButtonClick(GameObject locomotivePrefab)
    {
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            mTrainEditorEditModeHandler.HandleAddLocomotive(locomotivePrefab);
        }
    }

    internal void HandleRunTrainFromDepoClick(Train train)
    {
        if (mCurrentEditModeHandler == mTrainEditorEditModeHandler)
        {
            mTrainEditorEditModeHandler.HandleRunTrainFromDepo(train);
        }
    }

    /// <summary>
    /// Unity sends the OnMouse events only for a collider on this GameObject. A press over UI is
    /// not forwarded and clears the flag, so the matching release is dropped as well.
    /// </summary>
    void OnMouseDown()
    {
        if (mCurrentEditModeHandler == null || Game.Paused)
        {
            return;
        }

        if (!EventSystem.current.IsPointerOverGameObject())
        {
            mCurrentEditModeHandler.HandleMouseDown();
            mMouseDownInjected = true;
        }
        else
        {
            mMouseDownInjected = false;
        }
    }

    /// <summary>
    /// If Game.Paused is set between press and release, the release is dropped and the flag stays
    /// true until the next press, right click or mode change.
    /// </summary>
    void OnMouseUp()
    {
        if (mCurrentEditModeHandler == null ||
            Game.Paused)
        {
            return;
        }

        if (mMouseDownInjected)
        {
            mCurrentEditModeHandler.HandleMouseUp();
        }
    }

    /// <summary>
    /// Unity sends this every frame while the pointer is over this object's collider; it becomes a
    /// move event unless the pointer is over UI.
    /// </summary>
    void OnMouseOver()
    {
        if (mCurrentEditModeHandler == null || Game.Paused)
        {
            return;
        }

        if (!EventSystem.current.IsPointerOverGameObject())
        {
            mCurrentEditModeHandler.HandleMouseMove();
        }
    }

    /// <summary>
    /// Every result window goes through ShowGameOverPanel first and then only changes the result
    /// text.
    /// </summary>
    internal void OpenGameDefeatWindow_Default()
    {
        ShowGameOverPanel();
        GameOverPanelController.SetGameResultText(TextMessages.GameResult.DefaultDefeat);
    }

    internal void OpenGameVictoryWindow_Default()
    {
        ShowGameOverPanel();
        GameOverPanelController.SetGameResultText(TextMessages.GameResult.DefaultVictory);
    }

    internal void OpenGameDefeatWindow_Evacuation()
    {
        ShowGameOverPanel();
        GameOverPanelController.SetGameResultText(TextMessages.GameResult.EvacuationDefeat);
    }

    internal void OpenGameVictroyWindow_Evacuation()
    {
        ShowGameOverPanel();
        GameOverPanelController.SetGameResultText(TextMessages.GameResult.EvacuationVictory);
    }

    internal void OpenGameOverWindow_Survival()
    {
        ShowGameOverPanel();
        GameOverPanelController.SetGameResultText(TextMessages.GameResult.SurvivalOver);
    }

    /// <summary>
    /// Setting Game.Paused makes Update handle only Cancel, which does not close this panel; the
    /// continue and level buttons are the only ways out.
    /// </summary>
    private void ShowGameOverPanel()
    {
        Cursor.lockState = CursorLockMode.None;
        GameOverPanelController.gameObject.SetActive(true);
        Game.Paused = true;
    }

    /// <summary>
    /// Plane.Raycast fails when the ray is parallel to the plane or points away from it; the method
    /// then reports false with a zero position.
    /// </summary>
    internal bool GetCollisionPlanePosition(Vector3 mousePosition, out Vector3 position)
    {
        Ray ray = MainCamera.ScreenPointToRay(mousePosition);
        float rayDistance;
        if (CollisionPlane.Raycast(ray, out rayDistance))
        {
            position = ray.GetPoint(rayDistance);
            return true;
        }

        position = Vector3.zero;
        return false;
    }

    internal bool GetCursorPosition(out Vector3 position)
    {
        return GetCollisionPlanePosition(Input.mousePosition, out position);
    }

    /// <summary>
    /// Snaps x and z to the nearest multiple of CellSize, then passes the result to the path grid's
    /// MakeValidCoord. For example, x = 23.7 gives 2.37, which rounds to 2, so x = 20; z = -15
    /// gives -1.5, which Mathf.Round takes to the even -2, so z = -20. The y value stays 0 from the
    /// plane.
    /// </summary>
    internal bool GetMarkerPosition(out Vector3 position)
    {
        Vector3 cursorPosition;
        if (GetCursorPosition(out cursorPosition))
        {
            cursorPosition.x = CellSize * Mathf.Round(cursorPosition.x / CellSize);
            cursorPosition.z = CellSize * Mathf.Round(cursorPosition.z / CellSize);
            position = mRailwayNetwork.mPathGrid.MakeValidCoord(cursorPosition);
            return true;
        }

        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Wagon colliders are switched on only for the length of this single raycast, which is masked
    /// to the locomotive and wagon layer, and are switched off again before returning.
    /// </summary>
    internal bool GetWagonUnderObjectCursor(out RaycastHit hit)
    {
        mTrainManager.EnableWagonColliders(true);
        Ray ray = MainCamera.ScreenPointToRay(Input.mousePosition);
        int layerMask = 1 << LayerMask.NameToLayer(GameObjectLayers.LocomotiveWagon);
        bool isHit = Physics.Raycast(ray, out hit, float.MaxValue, layerMask);
        mTrainManager.EnableWagonColliders(false);

        return isHit;
    }

    /// <summary>
    /// Maps the hit collider back to its train and wagon through the train manager; on a miss both
    /// outputs are null.
    /// </summary>
    internal bool GetTrainWagonUnderCursor(out Train train, out Train.Wagon wagon)
    {
        RaycastHit hit;
        if (GetWagonUnderObjectCursor(out hit))
        {
            GameObject hitObject = hit.collider.gameObject;
            return mTrainManager.FindTrainAndWagon(hitObject, out train, out wagon);
        }

        train = null;
        wagon = null;
        return false;
    }

    /// <summary>
    /// Same pattern as the wagon cast: sample colliders are enabled only for the cast, and the mask
    /// combines the plain and bridge railway sample layers.
    /// </summary>
    internal bool GetRailwaySampleUnderCursor(out GameObject rwSample)
    {
        RailwaySampleManager.EnableColliders(true);
        Ray ray = MainCamera.ScreenPointToRay(Input.mousePosition);
        int layerMask = 0
            | 1 << LayerMask.NameToLayer(GameObjectLayers.RailwaySamples)
            | 1 << LayerMask.NameToLayer(GameObjectLayers.RailwaySamplesBridge);
        RaycastHit hit;
        bool isHit = Physics.Raycast(ray, out hit, float.MaxValue, layerMask);
        RailwaySampleManager.EnableColliders(false);
        if (isHit)
        {
            rwSample = hit.collider.gameObject;
            return true;
        }

        rwSample = null;
        return false;
    }

    /// <summary>
    /// Uses integer arithmetic. For example, with WidthCells = 10, x = 20 becomes 20 / 10 + 5 = 7.
    /// Division truncates toward zero, so an unsnapped x = -15 gives -1 + 5 = 4, while the
    /// multiples of CellSize from GetMarkerPosition divide exactly. An odd width such as 11 offsets
    /// by 5.
    /// </summary>
    internal Vector2Int GetMarker2DPosition(Vector3 position)
    {
        return mRailwayNetwork.mPathGrid.MakeValidCoord(
            Mathf.RoundToInt(position.x) / (int)CellSize + WidthCells / 2, Mathf.RoundToInt(position.z) / (int)CellSize + HeightCells / 2);
    }

    /// <summary>
    /// The inverse direction: grid coordinate (7, 3) becomes MinCoord plus (70, 0, 30) with
    /// CellSize 10.
    /// </summary>
    internal Vector3 GetPointCoord3D(Vector2 coord)
    {
        return mRailwayNetwork.mPathGrid.MinCoord + new Vector3(coord.x * CellSize, 0, coord.y * CellSize);
    }

    internal void ShowInGameMessages(bool show)
    {
        mInGameMessagePanel.SetActive(show);
    }

    /// <summary>
    /// Setting a new mode message also hides any info message left over from before.
    /// </summary>
    internal void SetInGameMessage(string modeName, LanguageManager.String[] text)
    {
        InGameMessageContoller.SetModeName(modeName);
        InGameMessageContoller.SetMessageText(text);
        InGameMessageContoller.HideInfoMessage();
    }

    internal void SetInGameInfoMessage(string message)
    {
        InGameMessageContoller.SetInfoMessage(message);
    }

    internal void HideInGameInfoMessage()
    {
        InGameMessageContoller.HideInfoMessage();
    }

    /// <summary>
    /// Shows nothing when no train is selected; when statistics do appear, the list panels close so
    /// the two never overlap.
    /// </summary>
    internal void ShowTrainStatistics()
    {
        if (mTrainManager.SelectedTrain != null)
        {
            mTrainStatisticsPanel.SetActive(true);
            HideListsPanels();
        }
    }

    internal void HideTrainStatistics()
    {
        if (mTrainStatisticsPanel.activeSelf)
        {
            TrainStatisticsPanelController.Hide();
        }
    }

    internal void ShowRouteSelectPanel(bool show)
    {
        RouteSelectPanel.SetActive(show);
    }

    internal void UpdateRouteSelectPanel(IEnumerator<Route> routes)
    {
        RouteSelectPanelController.ShowRoutes(routes);
    }

    internal Route GetSelectedRoute()
    {
        return RouteSelectPanelController.GetSelectedRoute();
    }

    internal int GetSelectedRouteIndex()
    {
        return RouteSelectPanelController.GetSelectedRouteIndex();
    }

    /// <summary>
    /// The target's height is flattened to 0 before zooming.
    /// </summary>
    internal void ZoomCameraOnPosition(Vector3 position)
    {
        CameraController.Zoom(new Vector3(position.x, 0, position.z));
    }

    internal void ZoomCameraOnStation(Station station)
    {
        CameraController.Zoom(station.Position3D);
    }

    internal void FollowCamera(Train train)
    {
        CameraController.Follow(train);
    }

    internal void StopFollowingCamera()
    {
        CameraController.StopFollow();
    }

    internal void HideListsPanels()
    {
        StationListPanel.SetActive(false);
        RouteListPanel.SetActive(false);
        TrainListPanel.SetActive(false);
    }

    internal void HideListsButtons()
    {
        StationListButton.SetActive(false);
        RouteListButton.SetActive(false);
        TrainListButton.SetActive(false);
    }

    internal void ShowListsButtons()
    {
        StationListButton.SetActive(true);
        RouteListButton.SetActive(true);
        TrainListButton.SetActive(true);
    }

    /// <summary>
    /// The show and hide buttons swap, so exactly one of them is visible at a time.
    /// </summary>
    public void OnShowUIButtonClick()
    {
        PanelInGame.SetActive(true);
        HideUIButton.gameObject.SetActive(true);
        ShowUIButton.gameObject.SetActive(false);
    }

    public void OnHideUIButtonClick()
    {
        PanelInGame.SetActive(false);
        HideUIButton.gameObject.SetActive(false);
        ShowUIButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Greys out the menu and speed buttons while the video panel is open; closing the player
    /// restores them according to the current mode.
    /// </summary>
    internal void PlayVideoClip(LocalizedVideoClip localizedVideoClip)
    {
        VideoPlayerPanelController.PlayVideo(localizedVideoClip);
        VideoPlayerPanelController.gameObject.SetActive(true);
        SetMenuSpeedButtonsInteractable(false);
    }

    public void OnCloseVideoPlayerButtonClicked()
    {
        VideoPlayerPanelController.gameObject.SetActive(false);
        UpdateMenuSpeedButtonsInteractable();
    }
}
