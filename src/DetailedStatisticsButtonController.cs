/*
 * Toggles a statistics panel from this button. Each click flips the panel's active state, swaps
 * the button sprite, and fills the panel's texts as it opens.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class DetailedStatisticsButtonController : MonoBehaviour {
    /// <summary>
    /// Must match the panel's real state; Start hides the panel so both begin hidden.
    /// </summary>
    bool Visible = false;

    [SerializeField]
    GameObject DetailedStatisticsPanel;

    [SerializeField]
    Sprite MoreStatsSprite;
    [SerializeField]
    Sprite LessStatsSprite;

    public void ButtonClicked() {
        if (Visible) {
            DetailedStatisticsPanel.SetActive(false);
            GetComponent<Button>().image.sprite = MoreStatsSprite;
        }
        else {
            DetailedStatisticsPanel.SetActive(true);
            GetComponent<Button>().image.sprite = LessStatsSprite;
            // Fills the texts on the same click instead of waiting for the panel's own Update
            // tick.
            DetailedStatisticsPanel.GetComponent<DetailedStatisticsPanelController>().UpdateDisplay();
        }
        Visible = !Visible;
    }

    void Start() {
        DetailedStatisticsPanel.SetActive(false);
    }

    void Update() {
    }
}
