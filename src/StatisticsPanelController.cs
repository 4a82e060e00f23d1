/*
 * Shows game-wide statistics. The game time text is rewritten every frame, while delivered cargo
 * counts and money refresh once per UpdateInterval seconds. Unscaled delta time is used, so the
 * timing does not depend on Time.timeScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsPanelController : MonoBehaviour
{
    [SerializeField] float UpdateInterval = 0.5f;
    [SerializeField] Text PassengersDeliveredText = default;
    [SerializeField] Text CoalDeliveredText = default;
    [SerializeField] Text ContainerDeliveredText = default;
    [SerializeField] Text OilDeliveredText = default;
    [SerializeField] Text CurrentMoneyText = default;
    [SerializeField] Text CurrentGameTimeText = default;

    float CurrentTime = 0.0f;

    void UpdateDisplay()
    {
        PassengersDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger).ToString();
        CoalDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Coal).ToString();
        ContainerDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Container).ToString();
        OilDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Oil).ToString();

        CurrentMoneyText.text = Game.Statistics.MoneyCount.ToString();
    }

    void UpdateTime()
    {
        CurrentGameTimeText.text = GameUtil.FormatTimeBlink(Game.Statistics.GameTime, true);
    }

    void Start()
    {
        // The interval is clamped to at least 0.1 seconds, and starting CurrentTime at the
        // interval makes the first Update fill in the display immediately.
        UpdateInterval = Mathf.Max(0.1f, UpdateInterval);
        CurrentTime = UpdateInterval;
    }

    void Update()
    {
        CurrentTime += Time.unscaledDeltaTime;
        UpdateTime();

        if (CurrentTime >= UpdateInterval)
        {
            // The overshoot is kept rather than reset to zero, so refreshes stay on schedule: with
            // an interval of 0.5 and CurrentTime at 0.53, the next cycle starts at 0.03.
            CurrentTime -= UpdateInterval;
            UpdateDisplay();
        }
    }
}
