/*
 * Shows live game statistics: cargo waiting per type, total income and, once win conditions are
 * set, the passengers, cargo units and time still needed to win. Update refreshes the texts once
 * per UpdateInterval of unscaled time, so game time scaling does not slow the refresh.
 * SetWinConditions stores the targets and turns the win-condition section on, and Reset turns it
 * off and resets the refresh timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DetailedStatisticsPanelController : MonoBehaviour {
    [SerializeField]
    Text PassengersAwaitText;
    [SerializeField]
    Text CoalAwaitText;
    [SerializeField]
    Text ContainerAwaitText;
    [SerializeField]
    Text OilAwaitText;

    [SerializeField]
    Text TotalIncomeText;

    [SerializeField]
    Text PassengersLeftText;
    [SerializeField]
    Text TotalCargoLeftText;
    [SerializeField]
    Text TimeLeftText;

    [SerializeField]
    GameObject WinConditionsIndicator;

    float CurrentTime;

    [SerializeField]
    float UpdateInterval = 1.0f;


    long PassengersCountToWin;
    long TotalCargoCountToWin;
    float DeliveryTimeToWin;

    internal void UpdateDisplay() {
        //Text about cargo awaiting 
        PassengersAwaitText.text = Game.Statistics.GetCargoAwait(Cargo.Type.Passanger).ToString();
        CoalAwaitText.text = Game.Statistics.GetCargoAwait(Cargo.Type.Coal).ToString();
        ContainerAwaitText.text = Game.Statistics.GetCargoAwait(Cargo.Type.Container).ToString();
        OilAwaitText.text = Game.Statistics.GetCargoAwait(Cargo.Type.Oil).ToString();

        //Text about total income
        TotalIncomeText.text = Game.Statistics.TotalIncome.ToString();

        //Text about win conditions
        long passCount = Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger);
        // Coal, oil and container deliveries add up to one total that is compared against
        // TotalCargoCountToWin; passengers are counted on their own.
        long cargoCount = Game.Statistics.GetCargoDelivered(Cargo.Type.Coal)
            + Game.Statistics.GetCargoDelivered(Cargo.Type.Oil)
            + Game.Statistics.GetCargoDelivered(Cargo.Type.Container);
        // Remaining amounts are only written while the indicator is active, which means after
        // SetWinConditions. Each is clamped at zero, so a target of 120 with 150 delivered shows
        // 0, not -30.
        if (WinConditionsIndicator.activeSelf) {
            long passLeft = PassengersCountToWin - passCount;
            if (passLeft < 0) {
                passLeft = 0;
            }
            long totalCargoLeft = TotalCargoCountToWin - cargoCount;
            if (totalCargoLeft < 0) {
                totalCargoLeft = 0;
            }
            float timeLeft = DeliveryTimeToWin - Game.GameTime;
            if (timeLeft < 0) {
                timeLeft = 0;
            }

            PassengersLeftText.text = passLeft.ToString();
            TotalCargoLeftText.text = totalCargoLeft.ToString();
            TimeLeftText.text = GameUtil.FormatTimeBlink(timeLeft, false);
        }
    }

    internal void SetWinConditions(int PassengersCountToWin, int TotalCargoCountToWin, float DeliveryTimeToWin) {
        this.PassengersCountToWin = PassengersCountToWin;
        this.TotalCargoCountToWin = TotalCargoCountToWin;
        this.DeliveryTimeToWin = DeliveryTimeToWin;
        WinConditionsIndicator.SetActive(true);
    }

    internal void Reset() {
        WinConditionsIndicator.SetActive(false);
        // Keeps the interval at 0.1 s or more, so a zero or negative inspector value cannot make
        // Update refresh on every frame.
        UpdateInterval = Mathf.Max(0.1f, UpdateInterval);
        CurrentTime = UpdateInterval;
    }

    void OnEnable() {
        // Starting the counter at the full interval makes the first Update after enabling refresh
        // at once.
        CurrentTime = UpdateInterval;
    }

    void Update() {
        CurrentTime += Time.unscaledDeltaTime;
        if (CurrentTime >= UpdateInterval) {
            // Subtracting instead of zeroing keeps the leftover time. With an interval of 1.0 and
            // a counter of 1.3, 0.3 carries over toward the next refresh.
            CurrentTime -= UpdateInterval;
            UpdateDisplay();
        }
    }
}
