using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tracks one hovered element at a time and shows its tooltip after a hover delay of AppearDelay
/// seconds.
/// </summary>
public class TooltipManager : MonoBehaviour
{
    [SerializeField] TooltipMessageController MessageController = default;
    [SerializeField] GameObject TooltipMessagePanel = default;

    GameObject CurrentObject;
    string TooltipText;
    float CurrentTime;
    float AppearDelay = 0.5f;
    float CrossfadeDelay = 0.2f;

    internal void MousePressedOnElement(GameObject element)
    {
        // If mouse pressed on the element that has tooltip - hide it
        if (CurrentObject == element)
        {
            CurrentObject = null;
            MessageController.Hide(CrossfadeDelay);
        }
    }

    internal void MouseEnteredElement(GameObject element, string tooltipText)
    {
        // Re-entering the same element keeps the running timer, so the tooltip does not restart
        // its delay.
        if (element == CurrentObject)
        {
            return;
        }

        if (element != CurrentObject)
        {
            CurrentObject = element;
            TooltipText = tooltipText;
            CurrentTime = 0.0f;

            // Any visible tooltip for the previous element fades out; the new one appears from
            // Update after AppearDelay.
            MessageController.Hide(CrossfadeDelay);

            // Don't show the tooltip yet, after some delay in the Update loop
            return;
        }
    }

    internal void MouseExitedElement(GameObject element)
    {
        // Stop showing tooltip for old element if we are hovering it
        if (CurrentObject == element)
        {
            CurrentObject = null;
            MessageController.Hide(CrossfadeDelay);
        }
    }

    internal void Hide()
    {
        CurrentObject = null;
        MessageController.HideNow();
    }

    internal void Reset()
    {
        TooltipMessagePanel.SetActive(true);
        MessageController.Reset();
        MessageController.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (Game.Paused)
        {
            return;
        }

        // Should we start showing a tooltip?
        if (CurrentObject != null)
        {
            // Unscaled time so the delay does not depend on game speed.
            CurrentTime += Time.unscaledDeltaTime;

            if (CurrentTime >= AppearDelay)
            {
                // The active check keeps Show from being called again every frame once the message
                // is on screen.
                if (!MessageController.gameObject.activeSelf)
                {
                    MessageController.SetText(TooltipText);
                    MessageController.Show(CrossfadeDelay, Input.mousePosition);
                }
            }
        }
    }
}
