/*
 * A tooltip trigger for the train-sell button that appends the train's sell price to the message.
 * No tooltip is requested while Train is unset; list element controllers assign it.
 */
using UnityEngine.EventSystems;

public class TooltipControllerSellTrain : TooltipControllerBase, IPointerEnterHandler
{
    internal Train Train { get; set; }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Train == null)
        {
            return;
        }

        // Append the price of the train
        Game.mGameRoot.TooltipManager.MouseEnteredElement(gameObject, TextMessages.Tooltips.GetMessage(TooltipValue) + Game.mTrainManager.GetSellPrice(Train));
    }
}
