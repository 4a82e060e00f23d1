/*
 * Blinks an image's alpha between MinAlpha and MaxAlpha, fading in over AppearTime; once the
 * pointer enters it, it fades out over DisappearTime and then destroys its object. All timers use
 * unscaled time, so Time.timeScale does not affect the effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHighlightAlphaBlinkController : UIHighlight, IPointerEnterHandler
{
	[SerializeField] private Image Image;
	[SerializeField] private float AppearTime = 1.5f;
	[SerializeField] private float DisappearTime = 1.5f;
	[SerializeField] private float MaxAlpha = 1f;
	[SerializeField] private float MinAlpha = 0.5f;
	[SerializeField] private float BlinkSpeed = 0.8f;

	private bool Finishing = false;
	private float BlinkTimer;
	private float AppearTimer;
	private float DisappearTimer;

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Each pointer enter resets the fade-out timer, so repeated enters restart the fade-out.
		Finishing = true;
		DisappearTimer = 0;
	}

	private void Start()
	{
		// Starts fully transparent so nothing flashes before the first Update.
		Image.color = GameUtil.ColorTransparent;
	}

	private void Update()
	{
		BlinkTimer += Time.unscaledDeltaTime;
		float new_alpha = Mathf.Lerp(MinAlpha, MaxAlpha, MathUtil.Interpolation.SmoothValue01(BlinkTimer * BlinkSpeed));

		if(!Finishing)
		{
			AppearTimer += Time.unscaledDeltaTime;
		}
		// Appear factor: 0.75 seconds into a 1.5 second AppearTime the alpha is halved; it stays
		// at the level reached once finishing begins.
		new_alpha *= Mathf.Min(AppearTimer / AppearTime , 1);

		if(Finishing)
		{
			DisappearTimer += Time.unscaledDeltaTime;
			// Fade-out factor: 0.75 seconds into a 1.5 second DisappearTime the alpha is halved
			// again.
			new_alpha *= (1 - Mathf.Min(DisappearTimer / DisappearTime, 1));
		}
		
		Image.color = new Color(1, 1, 1, new_alpha);

		if(Finishing && DisappearTimer > DisappearTime)
		{
			Destroy(gameObject);
		}
	}
}
