/*
 * Animates a renderer material's "_Blend" value in one of three modes. In flicker mode it jumps
 * randomly each frame. With a non-negative pulsateIndex it runs a repeating LeanTween fade.
 * Otherwise it ping-pongs over the duration.
 */
using UnityEngine;

public class TextureFadeScript : MonoBehaviour {

    public bool flicker;
    public int pulsateIndex = -1;
    public float duration = 2.0f;
    private Renderer _renderer;

	void Start () {
        _renderer = GetComponent<Renderer>();

        if (pulsateIndex >= 0)
        {
            // The first fade from 1 to 0 takes one second after a delay of pulsateIndex seconds,
            // so rows with different indices start staggered. Each completion then chains
            // startPulsateAnimation.
            LeanTween
                .value(gameObject, x => _renderer.material.SetFloat("_Blend", x), 1.0f, 0.0f, 1.0f)
                .setDelay(pulsateIndex)
                .setOnComplete(() => startPulsateAnimation());
            return;
            
        }
	}

    void startPulsateAnimation()
    {
        // Repeats the one-second fade after a two-second pause by re-scheduling itself when it
        // completes.
        LeanTween
            .value(gameObject, x => _renderer.material.SetFloat("_Blend", x), 1.0f, 0.0f, 1.0f)
            .setDelay(2.0f)
            .setOnComplete(() => startPulsateAnimation());
    }

	void Update () {
        if (flicker)
        {
            // The integer overload of Random.Range excludes its upper bound, so the value is 0 or
            // 1 each frame.
            _renderer.material.SetFloat("_Blend", Random.Range(0, 2));
            return;
        } else {
            if (pulsateIndex >= 0)
            {
                // While pulsating, the tween owns "_Blend" and Update leaves it alone.
                return;
            }

            // The value climbs from 0 to 1 over the duration, then falls back. With the default of
            // 2, a full cycle takes four seconds.
            float alpha = Mathf.PingPong(Time.time, duration) / duration;

            _renderer.material.SetFloat("_Blend", alpha);
        }

    }
}
