/*
 * Shows a tooltip near a screen position and fades it in or out over a chosen time. Show activates
 * the tooltip, sets the fade time and places it beside the given point inside the screen, and Hide
 * starts a fade-out. Each frame Update moves the alpha toward 1 or 0 on unscaled time and
 * deactivates the object once it reaches 0. HideNow skips the fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipMessageController : MonoBehaviour
{
    private RectTransform ParentRectTransform;

    [SerializeField]
    private Text MessageBoxResizerText = null;

    [SerializeField]
    private Text MessageText = null;

    [SerializeField]
    private Image MessageBackgroundImage = null;

    private float CurrentAlpha = 0f;
    private float TimeInterval = 1f;

    private enum State
    {
        Show,
        Hide
    }
    private State CurrentState = State.Hide;

    internal void SetText(string text)
    {
        // A second text element gets the same string, and its rect size is used when the box is
        // clamped to the screen.
        MessageBoxResizerText.text = text;
        MessageText.text = text;
    }

    private void SetAlphaValue()
    {
        MessageText.color = new Color(1.0f, 1.0f, 1.0f, CurrentAlpha);
        MessageBackgroundImage.color = new Color(1.0f, 1.0f, 1.0f, CurrentAlpha);
    }

    private Vector3 ClampPositionScreen(Vector3 position)
    {
        // Places the box 10 px right of and 32 px below the point, then keeps it at least 15 px
        // from each screen edge, allowing for the box size. For example, on a 1920 px wide screen
        // with a 300 px wide box, x is capped at 1920 - 15 - 300 = 1605.
        float minSpace = 15f;
        float yOffset = 32f;
        float xOffset = 10f;

        Vector3 newPos = position;

        newPos.y -= yOffset;
        newPos.x += xOffset;

        newPos.x = Mathf.Max(minSpace, newPos.x);
        newPos.x = Mathf.Min(Screen.width - minSpace - MessageBoxResizerText.rectTransform.rect.width, newPos.x);
        newPos.y = Mathf.Min(Screen.height - minSpace, newPos.y);
        newPos.y = Mathf.Max(minSpace + MessageBoxResizerText.rectTransform.rect.height, newPos.y);

        return newPos;
    }

    internal void Show(float delta, Vector3 position)
    {
        CurrentState = State.Show;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            // Only a newly activated tooltip starts from 0; one that is already visible or fading
            // out continues from its current alpha.
            CurrentAlpha = 0f;
        }
        // A fade time of zero or less falls back to 1 second, which also keeps 1 / TimeInterval in
        // Update finite.
        TimeInterval = (delta > 0f) ? delta : 1f;
        SetAlphaValue();
        
        // Forcing the layout update gives the resizer text's rect the new text's size before the
        // clamping uses it.
        Canvas.ForceUpdateCanvases();
        MessageBoxResizerText.gameObject.transform.position = ClampPositionScreen(position);
    }

    internal void Hide(float delta)
    {
        if (gameObject.activeSelf)
        {
            CurrentState = State.Hide;
            TimeInterval = (delta > 0f) ? delta : 1f;
        }
    }

    internal void HideNow()
    {
        if (gameObject.activeSelf)
        {
            CurrentState = State.Hide;
            CurrentAlpha = 0f;
            SetAlphaValue();
            gameObject.SetActive(false);
        }        
    }

    void Update()
    {
        // With TimeInterval 0.5, alpha changes by 2 per second, so a full fade takes 0.5 s.
        float alphaSpeed = 1f / TimeInterval;
        
        if (State.Show == CurrentState)
        {
            CurrentAlpha = Mathf.Min(1f, CurrentAlpha + alphaSpeed*Time.unscaledDeltaTime);
        }
        else if (State.Hide == CurrentState)
        {           
            CurrentAlpha -= alphaSpeed * Time.unscaledDeltaTime;
            if (CurrentAlpha <= 0)
            {
                // Deactivating the object stops Update from running until Show activates it again.
                gameObject.SetActive(false);
            }
            CurrentAlpha = Mathf.Max(0, CurrentAlpha);
        }
        SetAlphaValue();
    }

    internal void Reset()
    {
        ParentRectTransform = gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
    }
}
