using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pop-up notice that fades in, stays, fades out and hides itself; timing uses unscaled time so it
/// runs while the game is paused.
/// </summary>
public class PopUpMessagePanelController : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Static, so every panel instance shares the colours captured by the last Start; these are the
    /// full-alpha bases for the fade.
    /// </summary>
    private static Color MessageTextColor = Color.white;
    private static Color PanelColor = Color.white;

    // Show timings
    private float PopUpMessageTimeLength = 5.0f;
    /// <summary>
    /// With a 5 s total and 0.5 s fades, the notice is fully opaque from 0.5 s to 4.5 s.
    /// </summary>
    private float PopUpMessageFadeOutLength = 0.5f;
    private float PopUpMessageFadeInLength = 0.5f;

    // Visible message
    [SerializeField]
    private Text MessageText;
    [SerializeField]
    private Image InfoImage;
    [SerializeField]
    private Image PanelImage;
    private PopUpMessageManager.MessageClickHandler ClickHandler = null;

    // Time management
    private float CurrentTime = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        // Only the RGB of these bases is used, and ShowNewMessage keeps it when it clears the alpha,
        // so the fades are applied on top of the editor colours.
        MessageTextColor = MessageText.color;
        PanelColor = PanelImage.color;
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled so notices still time out when Time.timeScale is zero.
        CurrentTime += Time.unscaledDeltaTime;
        if (CurrentTime > PopUpMessageTimeLength)
        {
            // Time elapsed, hide panel
            gameObject.SetActive(false);
            // Dropping the handler stops a click on a stale notice from firing it after it is
            // shown again.
            ClickHandler = null;
        }
        else
        {
            // Update text Alpha for fade-in and out
            float textAndPanelAlpha = 1.0f;
            if (CurrentTime < PopUpMessageFadeInLength)
            {
                // Example: at 0.25 s with a 0.5 s fade-in, alpha is 0.5.
                textAndPanelAlpha = Mathf.Clamp01(CurrentTime / PopUpMessageFadeInLength);
            }
            else if (CurrentTime > (PopUpMessageTimeLength - PopUpMessageFadeOutLength))
            {
                // Example: at 4.75 s of 5 s with a 0.5 s fade-out, alpha is (5 - 4.75) / 0.5 =
                // 0.5.
                textAndPanelAlpha = Mathf.Clamp01((PopUpMessageTimeLength - CurrentTime) / PopUpMessageFadeOutLength);
            }

            // Alpha is set here because Panel image color aswell has alpha channel
            MessageText.color = GameUtil.ColorRGBA(MessageTextColor, textAndPanelAlpha);
            InfoImage.color = GameUtil.ColorRGBA(Color.white, textAndPanelAlpha);
            PanelImage.color = GameUtil.ColorRGBA(PanelColor, textAndPanelAlpha);
        }
    }

    /// <summary>
    /// Restarts the timer, so a new message replaces the current one and gets its full show time.
    /// </summary>
    internal void ShowNewMessage(string message, PopUpMessageManager.MessageClickHandler clickHandler)
    {
        MessageText.text = message;
        ClickHandler = clickHandler;
        // Starts transparent so there is no full-alpha flash before the next Update applies the
        // fade-in.
        SetInitialColors();
        CurrentTime = 0.0f;
    }

    private void SetInitialColors()
    {
        MessageText.color = GameUtil.ColorRGBA(MessageText.color, 0f);
        InfoImage.color = GameUtil.ColorTransparent;
        PanelImage.color = GameUtil.ColorRGBA(PanelImage.color, 0f);
    }

    /// <summary>
    /// The handler runs at most once per message because it is cleared after the call.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Handle click
        if (ClickHandler != null)
        {
            // Cleared after the call so a second click during the fade-out does nothing.
            ClickHandler.OnClick();
            ClickHandler = null;
        }

        // Force hiding after click
        CurrentTime = Mathf.Max(CurrentTime, PopUpMessageTimeLength - PopUpMessageFadeOutLength);
    }
}
