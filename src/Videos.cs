/*
 * Drives the video screen: playMovie shows the player and loads a URL, and the player's ready
 * callback starts playback. Update keeps the seek slider in step with the position unless the user
 * is dragging it. Update also fades the controls toward a target alpha that the show, hide and
 * toggle methods set. Hiding is scheduled six seconds after a movie starts and is cancelled by
 * play and sound presses. selectCategory filters the thumbnails by category.
 */
using UnityEngine;
using ArabicSupport;
using System;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using LinqTools;

public class Videos : MonoBehaviour
{
	public VideoLoader videoLoader;

	public GameObject videoUI;
	public MediaPlayerCtrl mediaPlayer;
	public RawImage videoTexture;
	public GameObject videoLoading;

	public RectTransform contentHolder;
	public DropdownButton dropdown;

	public Slider slider;
	public Button btnSound;

	public Sprite soundOn;
	public Sprite soundOff;

	public Button btnPlay;
	public Sprite texPlay;
	public Sprite texPause;

	public LikeButton likeButton;

	public CanvasGroup videoControls;

	float volume = 1;

	float videoControlsAlphaTarget = 1;

	bool isDraggingSlider = false;
	bool moviePlayComplete = false;

	void Start()
	{
		videoUI.SetActive(false);
		hideLoading();

		mediaPlayer.OnReady += videoReady;
		mediaPlayer.OnEnd += videoEnded;

		if (Application.platform == RuntimePlatform.Android)
		{
			// Android shows the video image flipped vertically, and iOS shows it unflipped.
			videoTexture.rectTransform.localScale = new Vector3(1, -1, 1);
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			videoTexture.rectTransform.localScale = new Vector3(1, 1, 1);
		}

		dropdown.itemSelected += selectCategory;
	}

	void Update()
	{
		if (!isDraggingSlider)
		{
			// Maps the position into 5..95 on the slider: 30 s into 60 s gives 50. When both
			// position and duration are zero the result is NaN, which is skipped so the slider
			// keeps its value.
			float timePercentage = ((float)mediaPlayer.GetSeekPosition() / (float)mediaPlayer.GetDuration()) * 90 + 5;
			if (!float.IsNaN(timePercentage))
			{

				slider.value = Mathf.Clamp(timePercentage, 0, 100);
			}
		}

		if (videoUI.activeSelf)
		{
			// Alpha moves by 2 per second, so a full fade takes half a second.
			videoControls.alpha = Mathf.MoveTowards(videoControls.alpha, videoControlsAlphaTarget, Time.deltaTime * 2);
		}
	}

	public void playMovie(VideoThumb videoThumb)
	{
		likeButton.likes = videoThumb.getLikes();
		likeButton.itemId = videoThumb.videoId;

		string movieUrl =  videoThumb.getVideoUrl();

		videoUI.SetActive(true);


		// The name is kept so clickPlayButton can reload the movie after it ends.
		mediaPlayer.m_strFileName = movieUrl;
		mediaPlayer.Load(movieUrl);

		btnPlay.image.sprite = texPause;

        slider.value = 0;

		videoControls.alpha = 1;

		showVideoControls();

		CancelInvoke("hideVideoControls");
		// Cancelling first stops a hide scheduled for an earlier movie from firing early.
		Invoke("hideVideoControls", 6);

		AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_VIDEO_PLAY,
		new UniRx.Tuple<string, string>[]
		{
			UniRx.Tuple.Create<string, string>(
				AnalyticsManager.PARAM_VIDEO_ID,
				videoThumb.videoId.ToString()
			),
		}.ToDictionary(k => k.Item1, v => v.Item2));

		SoundManager.instance.fadeOutAmbients();
	}

	private void hideVideoControls()
	{
		videoControlsAlphaTarget = 0;
	}

	public void showVideoControls()
	{
		videoControlsAlphaTarget = 1;
	}

	public void toggleVideoControls()
	{
		videoControlsAlphaTarget = 1 - videoControlsAlphaTarget;
	}

	public void stopMovie()
	{
		mediaPlayer.Stop();
		mediaPlayer.UnLoad();
		videoUI.SetActive(false);

		SoundManager.instance.fadeInAmbients();
	}

	void videoReady()
	{
		Invoke("hideLoading", 0.5f);

		if (!mediaPlayer.isMoviePlaying())
		{
			mediaPlayer.Play();
		}
	}

	public void hideLoading()
	{
		videoLoading.SetActive(false);
	}

	public void showLoading()
	{
		videoLoading.SetActive(true);
	}

	void videoEnded()
	{
		Debug.Log("movie ended");

		btnPlay.image.sprite = texPlay;
		moviePlayComplete = true;
	}

	public void selectCategory(string selectedItem)
	{
		foreach (Transform thumb in contentHolder)
		{
			// Matches case-insensitively, and the first dropdown item shows every thumb.
			bool show = thumb.GetComponent<VideoThumb>().category.ToUpper().Equals(selectedItem.ToUpper()) || dropdown.items[0].Equals(selectedItem);

			thumb.gameObject.SetActive(show);
			thumb.GetComponent<VideoThumb>().visibleInCategory = show;
		}

		contentHolder.offsetMin = new Vector2(0, 0);

		videoLoader.repositionThumbs();
	}

	public void clickPlayButton()
	{
		if (moviePlayComplete)
		{
			// Reloading restarts an ended movie, and videoReady plays it once loaded.
			mediaPlayer.Load(mediaPlayer.m_strFileName);
			moviePlayComplete = false;
			btnPlay.image.sprite = texPause;
		}
		else if (!mediaPlayer.isMoviePlaying())
		{
			Debug.Log("play " + mediaPlayer.isEnded() + " " + mediaPlayer.GetCurrentState());
			mediaPlayer.Play();
			btnPlay.image.sprite = texPause;
		}
		else
		{
			Debug.Log("stop");
			mediaPlayer.Pause();
			btnPlay.image.sprite = texPlay;
		}

		// Any press keeps the controls shown by cancelling the pending hide.
		CancelInvoke("hideVideoControls");
	}

	public void toggleSound()
	{
		// Volume is only ever 1 or 0, so this toggles mute.
		volume = 1 - volume;
		mediaPlayer.SetVolume(volume);
		btnSound.image.sprite = (volume == 1) ? soundOn : soundOff;

		CancelInvoke("hideVideoControls");
	}

	public void startSliderDrag()
	{
		isDraggingSlider = true;
	}

	public void stopSliderDrag()
	{
		isDraggingSlider = false;

		// Reads the slider value as a percentage of duration, e.g. 50 of 60000 gives 30000.
		int seekPosition = Mathf.RoundToInt(slider.value / 100 * mediaPlayer.GetDuration());

		mediaPlayer.SeekTo(seekPosition);
	}
}
