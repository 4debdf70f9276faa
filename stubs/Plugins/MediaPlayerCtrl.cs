// Stand-in for the MediaPlayerCtrl video player plug-in: plays no pictures; its state, position and events follow engine time.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    public delegate void VideoReady();
    public delegate void VideoEnd();

    /// <summary>
    /// No video is decoded, so every clip is taken to last this long (seconds); a setting the host
    /// or a test may change.
    /// </summary>
    public static float PlaceholderDurationSeconds = 10f;

    public string m_strFileName;
    public VideoReady OnReady;
    public VideoEnd OnEnd;

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    bool loading, playWhenReady;
    float position;     // seconds
    float volume = 1f;
    Texture2D texture;

    /// <summary>Opens a clip; it becomes READY on the next frame (then OnReady), or ERROR when there is no name.</summary>
    public void Load(string strFileName)
    {
        UnLoad();
        m_strFileName = strFileName;
        if (string.IsNullOrEmpty(strFileName)) { state = MEDIAPLAYER_STATE.ERROR; return; }
        loading = true;
    }

    public void UnLoad()
    {
        loading = false;
        playWhenReady = false;
        position = 0;
        state = MEDIAPLAYER_STATE.NOT_READY;
        if (texture != null) Destroy(texture);
        texture = null;
    }

    public void Play()
    {
        if (state == MEDIAPLAYER_STATE.NOT_READY) { playWhenReady = true; return; }
        if (state == MEDIAPLAYER_STATE.ERROR) return;
        if (state == MEDIAPLAYER_STATE.END) position = 0;
        state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
        playWhenReady = false;
    }

    public void Stop()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING || state == MEDIAPLAYER_STATE.PAUSED) state = MEDIAPLAYER_STATE.STOPPED;
        playWhenReady = false;
        position = 0;
    }

    /// <summary>Moves to a position in milliseconds.</summary>
    public void SeekTo(int iSeek)
    {
        position = Mathf.Clamp(iSeek / 1000f, 0, PlaceholderDurationSeconds);
    }

    public void SetVolume(float fVolume) { volume = fVolume; }
    public MEDIAPLAYER_STATE GetCurrentState() { return state; }
    public Texture2D GetVideoTexture() { return texture; }

    /// <summary>Length in milliseconds, 0 until the clip is ready.</summary>
    public int GetDuration()
    {
        return state == MEDIAPLAYER_STATE.NOT_READY || state == MEDIAPLAYER_STATE.ERROR ? 0 : (int)(PlaceholderDurationSeconds * 1000);
    }

    /// <summary>Position in milliseconds.</summary>
    public int GetSeekPosition() { return (int)(position * 1000); }

    public bool isMoviePlaying() { return state == MEDIAPLAYER_STATE.PLAYING; }
    public bool isEnded() { return state == MEDIAPLAYER_STATE.END; }

    void Update()
    {
        if (loading)
        {
            loading = false;
            state = MEDIAPLAYER_STATE.READY;
            texture = new Texture2D(16, 9);
            if (OnReady != null) OnReady();
            if (playWhenReady) { playWhenReady = false; state = MEDIAPLAYER_STATE.PLAYING; }
            return;
        }
        if (state != MEDIAPLAYER_STATE.PLAYING) return;
        position += Time.deltaTime;
        if (position < PlaceholderDurationSeconds) return;
        position = PlaceholderDurationSeconds;
        state = MEDIAPLAYER_STATE.END;
        if (OnEnd != null) OnEnd();
    }
}
