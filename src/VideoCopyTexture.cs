/*
 * Each frame, while the MediaPlayerCtrl is paused or playing and has a video texture, sets that
 * texture as this object's MeshRenderer material main texture.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UniRx;


public class VideoCopyTexture : MonoBehaviour {

	public MediaPlayerCtrl m_srcVideo;
	
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_srcVideo != null)
		{
			if(m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED ||
				m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				// Comparing first skips reassigning an unchanged texture every frame.
				if (m_srcVideo.GetVideoTexture () != null && GetComponent<MeshRenderer> ().material.mainTexture != m_srcVideo.GetVideoTexture())
				{
					GetComponent<MeshRenderer>().material.mainTexture = m_srcVideo.GetVideoTexture();
				}
			}
		}

	}
}
