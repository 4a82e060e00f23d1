/*
 * Plays a language-specific video clip and pauses the game while the panel is active.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerPanelController : MonoBehaviour
{
	// SerializeFields
	[SerializeField] private VideoPlayer VideoPlayer;
	[SerializeField] private MultiLanguageText MovieNameText;

	/// <summary>
	/// Set only when this panel did the pausing, so disabling resumes the game only in that case; a
	/// game already paused by something else stays paused afterwards.
	/// </summary>
	private bool ResumeWhenDisabled;

	internal void PlayVideo(LocalizedVideoClip localizedVideoClip)
	{
		var videoClip = localizedVideoClip.GetVideoClip();
		// With no clip for the current language it logs an error and returns, leaving the player
		// unchanged.
		if(null == videoClip)
		{
			Debug.LogError("Failed to get video clip from localized video clip '" + localizedVideoClip.name + "'. Language: " + LanguageManager.Instance.CurrentLanguage.LanguageType );
			return;
		}

		VideoPlayer.clip = videoClip;
		VideoPlayer.enabled = true;
		MovieNameText.SetKey(localizedVideoClip.NameKey);
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		if (!Game.Paused)
		{
			ResumeWhenDisabled = true;
			Game.Paused = true;
		}
	}

	private void OnDisable()
	{
		if (ResumeWhenDisabled)
		{
			ResumeWhenDisabled = false;
			Game.Paused = false;
		}
		VideoPlayer.clip = null;
	}
}
