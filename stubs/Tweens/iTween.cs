// Stand-in for the iTween plug-in: MoveBy, RotateTo and ScaleTo tweens run as components on their objects.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only five ease names exist here, so any other iTween ease name given as easetype, such as
    /// linear or spring, makes Enum.Parse throw instead of picking that curve.
    /// </summary>
    public enum EaseType { easeOutQuad, easeInOutQuad, easeInQuint, easeOutQuint, easeOutExpo }
    /// <summary>
    /// The plug-in's loop value is absent, so a looptype of loop throws here.
    /// </summary>
    public enum LoopType { none, pingPong }

    enum Kind { MoveBy, RotateTo, ScaleTo }

    Kind kind;
    Hashtable args;
    float time = 1f, delay, passed;
    EaseType easeType = EaseType.easeOutExpo;
    LoopType loopType = LoopType.none;
    bool isLocal, worldSpace, started, forward = true;
    Vector3 start, end, applied;

    /// <summary>Builds the argument table from name, value pairs; names are case-insensitive.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        // An odd count drops the last name without a word; iTween's Hash logs an error and returns
        // null instead.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
        return table;
    }

    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateTo); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }

    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        var lowered = new Hashtable();
        foreach (DictionaryEntry e in args) lowered[e.Key.ToString().ToLowerInvariant()] = e.Value;
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        // Callback keys such as oncomplete are stored but never sent, unlike iTween.
        tween.args = lowered;
        tween.time = Number(lowered, "time", 1f);
        tween.delay = Number(lowered, "delay", 0f);
        tween.isLocal = lowered["islocal"] is bool && (bool)lowered["islocal"];
        tween.worldSpace = lowered["space"] != null && (lowered["space"].ToString().ToLowerInvariant() == "world");
        if (lowered["easetype"] != null) tween.easeType = (EaseType)Enum.Parse(typeof(EaseType), lowered["easetype"].ToString(), true);
        if (lowered["looptype"] != null) tween.loopType = (LoopType)Enum.Parse(typeof(LoopType), lowered["looptype"].ToString(), true);
        if (tween.delay <= 0) tween.Begin();
    }

    static float Number(Hashtable args, string key, float fallback)
    {
        object v = args[key];
        return v == null ? fallback : Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture);
    }

    Vector3 Target(Vector3 current)
    {
        // Only x, y and z are read; the whole-vector arguments the plug-in takes, such as amount,
        // rotation or scale, are ignored.
        return new Vector3(Number(args, "x", current.x), Number(args, "y", current.y), Number(args, "z", current.z));
    }

    /// <summary>Reads the starting values; a newer tween of the same kind on the object replaces an older one.</summary>
    void Begin()
    {
        started = true;
        foreach (var other in GetComponents<iTween>())
            if (other != this && other.started && other.kind == kind) Destroy(other);
        switch (kind)
        {
            case Kind.MoveBy:
                start = Vector3.zero;
                end = Target(Vector3.zero);
                break;
            case Kind.RotateTo:
                start = isLocal ? transform.localEulerAngles : transform.eulerAngles;
                end = Target(start);
                end = new Vector3(start.x + Turn(start.x, end.x), start.y + Turn(start.y, end.y), start.z + Turn(start.z, end.z));
                break;
            case Kind.ScaleTo:
                start = transform.localScale;
                end = Target(start);
                break;
        }
        applied = start;
        if (time <= 0) Apply(1f);
    }

    /// <summary>The shortest signed turn from one angle to another, in degrees.</summary>
    static float Turn(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    float Ease(float t)
    {
        switch (easeType)
        {
            case EaseType.easeOutQuad: return Easing.OutQuad(t);
            case EaseType.easeInOutQuad: return Easing.InOutQuad(t);
            case EaseType.easeInQuint: return Easing.InQuint(t);
            case EaseType.easeOutQuint: return Easing.OutQuint(t);
            default: return Easing.OutExpo(t);
        }
    }

    /// <summary>Puts the property at fraction t of the way; true when the tween is over.</summary>
    bool Apply(float t)
    {
        t = Mathf.Clamp01(t);
        Vector3 value = start + (end - start) * Ease(forward ? t : 1 - t);
        switch (kind)
        {
            case Kind.MoveBy:
                Vector3 step = value - applied;
                if (worldSpace) transform.position += step;
                else transform.position += transform.rotation * step;
                break;
            case Kind.RotateTo:
                if (isLocal) transform.localEulerAngles = value; else transform.eulerAngles = value;
                break;
            case Kind.ScaleTo:
                transform.localScale = value;
                break;
        }
        applied = value;
        if (t < 1) return false;
        if (loopType == LoopType.none) { Destroy(this); return true; }
        passed = 0;
        forward = !forward;
        return false;
    }

    void Update()
    {
        if (!started)
        {
            delay -= Time.deltaTime;
            if (delay > 0) return;
            Begin();
            if (time <= 0) return;
        }
        if (time <= 0) return;
        passed += Time.deltaTime;
        Apply(passed / time);
    }
}
