/*
 * Shows a badge with the number of upgrades the player can currently afford, or hides it when none
 * are affordable. The count comes from a timer event created in Reset with a 1 s interval, which
 * Update advances with unscaled time only while the game is not paused. Reset must run before the
 * first Update, because it creates that timer and hides the badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenUpgradePanelButtonController : MonoBehaviour
{
    [SerializeField]
    private GameObject CountIndicator;
    [SerializeField]
    private Text CountText;
    [SerializeField]
    private UpgradePanelController UpgradePanelController;

    GameUtil.TimerEventNoRepeat UpdateEvent;

    internal void Reset()
    {
        UpdateEvent = new GameUtil.TimerEventNoRepeat(UpdateCountIndicator, 1.0f);
        CountIndicator.SetActive(false);
    }

    private void Update()
    {
        if (Game.Paused)
        {
            return;
        }
        UpdateEvent.Update(Time.unscaledDeltaTime);
    }

    internal void UpdateCountIndicator()
    {
        int upgradesAffordable = UpgradePanelController.UpgradesCanBeBoughtCount();
        if (upgradesAffordable == 0)
        {
            CountIndicator.SetActive(false);
            return;
        }
        CountIndicator.SetActive(true);
        CountText.text = upgradesAffordable.ToString();
    }
}
