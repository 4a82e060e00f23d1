/*
 * Manages the upgrade buttons under this panel and the shared description and unlock-condition
 * texts. Reset gathers all UpgradeButtonController children, inactive ones included, resets each
 * and clears both texts; until it runs the list is empty, so the buyable count is 0 and view
 * updates do nothing. Each reported purchase refreshes every button, and both texts are cleared
 * whenever the panel is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradePanelController : MonoBehaviour
{
	[SerializeField]
	private Text UpgradeDescriptionText;

	[SerializeField]
	private Text UnlockConditionText;

	private List<UpgradeButtonController> UpgradeControllers = new List<UpgradeButtonController>();

	/// <summary>
	/// Counts buttons whose CanBuy returns true; three buyable out of ten gives 3.
	/// </summary>
	internal int UpgradesCanBeBoughtCount()
	{
		int count = 0;
		foreach (var controller in UpgradeControllers)
		{
			if (controller.CanBuy())
			{
				++count;
			}
		}
		return count;
	}

	internal void SetUnlockConditionLevel(int level)
	{
		UnlockConditionText.text = TextMessages.Upgrades.UnlockCondition(level);
	}

	internal void SetUpgradeDescription(string text)
	{
		UpgradeDescriptionText.text = text;
	}

	internal void ResetUpgradeDescription()
	{
		UpgradeDescriptionText.text = string.Empty;
		UnlockConditionText.text = string.Empty;
	}

	internal void ReportUpgradeBought()
	{
		UpdateView();
	}

	internal void UpdateView()
	{
		foreach (var controller in UpgradeControllers)
		{
			controller.UpdateView();
		}
	}

	internal void Reset()
	{
		// includeInactive lets buttons on hidden objects be gathered and reset too.
		gameObject.transform.GetComponentsInChildren<UpgradeButtonController>(includeInactive: true, result: UpgradeControllers);
		foreach (var upgradeButtonController in UpgradeControllers)
		{
			upgradeButtonController.Reset();
		}

		UpgradeDescriptionText.text = string.Empty;
		UnlockConditionText.text = string.Empty;
	}

	// Callbacks:

	private void OnDisable()
	{
		UpgradeDescriptionText.text = string.Empty;
		UnlockConditionText.text = string.Empty;
	}
}
