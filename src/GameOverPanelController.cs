/*
 * Fills the game-over screen with final statistics each time the panel is enabled, reading
 * Game.Statistics at that moment. The result headline is set separately through SetGameResultText,
 * using a localized string key.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanelController : MonoBehaviour {

    [SerializeField]
    MultiLanguageText GameResultText;

    [SerializeField]
    Text PlayedTimeText;

    [SerializeField]
    Text TotalIncomeText;

    [SerializeField]
    Text PassengersDeliveredText;
    [SerializeField]
    Text TotalCargoDeliveredText;

    [SerializeField]
    Text CoalDeliveredText;
    [SerializeField]
    Text OilDeliveredText;
    [SerializeField]
    Text ContainerDeliveredText;

    private void OnEnable() {
        // With no statistics, the texts keep whatever they showed before and only an error is
        // logged.
        if (Game.Statistics == null) {
            Debug.LogError("Failed to update GameOverPanel because Game.Statistics is null");
            return;
        }

        PlayedTimeText.text = GameUtil.FormatTime(Game.Statistics.GameTime);
        TotalIncomeText.text = Game.Statistics.TotalIncome.ToString();
        PassengersDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger).ToString();
        // Total cargo is coal plus oil plus container, for example 4 + 6 + 10 = 20; passengers are
        // left out and shown on their own.
        TotalCargoDeliveredText.text = (Game.Statistics.GetCargoDelivered(Cargo.Type.Coal) + Game.Statistics.GetCargoDelivered(Cargo.Type.Oil) + Game.Statistics.GetCargoDelivered(Cargo.Type.Container)).ToString();
        CoalDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Coal).ToString();
        OilDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Oil).ToString();
        ContainerDeliveredText.text = Game.Statistics.GetCargoDelivered(Cargo.Type.Container).ToString();
    }

    internal void SetGameResultText(LanguageManager.String text) {
        GameResultText.SetKey(text.Key);
    }
}
