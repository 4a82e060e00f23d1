/*
 * Shows the current edit mode name, a set of message lines and a temporary info banner that fades
 * out. SetInfoMessage restarts the banner's clock, and Update advances it with unscaled time. The
 * text and background alpha fade over the last InfoMessageFadeOutTime seconds, and the banner is
 * hidden after InfoMessageTimeLength seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameMessageContoller : MonoBehaviour
{
    [SerializeField]
    private Text EditModeNameText;

    [SerializeField]
    private Text[] MessageText;

    [SerializeField]
    private float InfoMessageTimeLength = 2.5f;
    [SerializeField]
    private float InfoMessageFadeOutTime = 0.5f;

    [SerializeField]
    private Text InfoText;
    [SerializeField]
    private Image InfoImage;


    private float CurrentTime;

    private static Color InfoTextColor = Color.white;

    internal void SetModeName(string name)
    {
        EditModeNameText.text = name;
    }

    /// <summary>
    /// Fills the text slots in order and hides the unused ones. If more strings arrive than there
    /// are slots, it logs an error and leaves every slot unchanged.
    /// </summary>
    internal void SetMessageText(LanguageManager.String[] text)
    {
        if (MessageText.Length < text.Length)
        {
            Debug.LogError("Message count is greater than number of message text strings in UI.");
            return;
        }
        for (int i = 0; i != MessageText.Length; i++)
        {
            if (i >= text.Length)
            {
                MessageText[i].gameObject.SetActive(false);
                continue;
            }
            MessageText[i].gameObject.SetActive(true);
            MessageText[i].text = text[i].Get();
        }
    }

    internal void SetInfoMessage(string message)
    {
        // An empty message hides the banner instead of showing an empty one.
        if (message.Length == 0)
        {
            HideInfoMessage();
            return;
        }
        InfoImage.gameObject.SetActive(true);
        InfoText.text = message;
        // Restores full opacity in case an earlier message was in the middle of fading.
        InfoImage.color = Color.white;
        InfoText.color = InfoTextColor;
        CurrentTime = 0;
    }

    internal void HideInfoMessage()
    {
        InfoImage.gameObject.SetActive(false);
    }

    void Update()
    {
        if (InfoImage.gameObject.activeSelf)
        {
            CurrentTime += Time.unscaledDeltaTime;
            if (CurrentTime > InfoMessageTimeLength)
            {
                HideInfoMessage();
            }
            // With the defaults of 2.5 and 0.5, fading starts at 2.0 s, and at 2.25 s alpha is
            // 0.25 / 0.5 = 0.5. The clamp holds alpha at 0 on the frame after the end, when the
            // banner has just been hidden.
            if (CurrentTime > InfoMessageTimeLength - InfoMessageFadeOutTime)
            {
                float timeLeft = InfoMessageTimeLength - CurrentTime;
                float alpha = timeLeft / InfoMessageFadeOutTime;
                alpha = Mathf.Clamp01(alpha);
                InfoText.color = GameUtil.ColorRGBA(InfoTextColor, alpha);
                InfoImage.color = GameUtil.ColorRGBA(Color.white, alpha);
            }
        }
    }
}
