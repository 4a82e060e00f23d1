// Part of the host, the stand-in for the Unity player and its scenes: SharedScene, loaded on top of every level (game root, camera, in-game UI).
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Rendering.PostProcessing;
using static Ui;

/// <summary>
/// Builds SharedScene in code: the game root with its managers, the map collider, the edit markers,
/// the camera rig, and the whole in-game canvas. Each helper builds one panel inactive and returns
/// it or its controller, and Build stores these on GameRoot and the managers by field name.
/// </summary>
internal static class SharedScene
{
    /// <summary>
    /// The builder is only registered here. Engine runs it when a scene named SharedScene is
    /// loaded.
    /// </summary>
    internal static void Register() => Engine.RegisterScene("SharedScene", Build);

    static void Build()
    {
        // The level is 1-based. It is CurrentLevelData.Index + 1, or 1 when no level data is set.
        // For example, Index 0 gives level 1, which reads LevelScenes.Cells[0].
        int level = LevelLoader.CurrentLevelData != null ? LevelLoader.CurrentLevelData.Index + 1 : 1;

        // The game root first: its Awake resets the game before the panels' Awake / OnEnable, and its Start runs first.
        var root = Go<GameRoot>("GameRoot");
        var rootGo = root.gameObject;
        // These components are added to the GameRoot object, so they share its GameObject with the
        // root.
        var network = rootGo.AddComponent<RailwayNetwork>();
        var help = rootGo.AddComponent<HelpButtonManager>();
        var quality = rootGo.AddComponent<GraphicsQualityController>();
        var upgrades = rootGo.AddComponent<UpgradeManager>();
        // TrainManager and TooltipManager are fetched, not added, so they must already be on the
        // object. If one is missing, Unity's GetComponent returns null and the Set calls below
        // receive null. RailwaySamplePool and RouteManager are fetched the same way.
        var trains = rootGo.GetComponent<TrainManager>();
        var tooltips = rootGo.GetComponent<TooltipManager>();
        // The map under the whole grid: mouse messages reach GameRoot through this collider (top face at y = 0).
        var map = rootGo.AddComponent<BoxCollider>();
        // The box is centred under the origin. The footprint has 20 cells more than the level grid
        // on each axis. For example, with 40 by 30 cells and a CellSize of 10, the box is 600 by
        // 500 wide and 1 high.
        map.center = new Vector3(0f, -0.5f, 0f);
        map.size = new Vector3((LevelScenes.Cells[level - 1].x + 20) * LevelScenes.CellSize, 1f, (LevelScenes.Cells[level - 1].y + 20) * LevelScenes.CellSize);

        // Offsets and grid texts are built for every level, not just the current one. Index i
        // holds level i + 1, and the grid assets are named Level_1, Level_2 and so on.
        var offsets = new Vector3[LevelScenes.Cells.Length];
        var grids = new TextAsset[LevelScenes.Cells.Length];
        for (int i = 0; i < offsets.Length; i++)
        {
            offsets[i] = LevelScenes.Offset(i + 1);
            grids[i] = new TextAsset(LevelScenes.GridText(i + 1)) { name = "Level_" + (i + 1) };
        }
        // Set takes pairs of field name and value after the target. Here it fills four
        // RailwayNetwork fields in one call.
        Set(network, "OffsetArray", offsets, "mPathGridPointDataArray", grids,
            "StationPointIndicatorPrefab", Prefabs.StationPointIndicator, "StationIndicatorPrefab", Prefabs.StationIndicator);

        var pool = rootGo.GetComponent<RailwaySamplePool>();
        // One sample per SampleType value. The field name is Sample plus the value's name, and the
        // prefab is taken from Prefabs.Samples at the value's integer. Prefabs.Samples therefore
        // needs an entry at every integer the enum uses.
        foreach (RailwaySamplePool.SampleType t in Enum.GetValues(typeof(RailwaySamplePool.SampleType)))
            Set(pool, "Sample" + t, Prefabs.Samples[(int)t]);
        Set(rootGo.GetComponent<RouteManager>(), "RouteViewObjectPrefabs", Prefabs.RouteViews, "RoutePreviewImages", Prefabs.RoutePreviewImages);
        // All of the train manager's prefabs, images and indicators come from Prefabs. The field
        // names are plain strings, so the compiler does not check them against TrainManager.
        Set(trains, "WagonInstances", Prefabs.Wagons, "LocomotiveInstances", Prefabs.Locomotives, "WagonImages", Prefabs.WagonImages,
            "LocomotiveImages", Prefabs.LocomotiveImages, "TrainInDepoListElementPrefab", Prefabs.TrainInDepoListElement,
            "CoalCargoInstances", Prefabs.CoalCargo, "UniqueCoalCargoInstances", Prefabs.UniqueCoalCargo, "ContainerCargoInstances", Prefabs.ContainerCargo,
            "PassengersLoadIndicatoInstance", Prefabs.PassengersLoaded, "CoalLoadIndicatorInstance", Prefabs.CoalLoaded,
            "OilLoadIndicatorInstance", Prefabs.OilLoaded, "ContainerLoadIndicatorInstance", Prefabs.ContainerLoaded,
            "MoneyEarnedIndicatorInstance", Prefabs.MoneyEarned, "TrainIndicatorPrefab", Prefabs.TrainIndicator);
        // Gives HelpButtonManager the three help video prefabs. The help buttons that call it are
        // built in Hud.
        Set(help, "BuildRailwayVideoPrefab", Prefabs.BuildRailwayVideo, "MakeRoutesVideoPrefab", Prefabs.MakeRoutesVideo,
            "TrainEditorVideoPrefab", Prefabs.TrainEditorVideo);

        // Markers of the edit modes: no colliders, so the mouse ray keeps reaching the map.
        var finish = Box("FinishMarker", new Vector3(3f, 3f, 3f));
        // Only the finish marker gets a controller, which carries the price indicator. The other
        // markers are bare boxes.
        Set(finish.AddComponent<RailwayBuilderFinishMarkerController>(), "PriceIndicatorInstance", Prefabs.PriceIndicator);
        var selection = Box("DeleteRailwaySelection", Vector3.one);
        // The start, finish and route markers are 3 units on each side, the cursor is 2, and the
        // delete selection is 1. The finish marker and the selection are passed as the variables
        // created above, so GameRoot holds the same objects.
        Set(root, "StartMarker", Box("StartMarker", new Vector3(3f, 3f, 3f)), "FinishMarker", finish, "CursorMarker", Box("CursorMarker", new Vector3(2f, 2f, 2f)),
            "RouteMarkerGood", Box("RouteMarkerGood", new Vector3(3f, 3f, 3f)), "RouteMarkerBad", Box("RouteMarkerBad", new Vector3(3f, 3f, 3f)),
            "RouteMarkerStart", Box("RouteMarkerStart", new Vector3(3f, 3f, 3f)), "DeleteRailwaySelection", selection);

        // Camera rig: target (moves on the ground) -> rotation (pitch and yaw) -> camera (pulled back along its z).
        var cameraController = Go<CameraController>("CameraTarget");
        var rotation = Go("CameraRotation", cameraController.transform);
        var camera = Go<Camera>("MainCamera", rotation.transform);
        camera.gameObject.tag = "MainCamera";
        // Tilts the rotation node 55 degrees about x. Its local forward (0,0,1) then points to (0,
        // -sin 55, cos 55) in world space, so the rig looks down at the target.
        rotation.transform.localRotation = Quaternion.Euler(55f, 0f, 0f);
        // With that 55-degree tilt, the local offset (0, 0, -200) puts the camera about 163.8
        // units above the target and 114.7 units behind it. Changing the distance or the pitch
        // changes both numbers.
        camera.transform.localPosition = new Vector3(0f, 0f, -200f);
        // CameraTarget is the controller's own GameObject, so moving the target moves the whole
        // rig, rotation node and camera included.
        Set(cameraController, "CameraTarget", cameraController.gameObject, "CameraRotation", rotation, "Camera", camera, "mRailwayNetwork", network);
        // The post-process volume sits on its own object, while the post-process layer must be on
        // the camera that renders. The low-quality water material is a new, empty material that
        // only has a name.
        Set(quality, "PostProcessVolume", Go<PostProcessVolume>("PostProcessVolume"), "PostProcessLayer", camera.gameObject.AddComponent<PostProcessLayer>(),
            "LowQualityWater", new Material { name = "LowQualityWater" });
        Set(root, "MainCamera", camera, "CameraController", cameraController, "HighlightBigButtonPrefab", Prefabs.HighlightBigButton);

        // The in-game UI needs its own EventSystem, because this scene creates one just as the
        // main menu scene does.
        Go<EventSystem>("EventSystem");
        var fps = Go<FPSController>("FPSCounter");
        // The FPS text is a child of the counter object and is wired into the counter's field.
        Set(fps, "FpsText", Kit.Text("FpsText", fps.transform));

        var canvas = Go<Canvas>("InGameCanvas");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.gameObject.AddComponent<CanvasScaler>();
        canvas.gameObject.AddComponent<CanvasScalerContoller>();
        // The toggle controller gets the canvas it sits on.
        Set(canvas.gameObject.AddComponent<UIToggleController>(), "Canvas", canvas);
        var ui = canvas.transform;

        // The head-up panel is a canvas child. Hud fills it and also receives the canvas itself,
        // because the upgrade panel goes directly under the canvas.
        var hud = Go("PanelInGame", ui);
        Hud(root, hud.transform, ui, help, upgrades);
        // The hide button is inside PanelInGame, but the show button is a direct child of the
        // canvas. If PanelInGame is deactivated, the show button keeps its own active state and
        // can still be clicked.
        Set(root, "PanelInGame", hud, "HideUIButton", Btn("HideUIButton", hud.transform, root.OnHideUIButtonClick, "HideUI"),
            "ShowUIButton", Btn("ShowUIButton", ui, root.OnShowUIButtonClick, "ShowUI"));
        // The frame, the return button and the paused label are direct canvas children, stored on
        // the root as GameObjects.
        Set(root, "InGameFrame", Go("InGameFrame", ui), "ReturnToGameButton", Btn("ReturnToGameButton", ui, root.OnStopEditingGameModeButtonClick).gameObject,
            "GamePausedLabel", Label("GamePausedLabel", ui, "GamePaused").gameObject);

        // The info panel is built first because TrainEditorPanel needs it.
        var info = LocoWagonInfoPanel(ui, trains);
        var routeSelect = Go<RouteSelectPanelController>("RouteSelectPanel", ui, false);
        Set(routeSelect, "RoutePriviewPrefab", Prefabs.RoutePreview);
        // C# evaluates these arguments left to right, so the panels are created in this order.
        // GameModeInfoPanel reads root.BuildRailwayButton, MakeRouteButton and TrainEditorButton,
        // so it depends on Hud having already set the root's button fields.
        Set(root, "mLocoWagonInfoPanel", info.gameObject, "mTrainEditorPanel", TrainEditorPanel(root, ui, trains, info, upgrades),
            "EditedTrainInfoPanelController", EditedTrainInfoPanel(ui), "mTrainColorSelectPanel", ColorSelectPanel(ui), "RouteSelectPanel", routeSelect.gameObject,
            "mInGameMessagePanel", InGameMessagePanel(ui), "mTrainStatisticsPanel", TrainStatisticsPanel(ui), "mPopUpMessagePanel", PopUpMessagePanel(ui),
            "GameModeInfoPanelController", GameModeInfoPanel(root, ui), "VideoPlayerPanelController", VideoPlayerPanel(root, ui),
            "mPauseGameMenuPanel", PauseMenu(root, ui), "GameOverPanelController", GameOverPanel(root, ui));

        // The tooltip panel is a canvas child holding the message controller. TooltipManager gets
        // both the controller and the panel.
        var tooltipPanel = Go("TooltipMessagePanel", ui);
        var tooltip = Go<TooltipMessageController>("TooltipMessage", tooltipPanel.transform);
        // MessageBoxResizerText and MessageText are created as Texts under the message object.
        Texts(tooltip, tooltip.transform, "MessageBoxResizerText", "MessageText");
        Set(tooltip, "MessageBackgroundImage", tooltip.gameObject.AddComponent<Image>());
        Set(tooltips, "MessageController", tooltip, "TooltipMessagePanel", tooltipPanel);

        // TutorialPanelRoot is only an empty canvas child. The launcher receives just the panel
        // prefab.
        Go("TutorialPanelRoot", ui);
        // The launcher sits on a top-level object, outside the canvas.
        Set(Go<TutorialLauncher>("TutorialLauncher"), "TutorialPanelPrefab", Prefabs.TutorialPanel);
    }

    /// Texts with a tooltip each: pairs of field name and TextMessages.Tooltips key.
    static void TipTexts(object target, Transform parent, params string[] fieldTipPairs)
    {
        // The arguments are read two at a time, as field name and tooltip key. For example, the
        // pair CurrentMoneyText, CurrentMoney gives a Text named CurrentMoneyText, with the
        // tooltip key CurrentMoney, stored in the target's CurrentMoneyText field.
        for (int i = 0; i < fieldTipPairs.Length; i += 2)
        {
            var text = Kit.Text(fieldTipPairs[i], parent);
            Tip(text.gameObject, fieldTipPairs[i + 1]);
            Kit.Set(target, fieldTipPairs[i], text);
        }
    }

    /// <summary>
    /// Makes a button with no listener, adds the controller T to it, and then wires the click to
    /// the method that call picks on that new controller. The controller must exist before the
    /// listener can be bound, hence the Func and the out parameter.
    /// </summary>
    static GameObject Button<T>(string name, Transform parent, Func<T, UnityEngine.Events.UnityAction> call, string tooltip, out T controller) where T : Component
    {
        // Btn gets false as its last argument. Several callers call SetActive(true) on the result
        // afterwards.
        var b = Btn(name, parent, null, tooltip, false);
        controller = b.gameObject.AddComponent<T>();
        b.onClick.AddPersistentListener(call(controller));
        return b.gameObject;
    }

    /// The head-up display: statistics, speed and camera buttons, mode buttons, lists, the modes' station buttons, help buttons.
    static void Hud(GameRoot root, Transform hud, Transform ui, HelpButtonManager help, UpgradeManager upgrades)
    {
        // The statistics panel is active from the start, while the detailed panel is created
        // inactive.
        var stats = Go<StatisticsPanelController>("StatisticsPanel", hud);
        TipTexts(stats, stats.transform, "PassengersDeliveredText", "PassengersDelivered", "CoalDeliveredText", "CoalDelivered",
            "ContainerDeliveredText", "ContainerDelivered", "OilDeliveredText", "OilDelivered", "CurrentMoneyText", "CurrentMoney", "CurrentGameTimeText", "GameTime");
        var detailed = Go<DetailedStatisticsPanelController>("DetailedStatisticsPanel", hud, false);
        TipTexts(detailed, detailed.transform, "PassengersAwaitText", "PassengersAwaitsOnStations", "CoalAwaitText", "CoalAwaitsOnStations",
            "ContainerAwaitText", "ContaintersAwaitsOnStations", "OilAwaitText", "OilAwaitsOnStations", "TotalIncomeText", "TotalIncome");
        var win = Go("WinConditionsIndicator", detailed.transform);
        // These Texts are children of the win-conditions indicator, but their fields are set on
        // the detailed statistics controller.
        TipTexts(detailed, win.transform, "PassengersLeftText", "PassengersTransferLeftToWin", "TotalCargoLeftText", "CargoTransferLeftToWin", "TimeLeftText", "TimeLeft");
        Set(detailed, "WinConditionsIndicator", win);
        // The button's controller receives the detailed panel and two sprite fields, and the
        // button is made active here.
        Button<DetailedStatisticsButtonController>("DetailedStatisticsButton", hud, c => c.ButtonClicked, null, out var more).SetActive(true);
        Set(more, "DetailedStatisticsPanel", detailed.gameObject);
        SpriteFields(more, "MoreStatsSprite", "LessStatsSprite");

        var menu = Btn("MenuButton", hud, root.OnPauseMenuButtonClick);
        // The menu button's caption is the fixed string II, not a translation key.
        Kit.Text("MenuButtonText", menu.transform, "II");
        // The game speed, zoom and rotation buttons each call their GameRoot handler, carry a
        // tooltip key, and are stored on the root under their own names.
        Set(root, "DetailedStatisticsPanel", detailed.gameObject, "GameSpeedText", Kit.Text("GameSpeedText", hud), "MenuButton", menu,
            "PauseGameSpeedButton", Btn("PauseGameSpeedButton", hud, root.OnPauseGameSpeedButtonClick, "PauseGameSpeed"),
            "ResumeGameSpeedButton", Btn("ResumeGameSpeedButton", hud, root.OnResumeGameSpeedButtonClick, "ResumeGameSpeed"),
            "FasterGameSpeedButton", Btn("FasterGameSpeedButton", hud, root.OnIncreaseGameSpeedButtonClick, "IncreaseGameSpeed"),
            "SlowerGameSpeedButton", Btn("SlowerGameSpeedButton", hud, root.OnDecreaseGameSpeedButtonClick, "DecreaseGameSpeed"),
            "ZoomInButton", Btn("ZoomInButton", hud, root.OnZoomInButtonClick, "ZoomIn"), "ZoomOutButton", Btn("ZoomOutButton", hud, root.OnZoomOutButtonClick, "ZoomOut"),
            "RotateLeftButton", Btn("RotateLeftButton", hud, root.OnRotateLeftButtonClick, "TurnLeft"),
            "RotateRightButton", Btn("RotateRightButton", hud, root.OnRotateRightButtonClick, "TurnRight"),
            "ResetRotationButton", Btn("ResetRotationButton", hud, root.OnResetRotationButtonClick, "ResetRotation"));
        // The game mode info button is only created and wired to its handler; no field keeps it.
        Btn("GameModeInfoButton", hud, root.OnShowGameModeInformationButtonClick, "GameModeInfo");

        // The upgrade button is kept in a variable because it also hosts the panel-opening
        // controller and parents the CountIndicator.
        var upgradeButton = Btn("UpgradeButton", hud, root.OnOpenUpgradesButtonClick, "Upgrades");
        Set(root, "_OpenTutorialButton", Btn("OpenTutorialButton", hud, root.OnOpenTutorialButtonClick, "OpenTutorial").gameObject,
            "_BuildRailwayButton", Btn("BuildRailwayButton", hud, root.OnRailwayButtonClick, "BuildRailway").gameObject,
            "DeleteRailwayButton", Btn("DeleteRailwayButton", hud, root.OnRailwayDeleteButtonClick, "DeleteRailway").gameObject,
            "_MakeRouteButton", Btn("MakeRouteButton", hud, root.OnRouteButtonClick, "MakeRoutes").gameObject,
            "DeleteRouteButton", Btn("DeleteRouteButton", hud, root.OnRouteDeleteButtonClick, "DeleteRoutes").gameObject,
            "_TrainEditorButton", Btn("TrainEditorButton", hud, root.OnTrainEditorButtonClick, "TrainEditor").gameObject,
            "UpgradeButton", upgradeButton.gameObject);
        // The upgrade panel is built under the canvas, not the head-up panel. The opening
        // controller and the root both get the same panel controller.
        var upgradePanel = UpgradePanel(root, ui);
        var open = upgradeButton.gameObject.AddComponent<OpenUpgradePanelButtonController>();
        var count = Go("CountIndicator", upgradeButton.transform);
        Set(open, "CountIndicator", count, "CountText", Kit.Text("CountText", count.transform), "UpgradePanelController", upgradePanel);
        Set(root, "OpenUpgradePanelButtonController", open, "UpgradePanelController", upgradePanel);

        // Each list panel is built under the head-up panel, created inactive by its builder, and
        // stored on the root next to the button that calls the root's handler.
        Set(root, "TrainListButton", Btn("TrainListButton", hud, root.OnTrainListButtonClick, "TrainList").gameObject, "TrainListPanel", TrainListPanel(hud),
            "RouteListButton", Btn("RouteListButton", hud, root.OnRouteListButtonClick, "RouteList").gameObject, "RouteListPanel", RouteListPanel(hud),
            "StationListButton", Btn("StationListButton", hud, root.OnStationListButtonClick, "StationList").gameObject, "StationListPanel", StationListPanel(hud));

        // One no-route button per train type. The type is set on the controller together with its
        // count Text.
        Set(root, "mNoRouteCivicStationButton", NoRouteButton("NoRouteCivicStationButton", hud, Train.Type.Civic, "CivicStationNoRoutes"),
            "mNoRouteCargoStationButton", NoRouteButton("NoRouteCargoStationButton", hud, Train.Type.Cargo, "CargoStationNoRoutes"));
        Button<EvacuationStationButtonController>("CivicEvacuationStationButton", hud, c => c.OnViewStationButtonPressed, "CivicStationEvacuation", out var civic);
        Button<EvacuationStationButtonController>("CargoEvacuationStationButton", hud, c => c.OnViewStationButtonPressed, "CargoStationEvacuation", out var cargo);
        // The evacuation indicator is created inactive, and its two Texts each get a tooltip.
        var evacuation = Go("EvacuationIndicatorPanel", hud, false);
        var timeLeft = Kit.Text("EvacuationTimeLeftText", evacuation.transform);
        var passengersLeft = Kit.Text("EvacuationPassengersLeftText", evacuation.transform);
        Tip(timeLeft.gameObject, "EvacuationTimeLeft");
        Tip(passengersLeft.gameObject, "PassengersLeftToEvacuate");
        Button<SurvivalOverflowStationButtonController>("SurvivalOverflowStationButton", hud, c => c.OnViewStationButtonPressed, "StationOverflowIndicator", out var overflow);
        var overflowCount = Go("CountIndicator", overflow.transform);
        // The overflow button holds a timer Text and a CountIndicator, and the indicator holds its
        // own CountText.
        Set(overflow, "TimerText", Kit.Text("TimerText", overflow.transform), "CountIndicator", overflowCount, "CountText", Kit.Text("CountText", overflowCount.transform));
        Set(root, "CivicEvacuationStationButtonController", civic, "CargoEvacuationStationButtonController", cargo, "EvacuationIndicatorPanel", evacuation,
            "EvacuationIndicatorTimeLeftText", timeLeft, "EvacuationIndicatorPassengersLeftText", passengersLeft, "SurvivalOverflowStationButtonController", overflow);

        // Each name is both the button object's name and the HelpButtonManager field that receives
        // it. Each button also gets the manager back, so the two are linked both ways.
        foreach (string name in new[] { "BuildRailwayHelpButton", "MakeRoutesHelpButton", "TrainEditorHelpButton" })
        {
            Button<HelpButton>(name, hud, c => c.OnButtonClicked, null, out var button);
            Set(button, "HelpButtonManager", help);
            Set(help, name, button);
        }
    }

    /// <summary>
    /// The controller is typed NoRouteStationButtonController. TrainType picks which stations it
    /// counts, and the count Text goes under the button.
    /// </summary>
    static GameObject NoRouteButton(string name, Transform parent, Train.Type type, string tooltip)
    {
        var go = Button<NoRouteStationButtonController>(name, parent, c => c.OnViewStationButtonPressed, tooltip, out var c);
        Set(c, "TrainType", type, "StationCountText", Kit.Text("StationCountText", go.transform));
        return go;
    }

    static UpgradePanelController UpgradePanel(GameRoot root, Transform parent)
    {
        // The upgrade panel starts inactive and holds the shared description and unlock-condition
        // Texts.
        var c = Go<UpgradePanelController>("UpgradePanel", parent, false);
        var t = c.transform;
        Label("UpgradesTitle", t, "Upgrades");
        Texts(c, t, "UpgradeDescriptionText", "UnlockConditionText");
        Label("CloseUpgradesButtonText", Btn("CloseUpgradesButton", t, root.OnCloseUpgradesButtonClick).transform, "Close");
        foreach (UpgradeManager.UpgradeType type in Enum.GetValues(typeof(UpgradeManager.UpgradeType)))
        {
            // One button per UpgradeType value, named after the value, for example a value X gives
            // XUpgradeButton. Each button is made active, although the panel around it starts
            // inactive.
            var b = Button<UpgradeButtonController>(type + "UpgradeButton", t, u => u.OnBuyUpgradeButtonClick, null, out var u);
            b.SetActive(true);
            Texts(u, b.transform, "PriceText");
            Objs(u, b.transform, "MoneyImage", "UpgradeBoughtImage", "UpgradeLockedImage");
            // Each upgrade button gets three sprites for the available state and one sprite for
            // the unavailable state, plus the type and the panel controller.
            Set(u, "UpgradeType", type, "UpgradePanelController", c, "UpgradeAvailableSprites", Sprites(3), "UpgradeNotAvailableSprite", Kit.Sprite());
        }
        return c;
    }

    static GameObject TrainListPanel(Transform parent)
    {
        // The trains list starts inactive. Ordering by number starts on, and both type filters
        // start on.
        var c = Go<TrainListPanelController>("TrainListPanel", parent, false);
        var t = c.transform;
        Label("TrainsTitle", t, "Trains");
        Toggle byNumber = Tgl("OrderByNumberToggle", t, c.OnTrainOrderToggleGroupChanged, true, "TrainOrderByNumber"),
            byIncome = Tgl("OrderByIncomeToggle", t, c.OnTrainOrderToggleGroupChanged, false, "TrainOrderByIncome"),
            byTime = Tgl("OrderByTimeToggle", t, c.OnTrainOrderToggleGroupChanged, false, "TrainOrderByTime"),
            bySpeed = Tgl("OrderBySpeedToggle", t, c.OnTrainOrderToggleGroupChanged, false, "TrainOrderBySpeed");
        // The four order toggles are grouped together, and all of them call the same handler.
        Kit.OneOn(byNumber, byIncome, byTime, bySpeed);
        Set(c, "TrainListViewContent", Go("TrainListViewContent", t), "CivicTrainListElementInstance", Prefabs.CivicTrainListElement,
            "CargoTrainListElementInstance", Prefabs.CargoTrainListElement, "NoTrainsLabel", Label("NoTrainsLabel", t, "TrainListIsEmpty"),
            "CivicTrainFilter", Tgl("CivicTrainFilter", t, c.OnCivicTrainFilterToggleChanged, true, "TrainFilterCivic"),
            "CargoTrainFilter", Tgl("CargoTrainFilter", t, c.OnCargoTrainFilterToggleChanged, true, "TrainFilterCargo"),
            "OrderByNumberToggle", byNumber, "OrderByIncomeToggle", byIncome, "OrderByTimeToggle", byTime, "OrderBySpeedToggle", bySpeed);
        return c.gameObject;
    }

    static GameObject RouteListPanel(Transform parent)
    {
        // Ordering by number starts on, and the civic, cargo and empty route filters all start on.
        var c = Go<RouteListPanelController>("RouteListPanel", parent, false);
        var t = c.transform;
        Label("RoutesTitle", t, "Routes");
        Toggle byNumber = Tgl("RouteOrderByNumberToggle", t, c.OnRouteOrderChanged, true, "RouteOrderByNumber"),
            byIncome = Tgl("RouteOrderByIncomeToggle", t, c.OnRouteOrderChanged, false, "RouteOrderByIncome"),
            byTrains = Tgl("RouteOrderByTrainsCountToggle", t, c.OnRouteOrderChanged, false, "RouteOrderByTrainsCount"),
            byLength = Tgl("RouteOrderByLengthToggle", t, c.OnRouteOrderChanged, false, "RouteOrderByLength");
        // The four route order toggles are grouped, and all of them call OnRouteOrderChanged.
        Kit.OneOn(byNumber, byIncome, byTrains, byLength);
        Set(c, "RouteListViewContent", Go("RouteListViewContent", t), "RouteListElementInstance", Prefabs.RouteListElement,
            "NoRoutesLabel", Label("NoRoutesLabel", t, "RouteListIsEmpty"),
            "CivicRouteFilter", Tgl("CivicRouteFilter", t, c.OnRouteFilterChanged, true, "RouteFilterCivic"),
            "CargoRouteFilter", Tgl("CargoRouteFilter", t, c.OnRouteFilterChanged, true, "RouteFilterCargo"),
            "EmptyRouteFilter", Tgl("EmptyRouteFilter", t, c.OnRouteFilterChanged, true, "RouteFilterEmpty"),
            "OrderByNumberToggle", byNumber, "OrderByIncomeToggle", byIncome, "OrderByTrainsCountToggle", byTrains, "OrderByLengthToggle", byLength);
        return c.gameObject;
    }

    static GameObject StationListPanel(Transform parent)
    {
        var c = Go<StationListController>("StationListPanel", parent, false);
        var t = c.transform;
        // Unlike the other list panels, the station list is moved 700 units right of its parent.
        t.localPosition = new Vector3(700f, 0f, 0f);
        Label("StationsTitle", t, "Stations");
        Toggle byNumber = Tgl("StationOrderByNumberToggle", t, c.OnStationOrderToggleGroupChanged, true, "StationOrderByNumber"),
            byPassengers = Tgl("StationOrderByPassengersToggle", t, c.OnStationOrderToggleGroupChanged, false, "StationOrderByPassengers"),
            byCargo = Tgl("StationOrderByCargoToggle", t, c.OnStationOrderToggleGroupChanged, false, "StationOrderByCargo");
        // Ordering by number starts on, and the civic, cargo and opened filters all start on.
        Kit.OneOn(byNumber, byPassengers, byCargo);
        Set(c, "StationListContent", Go("StationListContent", t), "CivicStationListElementInstance", Prefabs.CivicStationListElement,
            "CargoStationListElementInstance", Prefabs.CargoStationListElement, "NoStationsLabel", Label("NoStationsLabel", t, "NoStationsMatchingFilter"),
            "CivicStationFilter", Tgl("CivicStationFilter", t, c.OnCivicStationsFilterChanged, true, "StationFilterCivic"),
            "CargoStationFilter", Tgl("CargoStationFilter", t, c.OnCargoStationsFilterChanged, true, "StationFilterCargo"),
            "OpenedStationFilter", Tgl("OpenedStationFilter", t, c.OnOpenedStationsFilterChanged, true, "StationFilterOpened"),
            "OrderByNumberToggle", byNumber, "OrderByPassengersToggle", byPassengers, "OrderByCargoToggle", byCargo);
        return c.gameObject;
    }

    static LocoWagonInfoPanelController LocoWagonInfoPanel(Transform parent, TrainManager trains)
    {
        var c = Go<LocoWagonInfoPanelController>("LocoWagonInfoPanel", parent, false);
        var t = c.transform;
        // The name label starts with the key Wagon. The weight labels are stored as GameObjects,
        // the indicators as labels.
        Set(c, "LocoWagonNameText", Label("LocoWagonNameText", t, "Wagon"), "CargoImage", Kit.Image("CargoImage", t),
            "WeightLabel", Label("WeightLabel", t, "Weight").gameObject, "PoolWeightLabel", Label("PoolWeightLabel", t, "PoolWeight").gameObject,
            "CanBeInterlockedIndicator", Label("CanBeInterlockedIndicator", t, "CanBeInterlocked"),
            "CanBeRotatedIndicator", Label("CanBeRotatedIndicator", t, "CanBeRotated"), "TrainManager", trains);
        Texts(c, t, "PriceText", "CargoCapacityText", "MaxSpeedText", "WeightText");
        // Four sprite fields, one for each cargo type.
        SpriteFields(c, "PassengersSprite", "CoalSprite", "OilSprite", "ContainerSprite");
        return c;
    }

    /// The train editor: a button per locomotive / wagon kind in three lists (upgrade kinds hidden until bought), the depot list.
    static GameObject TrainEditorPanel(GameRoot root, Transform parent, TrainManager trains, LocoWagonInfoPanelController info, UpgradeManager upgrades)
    {
        var c = Go<TrainEditorPanelController>("TrainEditorPanel", parent, false);
        var t = c.transform;
        // The three lists are indexed 0, 1 and 2 in the order of names, and their fields are
        // numbered from 1: LocoWagonScrollView1, 2 and 3.
        var lists = new Transform[3];
        string[] names = { "LocomotivesScrollView", "CivicWagonsScrollView", "CargoWagonsScrollView" };
        for (int i = 0; i < lists.Length; i++)
        {
            var view = Go<LocoWagonScrollViewController>(names[i], t);
            Set(view, "LocoWagonInfoPanelController", info);
            Set(c, "LocoWagonScrollView" + (i + 1), view.gameObject);
            lists[i] = view.transform;
        }
        // Prefabs.KindPrefabs is read at the same index as Prefabs.Kinds, so the two arrays must
        // stay in the same order.
        for (int i = 0; i < Prefabs.Kinds.Length; i++)
        {
            var kind = Prefabs.Kinds[i];
            // kind.List picks the parent list (0, 1 or 2). The last argument is true only for
            // kinds with no Upgrade.
            var b = Btn(kind.Name + "Button", lists[kind.List], null, null, kind.Upgrade == null);
            var button = b.gameObject.AddComponent<LocoWagonButtonController>();
            // The click does not go through Button.onClick, which Btn leaves empty here. It goes
            // through a separate ButtonClickedEvent on ButtonMouseDown.
            var press = new Button.ButtonClickedEvent();
            press.AddPersistentListener(button.OnButtonClick);
            Set(b.gameObject.AddComponent<ButtonMouseDown>(), "onClick", press);
            var sell = Btn("SellButton", b.transform, button.OnSellButtonClicked);
            Set(button, "InfoPanelController", info, "WagonInstance", Prefabs.KindPrefabs[i], "TrainManager", trains,
                "CountIndicatorImage", Kit.Image("CountIndicatorImage", b.transform), "CountIndicatorText", Kit.Text("CountIndicatorText", b.transform), "SellButton", sell,
                "TooltipControllerSellWagon", TipOf<TooltipControllerSellWagon>(sell.gameObject, kind.List == 0 ? "SellLocomotive" : "SellWagon"));
            // Kinds that need an upgrade are registered on UpgradeManager, using kind.Upgrade as
            // the field name.
            if (kind.Upgrade != null) Set(upgrades, kind.Upgrade, b.gameObject);
        }
        Btn("RotateWagonButton", t, root.OnRotateWagonButtonClick, "WagonRotation");
        Btn("SelectWagonColorButton", t, root.OnSelectWagonColorButtonClick, "TrainColor");
        Label("DepotTitle", t, "Depot");
        // The depot list content belongs to TrainManager, not to the editor panel.
        Set(trains, "TrainDepoListContent", Go("TrainDepoListContent", t));
        return c.gameObject;
    }

    static EditedTrainInfoPanelController EditedTrainInfoPanel(Transform parent)
    {
        var c = Go<EditedTrainInfoPanelController>("EditedTrainInfoPanel", parent, false);
        // The capacity images are stored as objects, and each Text comes in a Cur and a New
        // version for comparison.
        Objs(c, c.transform, "PassengerCapacityImage", "CoalCapacityImage", "ContainerCapacityImage", "OilCapacityImage");
        Texts(c, c.transform, "LocomotivesCountTextCur", "WagonsCountTextCur", "PoolWeightTextCur", "WeightTextCur", "MaxSpeedTextCur", "CapacityTextCur",
            "LocomotivesCountTextNew", "WagonsCountTextNew", "PoolWeightTextNew", "WeightTextNew", "MaxSpeedTextNew", "CapacityTextNew");
        return c;
    }

    static GameObject ColorSelectPanel(Transform parent)
    {
        var c = Go<ColorSelectPanelController>("ColorSelectPanel", parent, false);
        // Eight colours, so materials, buttons and the indices 0 to 7 all match. The yellow is
        // Unity's Color.yellow value written out.
        Color[] colors = { Color.white, Color.red, Color.green, Color.blue, Color.cyan, Color.magenta, new Color(1f, 0.92f, 0.016f), Color.black };
        var materials = new Material[colors.Length];
        var buttons = new GameObject[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            // Each lambda needs its own copy of the index. If it captured i, every button would
            // call SetCurrentMaterialIndex(8) after the loop.
            int index = i;
            materials[i] = Kit.Material();
            materials[i].name = "TrainColor" + i;
            materials[i].color = colors[i];
            buttons[i] = Btn("ColorButton" + i, c.transform, () => c.SetCurrentMaterialIndex(index)).gameObject;
        }
        // The random-colour toggle starts on and has no change handler.
        Set(c, "TrainMaterials", materials, "ColorButtons", buttons, "RandomColorToNewTrainToggle", Tgl("RandomColorToNewTrainToggle", c.transform, null, true));
        return c.gameObject;
    }

    static GameObject InGameMessagePanel(Transform parent)
    {
        var c = Go<InGameMessageContoller>("InGameMessagePanel", parent, false);
        Texts(c, c.transform, "EditModeNameText");
        var lines = new Text[6];
        // Six message lines, MessageText0 to MessageText5, stored as one array field.
        for (int i = 0; i < lines.Length; i++) lines[i] = Kit.Text("MessageText" + i, c.transform);
        var image = Kit.Image("InfoImage", c.transform);
        Set(c, "MessageText", lines, "InfoImage", image);
        // InfoText is created under the info image, not under the panel.
        Texts(c, image.transform, "InfoText");
        return c.gameObject;
    }

    static GameObject TrainStatisticsPanel(Transform parent)
    {
        var c = Go<TrainStatisticsPanelController>("TrainStatisticsPanel", parent, false);
        var t = c.transform;
        // These Texts are children of the panel, each with the same name as its field.
        Texts(c, t, "TrainTypeL", "StationsOnRouteText", "TotalIncomeText", "IncomePerMinuteText", "TimeOnRouteText", "CurrentMaxSpeedText", "MaxSpeedText",
            "AverageSpeedText", "CurrentSpeedText", "PassedDistanceText", "LocomotiveMaxPoolWeight", "WagonTotalWeight",
            "CoalDeliveredText", "ContainerDeliveredText", "OilDeliveredText", "PassengerDeliveredText", "CoalOnBoardText", "ContainerOnBoardText",
            "OilOnBoardText", "PassengerOnBoardText", "CoalCapacityText", "ContainerCapacityText", "OilCapacityText", "PassengerCapacityText");
        Objs(c, t, "CoalImage", "ContainerImage", "OilImage", "PassengerImage", "OverloadIndicator");
        // The route image is a button whose click goes to its own StationRouteImageController, and
        // it is made active here.
        Button<StationRouteImageController>("RouteImage", t, r => r.OnButtonClick, "TrainRouteHighlight", out var route).SetActive(true);
        var sell = Btn("SellTrainButton", t, c.OnSellTrainButtonClicked);
        Btn("MoveToDepoButton", t, c.OnMoveToDepoButtonClicked, "MoveTrainToDepo");
        // Follow starts off. The sell tooltip's controller is kept so the panel can reach it.
        Set(c, "RouteImageContorller", route, "FollowToggle", Tgl("FollowToggle", t, c.OnFollowToggleChanged, false, "FollowTrain"),
            "TooltipControllerSellTrain", TipOf<TooltipControllerSellTrain>(sell.gameObject, "SellTrain"));
        return c.gameObject;
    }

    static GameObject PopUpMessagePanel(Transform parent)
    {
        var c = Go<PopUpMessagePanelController>("PopUpMessagePanel", parent, false);
        var panel = c.gameObject.AddComponent<Image>();
        // The panel's background is dark blue at 80% opacity.
        panel.color = new Color(0.1f, 0.2f, 0.3f, 0.8f);
        Set(c, "PanelImage", panel, "InfoImage", Kit.Image("InfoImage", c.transform));
        Texts(c, c.transform, "MessageText");
        return c.gameObject;
    }

    static GameModeInfoPanelController GameModeInfoPanel(GameRoot root, Transform parent)
    {
        var c = Go<GameModeInfoPanelController>("GameModeInfoPanel", parent, false);
        var t = c.transform;
        Label("DescriptionButtonText", Btn("DescriptionButton", t, c.OnDescriptionButtonPressed).transform, "Description");
        Label("ObjectivesButtonText", Btn("ObjectivesButton", t, c.OnObjectivesButtonPressed).transform, "Objectives");
        Label("ControlsButtonText", Btn("ControlsButton", t, c.OnControlsButtonPressed).transform, "Controls");
        Label("TipsButtonText", Btn("TipsButton", t, c.OnTipsButtonPressed).transform, "Tips");
        Label("CloseGameModeInfoButtonText", Btn("CloseGameModeInfoButton", t, root.OnHideGameModeInformationButtonClick).transform, "Close");
        var tips = Go("TipsPanel", t);
        Label("RandomTipButtonText", Btn("RandomTipButton", tips.transform, c.OnRandomTipButtonPressed).transform, "RandomTip");
        Label("PreviousTipButtonText", Btn("PreviousTipButton", tips.transform, c.OnPreviousTipButtonPressed).transform, "PreviousTip");
        Label("NextTipButtonText", Btn("NextTipButton", tips.transform, c.OnNextTipButtonPressed).transform, "NextTip");
        // The don't-show-again toggle starts off and carries its translated label.
        var dontShow = Tgl("DontShowAgainToggle", t, c.OnDontShowMessageForGameModeToggle, false);
        Label("DontShowAgainLabel", dontShow.transform, "DontShowAgain");
        // The overlay help objects line up with the helped array by index, one per button, and are
        // named OverlayHelp plus the button object's name.
        GameObject[] helped = { root.BuildRailwayButton, root.MakeRouteButton, root.TrainEditorButton };
        var overlays = Array.ConvertAll(helped, h => Go("OverlayHelp" + h.name, t));
        // The mode name and description start with the Campaign keys, and the tip Text starts with
        // the key TextMessages.Tips gives for tip 0.
        Set(c, "GameModeNameLabel", Label("GameModeNameLabel", t, "Campaign"), "GameModeDescriptionText", Label("GameModeDescriptionText", t, "CampaignShortDescription"),
            "DontShowAgainToggle", dontShow, "TipsPanel", tips,
            "TipText", Label("TipText", tips.transform, TextMessages.Tips.GetTipKey(0)), "TipNumberText", Kit.Text("TipNumberText", tips.transform),
            "ControlsDescriptionsText", Label("ControlsDescriptionsText", t, "ControlsDescriptions").gameObject,
            "ControlsKeysText", Label("ControlsKeysText", t, "ControlsKeys").gameObject, "UIElementsWithOverlayHelp", helped, "OvelayHelpObjects", overlays);
        return c;
    }

    static VideoPlayerPanelController VideoPlayerPanel(GameRoot root, Transform parent)
    {
        var c = Go<VideoPlayerPanelController>("VideoPlayerPanel", parent, false);
        // The movie name label starts with the key VideoBuildRailway.
        Set(c, "VideoPlayer", Go<VideoPlayer>("VideoPlayer", c.transform), "MovieNameText", Label("MovieNameText", c.transform, "VideoBuildRailway"));
        Label("CloseVideoButtonText", Btn("CloseVideoButton", c.transform, root.OnCloseVideoPlayerButtonClicked).transform, "Close");
        return c;
    }

    /// The pause menu with its settings panel and the two yes / no questions.
    static GameObject PauseMenu(GameRoot root, Transform parent)
    {
        var c = Go<PauseGameMenuController>("PauseGameMenuPanel", parent, false);
        var t = c.transform;
        // The pause menu has its own SettingsPanelController, separate from the main menu's one.
        var settings = Go<SettingsPanelController>("SettingsPanel", t, false);
        // For each setting, the name is both the label's translation key and the start of the
        // slider field's name, for example MusicVolume and MusicVolumeSlider.
        foreach (var (name, call) in new (string, UnityEngine.Events.UnityAction)[] { ("MusicVolume", settings.OnSettingsMusicVolumeChanged),
            ("CameraSpeed", settings.OnSettingsCameraSpeedChanged), ("CameraZoomSpeed", settings.OnSettingsCameraZoomSpeedChanged) })
        {
            Label(name + "Label", settings.transform, name);
            Set(settings, name + "Slider", Sld(name + "Slider", settings.transform, call));
        }
        var resume = Btn("ResumeButton", t, root.OnResumeGameButtonClick);
        var settingsButton = Btn("SettingsButton", t, c.OnSettingsButtonClicked);
        var reload = Btn("ReloadButton", t, c.OnReloadButtonClicked);
        var quit = Btn("QuitToMenuButton", t, c.OnQuitToMenuButtonClicked);
        var settingsText = Label("SettingsButtonText", settingsButton.transform, "Settings");
        var resumeText = Label("ResumeButtonText", resume.transform, "Resume");
        // The resizer gets three widths, 200, 160 and 180, paired with LanguageManager.Languages
        // by position.
        Set(resumeText.gameObject.AddComponent<LanguageDependentElementResizer>(), "LanguageList", LanguageManager.Languages, "WidthList", new[] { 200f, 160f, 180f });
        // The Text fields take the Text components. The settings button's translator is stored
        // separately as SettingsButtonMLText.
        Set(c, "ResumeButton", resume, "SettingsButton", settingsButton, "ReloadButton", reload, "QuiteToMenuButton", quit, "SettingsPanelController", settings,
            "ResumeButtonText", resumeText.GetComponent<Text>(), "SettingsButtonText", settingsText.GetComponent<Text>(),
            "SettingsButtonMLText", settingsText, "ReloadButtonText", Label("ReloadButtonText", reload.transform, "ReloadLevel").GetComponent<Text>(),
            "QuiteToMenuButtonText", Label("QuitToMenuButtonText", quit.transform, "QuitToMainMenu").GetComponent<Text>(),
            "ConfirmReloadPanel", Question("ConfirmReloadPanel", t, "ReloadLevelConfirmation", c.OnReloadYesButtonClicked, c.OnReloadNoButtonClicked),
            "ConfirmQuiteToMenuPanel", Question("ConfirmQuitToMenuPanel", t, "QuitToMainMenuConfirmation", c.OnQuitToMenuYesButtonClicked, c.OnQuitToMenuNoButtonClicked));
        return c.gameObject;
    }

    /// <summary>
    /// Builds an inactive yes/no panel. All child names come from the panel name:
    /// ConfirmReloadPanel gives ConfirmReloadPanelQuestion, ConfirmReloadPanelYes and
    /// ConfirmReloadPanelNo.
    /// </summary>
    static GameObject Question(string name, Transform parent, string key, UnityEngine.Events.UnityAction yes, UnityEngine.Events.UnityAction no)
    {
        var panel = Go(name, parent, false);
        Label(name + "Question", panel.transform, key);
        Label(name + "YesText", Btn(name + "Yes", panel.transform, yes).transform, "Yes");
        Label(name + "NoText", Btn(name + "No", panel.transform, no).transform, "No");
        return panel;
    }

    static GameOverPanelController GameOverPanel(GameRoot root, Transform parent)
    {
        var c = Go<GameOverPanelController>("GameOverPanel", parent, false);
        var t = c.transform;
        // The result label starts with the key Victory.
        Set(c, "GameResultText", Label("GameResultText", t, "Victory"));
        Texts(c, t, "PlayedTimeText", "TotalIncomeText", "PassengersDeliveredText", "TotalCargoDeliveredText", "CoalDeliveredText", "OilDeliveredText", "ContainerDeliveredText");
        // The continue, restart and main menu buttons each call a GameRoot handler.
        Label("ContinuePlayingButtonText", Btn("ContinuePlayingButton", t, root.OnContinuePlayingAfterGameOverButtonClick).transform, "ContinuePlaying");
        Label("GameOverReloadButtonText", Btn("GameOverReloadButton", t, root.OnReloadLevelButtonClick).transform, "RestartLevel");
        Label("GameOverQuitToMenuButtonText", Btn("GameOverQuitToMenuButton", t, root.OnQuitToMainMenuButtonClick).transform, "MainMenu");
        return c;
    }
}
