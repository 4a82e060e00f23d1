/*
 * A survival-mode countdown button that is active while stations exceed the queue limit. Reset
 * must supply the GameModeSurvival first; until then, Update and both pointer and button handlers
 * log an error and return. Each frame the timer counts down while any station overflows, and
 * GameOver reports when it reaches zero. With no overflow the timer climbs back, and the button
 * deactivates itself at 20 seconds. OnEnable restarts the timer at 20, hovering highlights the
 * overflowing stations, and clicks cycle the camera through them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SurvivalOverflowStationButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] Text CountText = default;
    [SerializeField] Text TimerText = default;
    [SerializeField] GameObject CountIndicator = default;

    float CurrentTimerValue = 1.0f;
    private GameModeSurvival GameModeSurvival;
    private int NextStationIndex = 0;

    /// <summary>
    /// Becomes true once the timer reaches zero or less, and it stays true while overflow persists,
    /// because the timer only decreases in that state.
    /// </summary>
    internal bool GameOver
    {
        get
        {
            return CurrentTimerValue <= 0.0f;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (GameModeSurvival == null)
        {
            Debug.LogError("GameModeSurvival is not set to SurvivalOverflowStationButtonController");
            return;
        }

        var stations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStationsQueueOverflow(GameModeSurvival.Parameters.MaxQueueLength);
        if (stations.Count > 0)
        {
            Game.mGameRoot.mRailwayNetwork.mStationManager.HighlightStations(stations.ToArray());
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Game.mGameRoot.mRailwayNetwork.mStationManager.RemoveHighlight();
    }

    public void OnViewStationButtonPressed()
    {
        if (GameModeSurvival == null)
        {
            Debug.LogError("GameModeSurvival is not set to SurvivalOverflowStationButtonController");
            return;
        }

        var stations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStationsQueueOverflow(GameModeSurvival.Parameters.MaxQueueLength);
        if (stations.Count > 0)
        {
            // NextStationIndex only grows, and the modulo keeps it in range even when the list
            // size changes between clicks. For example, index 5 with 3 stations selects the
            // station at index 2.
            Game.mGameRoot.ZoomCameraOnStation(stations[NextStationIndex % stations.Count]);
            ++NextStationIndex;
        }
    }

    void SetTimerValue(float seconds)
    {
        // Rounds up, so 0.2 seconds displays as 1.
        TimerText.text = Mathf.CeilToInt(seconds).ToString();
    }

    internal void Reset(GameModeSurvival gameMode)
    {
        GameModeSurvival = gameMode;
    }

    // Use this for initialization
    void Start()
    {
        CountIndicator.SetActive(false);
    }

    private void OnDisable()
    {
        CountIndicator.SetActive(false);
    }

    private void OnEnable()
    {
        CurrentTimerValue = 20.0f;
        SetTimerValue(CurrentTimerValue);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameModeSurvival == null)
        {
            Debug.LogError("GameModeSurvival is not set to SurvivalOverflowStationButtonController");
            return;
        }

        var count = Game.mGameRoot.mRailwayNetwork.mStationManager.StationCountQueueOverflow(
            GameModeSurvival.Parameters.MaxQueueLength);

        // The count badge appears only for two or more overflowing stations.
        if (count <= 1)
        {
            CountIndicator.SetActive(false);
        }
        else
        {
            if (!CountIndicator.activeSelf)
            {
                CountIndicator.SetActive(true);
            }

            CountText.text = count.ToString();
        }

        // With no overflow, the timer climbs back and the button hides itself at 20 seconds.
        // OnEnable sets the timer back to 20 the next time the button is shown.
        if (count == 0)
        {
            CurrentTimerValue += Time.deltaTime;
            SetTimerValue(CurrentTimerValue);

            if (CurrentTimerValue >= 20f)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            CurrentTimerValue -= Time.deltaTime;
            // Shows 0 once the timer is at or below zero, so negative values such as -1 from
            // CeilToInt(-1.2) are never displayed.
            if (GameOver)
            {
                SetTimerValue(0f);
            }
            else
            {
                SetTimerValue(CurrentTimerValue);
            }
        }
    }
}
