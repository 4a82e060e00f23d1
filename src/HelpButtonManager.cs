/*
 * Drives a three-step tutorial hint sequence: build a railway, make routes, then put trains on the
 * map. Each step's help button appears after the player has been idle for a while in in-game mode,
 * and clicking the button plays that step's video. Update checks the game state on every unpaused
 * frame and marks steps done strictly in order, so a later step is only checked once the earlier
 * ones are complete. Timer counts unscaled idle seconds and is reset by the three edit-mode button
 * handlers, by showing a hint and by finishing the railway step. Reset must be called to collect
 * the stations before the railway step can complete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HelpButtonManager : MonoBehaviour
{
    [SerializeField]
    private HelpButton BuildRailwayHelpButton;
    /// <summary>
    /// Set once the step's game condition is met and never cleared here, so that step's hint stops
    /// for good.
    /// </summary>
    private bool BuildRailwayExecuted = false;
    /// <summary>
    /// Once the step's video has played, the longer repeat delay is used for its button.
    /// </summary>
    private bool BuildRailwayVideoShown = false;
    [SerializeField]
    private HelpButton MakeRoutesHelpButton;
    private bool MakeRoutesExecuted = false;
    private bool MakeRoutesVideoShown = false;
    [SerializeField]
    private HelpButton TrainEditorHelpButton;
    private bool TrainEditorExecuted = false;
    private bool TrainEditorVideoShown = false;

    // Prefabs
    [SerializeField]
    private LocalizedVideoClip BuildRailwayVideoPrefab;
    [SerializeField]
    private LocalizedVideoClip MakeRoutesVideoPrefab;
    [SerializeField]
    private LocalizedVideoClip TrainEditorVideoPrefab;

    /// <summary>
    /// Scene instances created from the prefabs in Start; OnHelpButtonClicked plays these rather
    /// than the prefabs.
    /// </summary>
    private LocalizedVideoClip BuildRailwayVideo;
    private LocalizedVideoClip MakeRoutesVideo;
    private LocalizedVideoClip TrainEditorVideo;

    /// <summary>
    /// Filled by Reset; while either list is null the railway step cannot complete.
    /// </summary>
    List<Station> CivicStations;
    List<Station> CargoStations;

    // The number of seconds without interacting with the player
    // until the help button (or shown video) is shown
    private const float HelpShowDelay = 5f;
    // The number of seconds without interacting with the player
    // until the help button (already showed video) is shown
    private const float HelpShowDelayRepeat = 8f;

    // The number of seconds not in edit mode
    private float Timer = 0.0f;

    /// <summary>
    /// Shared by the three edit-mode button callbacks. Any of them counts as player activity, so it
    /// restarts the idle timer and hides every hint button.
    /// </summary>
    private void ButtonClickHander()
    {
        Timer = 0.0f;
        BuildRailwayHelpButton.gameObject.SetActive(false);
        MakeRoutesHelpButton.gameObject.SetActive(false);
        TrainEditorHelpButton.gameObject.SetActive(false);
    }

    internal void OnBuildRailwayButtonClicked()
    { ButtonClickHander(); }
    internal void OnMakeRouteButtonClicked()
    { ButtonClickHander(); }
    internal void OnTrainEditorButtonClicked()
    { ButtonClickHander(); }

    /// <summary>
    /// Finds the step by comparing the reference against the three serialized buttons. The shown
    /// flag is set only when a video instance exists, so a missing video keeps the short delay.
    /// </summary>
    internal void OnHelpButtonClicked(HelpButton helpButton)
    {
        if (helpButton == BuildRailwayHelpButton)
        {
            if (BuildRailwayVideo != null)
            {
                Game.mGameRoot.PlayVideoClip(BuildRailwayVideo);
                BuildRailwayVideoShown = true;
            }
        }
        else if (helpButton == MakeRoutesHelpButton)
        {
            if (MakeRoutesVideo != null)
            {
                Game.mGameRoot.PlayVideoClip(MakeRoutesVideo);
                MakeRoutesVideoShown = true;
            }
        }
        else if (helpButton == TrainEditorHelpButton)
        {
            if (TrainEditorVideo != null)
            {
                Game.mGameRoot.PlayVideoClip(TrainEditorVideo);
                TrainEditorVideoShown = true;
            }
        }
        else
        {
            Debug.LogError("Unknown help button: " + helpButton.name);
        }
    }

    void Start()
    {
        BuildRailwayVideo = Instantiate(BuildRailwayVideoPrefab);
        MakeRoutesVideo = Instantiate(MakeRoutesVideoPrefab);
        TrainEditorVideo = Instantiate(TrainEditorVideoPrefab);

        // Buttons start hidden; Update turns one on only after the idle delay.
        BuildRailwayHelpButton.gameObject.SetActive(false);
        MakeRoutesHelpButton.gameObject.SetActive(false);
        TrainEditorHelpButton.gameObject.SetActive(false);
    }

    internal void Reset()
    {
        CargoStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Cargo);
        CivicStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Civic);
    }

    /// <summary>
    /// Counts enabled stations that have at least one point with neighbours, and the inner break
    /// counts each station once. Returns true as soon as two are found. For example, with A
    /// connected, B disabled and C connected, it returns true at C. Disabled stations are skipped,
    /// and an empty list gives false.
    /// </summary>
    private bool CheckStationsHasRailway(List<Station> stations)
    {
        int stations_with_neigbours = 0;

        foreach (Station station in stations)
        {
            if (!station.Enabled)
            {
                continue;
            }

            foreach (PathGrid.Point p in station.Points)
            {
                if (p.HasNeighbours())
                {
                    stations_with_neigbours++;
                    break;
                }
            }
            if (stations_with_neigbours >= 2)
            {
                return true;
            }
        }
        return false;
    }

    private void UpdateBuildRailwayShowCondition()
    {
        if (BuildRailwayExecuted)
        {
            return;
        }
        if ((CivicStations == null) || (CargoStations == null))
        {
            return;
        }
        // Civic stations are tried first; two connected stations of either type complete the step.
        if (CheckStationsHasRailway(CivicStations))
        {
            BuildRailwayExecuted = true; // Civic stations typically have railway first
            // Completion restarts the idle count so the next step's hint gets its full delay.
            Timer = 0.0f;
            if (BuildRailwayHelpButton.gameObject.activeSelf)
            {
                BuildRailwayHelpButton.gameObject.SetActive(false);
            }
            return;
        }
        if (CheckStationsHasRailway(CargoStations))
        {
            BuildRailwayExecuted = true;
            Timer = 0.0f;
            if (BuildRailwayHelpButton.gameObject.activeSelf)
            {
                BuildRailwayHelpButton.gameObject.SetActive(false);
            }
            return;
        }
    }

    private void UpdateMakeRoutesShowCondition()
    {
        // Route completion is ignored until the railway step is done.
        if (!BuildRailwayExecuted)
        {
            return;
        }
        if (MakeRoutesExecuted)
        {
            return;
        }
        if (Game.mGameRoot.mRouteManager.HasRoutes())
        {
            MakeRoutesExecuted = true;
            if (MakeRoutesHelpButton.gameObject.activeSelf)
            {
                MakeRoutesHelpButton.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateTrainEditorShowCondition()
    {
        if (!BuildRailwayExecuted || !MakeRoutesExecuted)
        {
            return;
        }
        if (TrainEditorExecuted)
        {
            return;
        }
        if (Game.mGameRoot.mTrainManager.HasTrainsOnMap())
        {
            TrainEditorExecuted = true;
            if (TrainEditorHelpButton.gameObject.activeSelf)
            {
                TrainEditorHelpButton.gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // Once all three steps are done the manager does nothing more.
        if (BuildRailwayExecuted && MakeRoutesExecuted && TrainEditorExecuted)
        {
            return;
        }
        if (Game.Paused)
        {
            return;
        }

        // Completion checks run in every edit mode, but the hint timing below only runs in InGame
        // mode.
        UpdateBuildRailwayShowCondition();
        UpdateMakeRoutesShowCondition();
        UpdateTrainEditorShowCondition();

        // Outside InGame mode the timer neither advances nor resets.
        if (Game.mGameRoot.GetEditMode() != GameRoot.EditMode.InGame)
        {
            return;
        }
        // While any hint button is on screen the timer is held at zero, so no second hint can be
        // queued.
        if (BuildRailwayHelpButton.gameObject.activeSelf ||
            MakeRoutesHelpButton.gameObject.activeSelf ||
            TrainEditorHelpButton.gameObject.activeSelf)
        {
            Timer = 0.0f;
            return;
        }

        // Only the first incomplete step is considered. For example, before its video is shown a
        // step's button appears once Timer exceeds 5 s; after the video has been watched, it needs
        // 8 s.
        Timer += Time.unscaledDeltaTime;
        if (!BuildRailwayExecuted)
        {
            bool showHelpButton = (BuildRailwayVideoShown && Timer > HelpShowDelayRepeat) ||
                (!BuildRailwayVideoShown && Timer > HelpShowDelay);
            if (showHelpButton && !BuildRailwayHelpButton.gameObject.activeSelf)
            {
                BuildRailwayHelpButton.gameObject.SetActive(true);
                Timer = 0.0f;
            }
        }
        else if (!MakeRoutesExecuted)
        {
            bool showHelpButton = (MakeRoutesVideoShown && Timer > HelpShowDelayRepeat) ||
                (!MakeRoutesVideoShown && Timer > HelpShowDelay);
            if (showHelpButton && !MakeRoutesHelpButton.gameObject.activeSelf)
            {
                MakeRoutesHelpButton.gameObject.SetActive(true);
                Timer = 0.0f;
            }
        }
        else if (!TrainEditorExecuted)
        {
            bool showHelpButton = (TrainEditorVideoShown && Timer > HelpShowDelayRepeat) ||
                (!TrainEditorVideoShown && Timer > HelpShowDelay);
            if (showHelpButton && !TrainEditorHelpButton.gameObject.activeSelf)
            {
                TrainEditorHelpButton.gameObject.SetActive(true);
                Timer = 0.0f;
            }
        }
    }
}
