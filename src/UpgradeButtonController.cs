/*
 * Drives one upgrade button: it lazily resolves its upgrade from the game root's UpgradeManager by
 * the configured type, shows it as bought, available or locked, buys it on click, and feeds
 * description text to the shared panel while hovered. Reset caches the Image component that
 * UpdateView later changes, so Reset must run before the first UpdateView.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UpgradeButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Text PriceText;
    [SerializeField]
    private GameObject MoneyImage;
    [SerializeField]
    private GameObject UpgradeBoughtImage;
    [SerializeField]
    private UpgradeManager.UpgradeType UpgradeType;
    [SerializeField]
    private UpgradePanelController UpgradePanelController;
    [SerializeField]
    private Sprite[] UpgradeAvailableSprites;
    [SerializeField]
    private Sprite UpgradeNotAvailableSprite;
    [SerializeField]
    private GameObject UpgradeLockedImage;
    private Image ImageComponent;

    private UpgradeManager.Upgrade _Upgrade = null;
    /// <summary>
    /// Cached after the first non-null lookup; while GetUpgrade returns null the lookup is retried
    /// on every access, and callers such as CanBuy treat null as nothing to buy.
    /// </summary>
    private UpgradeManager.Upgrade Upgrade
    {
        get
        {
            if (_Upgrade == null)
            {
                _Upgrade = Game.mGameRoot.UpgradeManager.GetUpgrade(UpgradeType);
            }
            return _Upgrade;
        }
    }


    internal bool CanBuy()
    {
        if (Upgrade == null)
        {
            return false;
        }
        return Upgrade.CanBuy();
    }

    public void OnBuyUpgradeButtonClick()
    {
        if (Upgrade == null)
        {
            return;
        }

        // Panel notification and the description refresh happen only when Buy reports success.
        if (Upgrade.Buy())
        {
            UpgradePanelController.ReportUpgradeBought();
            UpdateUpgradeDescription();
        }
    }

    internal void Reset()
    {
        UpgradeLockedImage.SetActive(false);
        UpgradeBoughtImage.SetActive(false);
        ImageComponent = gameObject.GetComponent<Image>();
    }

    static internal Color NoMoneyColor = new Color(0.737f, 0.211f, 0.211f);
    static internal Color EnoughMoneyColor = new Color(0.833f, 0.898f, 0.905f);

    /// <summary>
    /// Checks are ordered: completely bought wins over available, and anything else shows the
    /// locked state; the bought branch leaves the sprite and locked image unchanged.
    /// </summary>
    internal void UpdateView()
    {
        if (Upgrade.CompletelyBought())
        {
            UpgradeBoughtImage.SetActive(true);
            PriceText.gameObject.SetActive(false);
            MoneyImage.gameObject.SetActive(false);
        }
        else if (Upgrade.IsAvailable())
        {
            if (Upgrade.IsEnoughMoney())
            {
                PriceText.color = EnoughMoneyColor;
            }
            else
            {
                PriceText.color = NoMoneyColor;
            }

            PriceText.text = Upgrade.GetPrice().ToString();
            PriceText.gameObject.SetActive(true);
            MoneyImage.gameObject.SetActive(true);
            UpgradeLockedImage.SetActive(false);
            // The current level picks the sprite, clamped to the array: with three sprites, level
            // 0 takes the first and level 5 takes the last.
            Sprite NextAvailableSprite = UpgradeAvailableSprites[Mathf.Clamp(Upgrade.CurrentUpgradeLevel, 0, UpgradeAvailableSprites.Length - 1)];
            if (ImageComponent.sprite != NextAvailableSprite)
            {
                ImageComponent.sprite = NextAvailableSprite;
            }
        }
        else
        {
            if (ImageComponent.sprite != UpgradeNotAvailableSprite)
            {
                ImageComponent.sprite = UpgradeNotAvailableSprite;
            }
            UpgradeBoughtImage.SetActive(false);
            PriceText.gameObject.SetActive(false);
            MoneyImage.gameObject.SetActive(false);
            UpgradeLockedImage.SetActive(true);
        }
    }

    private void UpdateUpgradeDescription()
    {
        if (Upgrade == null)
        {
            return;
        }

        UpgradePanelController.SetUpgradeDescription(Upgrade.GetDescription());

        if (!(Upgrade.IsAvailable()))
        {
            // Shows one below RequiredLevelEnabled, so a value of 4 displays level 3.
            UpgradePanelController.SetUnlockConditionLevel(Upgrade.RequiredLevelEnabled - 1);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        UpdateUpgradeDescription();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the button clears the text set on enter.
        UpgradePanelController.ResetUpgradeDescription();
    }
}
