// Stand-in for the LeanTween plug-in: tweens of values, UI positions, scales and alphas, run on the engine loop by a hidden runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only eight of LeanTween's curves are here: the real LeanTweenType also has members such as
/// easeInOutQuad and the bounce curves, and any other curve name fails to compile against this
/// stub.
/// </summary>
public enum LeanTweenType
{
    linear, easeInQuad, easeOutQuad, easeOutCubic, easeInOutSine, easeOutBack, easeOutElastic, easeOutCirc
}

/// <summary>
/// Only the setters used here exist: LeanTween's own LTDescr also offers looping, ignoring time
/// scale and other options that this stub lacks.
/// </summary>
public class LTDescr
{
    internal int id;
    internal GameObject target;
    internal bool hasTarget;
    internal float from, to, time, delay, passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> apply;            // eased 0..1 -> the tweened property
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal Action<object> onCompleteParam;
    internal bool started;
    internal Action onStart;                 // reads the property's starting value when the delay is over

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { onCompleteParam = onComplete; return this; }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInQuad: return Easing.InQuad(t);
            case LeanTweenType.easeOutQuad: return Easing.OutQuad(t);
            case LeanTweenType.easeOutCubic: return Easing.OutCubic(t);
            case LeanTweenType.easeInOutSine: return Easing.InOutSine(t);
            case LeanTweenType.easeOutBack: return Easing.OutBack(t);
            case LeanTweenType.easeOutElastic: return Easing.OutElastic(t);
            case LeanTweenType.easeOutCirc: return Easing.OutCirc(t);
            default: return t;
        }
    }

    /// <summary>Advances by dt; true when finished (or its target is gone).</summary>
    internal bool Advance(float dt)
    {
        if (hasTarget && target == null) return true;
        if (delay > 0)
        {
            delay -= dt;
            if (delay > 0) return false;
            dt = -delay;
            delay = 0;
        }
        if (!started)
        {
            started = true;
            if (onStart != null) onStart();
        }
        passed += dt;
        float t = time <= 0 ? 1 : Mathf.Clamp01(passed / time);
        float k = Eased(t);
        if (apply != null) apply(k);
        if (onUpdate != null) onUpdate(from + (to - from) * k);
        if (t < 1) return false;
        if (onComplete != null) onComplete();
        if (onCompleteParam != null) onCompleteParam(null);
        return true;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;
    static int nextId;

    /// <summary>
    /// Tweens go into an open list with no cap, unlike LeanTween, which works from a fixed pool
    /// sized by LeanTween.init.
    /// </summary>
    static LTDescr Add(GameObject target, float from, float to, float time)
    {
        if (runner == null)
        {
            tweens.Clear();
            var host = new GameObject("~LeanTween");
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTweenRunner>();
        }
        var d = new LTDescr { id = ++nextId, target = target, hasTarget = target != null, from = from, to = to, time = time };
        tweens.Add(d);
        return d;
    }

    internal static void Update(float dt)
    {
        // Tweens added by callbacks during this frame start on the next one.
        var current = tweens.ToArray();
        foreach (var d in current)
        {
            bool finished = true;
            try { finished = d.Advance(dt); }
            finally { if (finished) tweens.Remove(d); }   // a callback that throws ends its tween
        }
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(gameObject, from, to, time);
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(null, 0, 0, 0).setDelay(delayTime).setOnComplete(callback);
    }

    /// <summary>Moves a UI element's anchored position.</summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        var d = Add(rectTrans.gameObject, 0, 1, time);
        Vector3 start = Vector3.zero;
        d.onStart = () => start = rectTrans.anchoredPosition3D;
        d.apply = k => rectTrans.anchoredPosition3D = start + (to - start) * k;
        return d;
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        var d = Add(rectTrans.gameObject, 0, 1, time);
        Vector3 start = Vector3.zero;
        d.onStart = () => start = rectTrans.localScale;
        d.apply = k => rectTrans.localScale = start + (to - start) * k;
        return d;
    }

    /// <summary>Fades the alpha of the UI graphic (Image, Text...) on the element.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        var d = Add(rectTrans.gameObject, 0, 1, time);
        float start = 0;
        d.onStart = () => { var g = rectTrans.GetComponent<Graphic>(); start = g != null ? g.color.a : 1f; };
        d.apply = k =>
        {
            var g = rectTrans.GetComponent<Graphic>();
            if (g == null) return;
            Color c = g.color;
            c.a = start + (to - start) * k;
            g.color = c;
        };
        return d;
    }
}

/// <summary>Hidden component that advances LeanTween's tweens once per frame.</summary>
internal class LeanTweenRunner : MonoBehaviour
{
    void Update()
    {
        LeanTween.Update(Time.deltaTime);
    }
}
