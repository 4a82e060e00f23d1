/*
 * A tooltip trigger for the wagon-sell button that appends the wagon instance's sell price to the
 * message. Nothing is shown while WagonInstance is unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipControllerSellWagon : TooltipControllerBase, IPointerEnterHandler
{
    internal GameObject WagonInstance { get; set; }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (WagonInstance == null) { return; }

        // Append the price of the wagon
        Game.mGameRoot.TooltipManager.MouseEnteredElement(gameObject, TextMessages.Tooltips.GetMessage(TooltipValue) + Game.mTrainManager.GetSellPrice(WagonInstance));
    }
}
