// LeanTween replacement (the tween library is not here): tweens that really run over the engine
// stand-in's simulated time, with their ease, cancel by object and delayed calls. A MonoBehaviour on an
// object kept across scene loads drives them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only three ease types exist here; LeanTween itself defines many more, such as easeOutQuad and
/// easeOutBack, which will not compile against this enum.
/// </summary>
public enum LeanTweenType { linear, easeInOutQuad, easeInOutCubic }

public class LTDescr
{
    internal GameObject target;
    internal float time, duration;
    internal LeanTweenType ease;
    internal Action<float> step, onUpdate;
    internal Action onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
}

public static class LeanTween
{
    static LeanTweenRunner runner;

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = null;
        return d = Add(gameObject, time, p => d.onUpdate?.Invoke(from + (to - from) * p));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.localScale;
        return Add(gameObject, time, p => gameObject.transform.localScale = from + (to - from) * p);
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        var e = gameObject.transform.eulerAngles;
        return Add(gameObject, time, p => gameObject.transform.eulerAngles = new Vector3(e.x, e.y + (to - e.y) * p, e.z));
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        var e = gameObject.transform.eulerAngles;
        return Add(gameObject, time, p => gameObject.transform.eulerAngles = new Vector3(e.x, e.y, e.z + (to - e.z) * p));
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        var d = Add(null, delayTime, null);
        d.onComplete = callback;
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        if (runner) runner.tweens.RemoveAll(d => d.target == gameObject);
    }

    static LTDescr Add(GameObject target, float duration, Action<float> step)
    {
        if (!runner)
        {
            var keeper = new GameObject("LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(keeper);
            runner = keeper.AddComponent<LeanTweenRunner>();
        }
        var d = new LTDescr { target = target, duration = duration, step = step };
        runner.tweens.Add(d);
        return d;
    }

    internal static float Ease(LeanTweenType ease, float p) => ease switch
    {
        LeanTweenType.easeInOutQuad => p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p),
        LeanTweenType.easeInOutCubic => p < 0.5f ? 4 * p * p * p : 1 - 4 * (1 - p) * (1 - p) * (1 - p),
        _ => p,
    };
}

/// <summary>Advances every tween by a frame; a tween whose object is gone is dropped.</summary>
public class LeanTweenRunner : MonoBehaviour
{
    internal readonly List<LTDescr> tweens = new();

    void Update()
    {
        foreach (var d in tweens.ToArray())
        {
            if (!tweens.Contains(d)) continue;
            if (d.target != null && !d.target) { tweens.Remove(d); continue; }
            d.time += Time.deltaTime;
            float p = Math.Min(1, d.time / d.duration);
            d.step?.Invoke(LeanTween.Ease(d.ease, p));
            if (p < 1) continue;
            tweens.Remove(d);
            d.onComplete?.Invoke();
        }
    }
}
