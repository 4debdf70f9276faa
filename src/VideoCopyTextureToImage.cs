/*
 * Each frame, while the MediaPlayerCtrl is paused or playing and exposes a video texture, shows
 * that texture in the assigned RawImage.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UniRx;

public class VideoCopyTextureToImage : MonoBehaviour
{
	
	public MediaPlayerCtrl m_srcVideo;
	/// <summary>
	/// Must be set in the Inspector; only m_srcVideo is null-checked.
	/// </summary>
	public UnityEngine.UI.RawImage destinationImage;

	void Start()
	{

	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_srcVideo != null)
		{
			if (m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED ||
			    m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				if (m_srcVideo.GetVideoTexture() != null )
				{
					destinationImage.texture = m_srcVideo.GetVideoTexture();
				}
			}
		}
	}
}
