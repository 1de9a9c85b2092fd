// Stand-in for NGUI's tweeners (UITweener, TweenAlpha, TweenPosition, TweenScale, TweenRotation, UIPlayTween; NGUI 3.x,
// global namespace): they run over the player loop's frames as NGUI's do and fire onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    private static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mDuration, mAmountPerDelta = 1000f, mFactor;

    private float amountPerDelta
    {
        get
        {
            if (duration == 0f) return 1000f;
            if (mDuration != duration) { mDuration = duration; mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta); }
            return mAmountPerDelta;
        }
    }


    protected virtual void Start() { DoUpdate(); }
    protected virtual void Update() { DoUpdate(); }
    protected virtual void OnDisable() { mStarted = false; }

    // One frame: advance the factor by the unscaled delta; a finished Once tween
    // disables itself and runs onFinished with UITweener.current set (one-shot handlers are dropped, the others kept).
    protected void DoUpdate()
    {
        // Scaled time and any start delay are ignored here, whereas NGUI's UITweener uses unscaled
        // time only while ignoreTimeScale is set (as it is by default) and waits out its delay
        // before moving.
        float delta = Time.unscaledDeltaTime;
        if (!mStarted) { delta = 0f; mStarted = true; }
        mFactor += duration == 0f ? 1f : amountPerDelta * delta;
        if (style == Style.Loop) { if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor); }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
        }
        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current == this) return;
            UITweener before = current;
            current = this;
            List<EventDelegate> temp = onFinished;
            onFinished = new List<EventDelegate>();
            try { EventDelegate.Execute(temp); }
            finally
            {
                foreach (EventDelegate ed in temp) if (ed != null && !ed.oneShot) EventDelegate.Add(onFinished, ed, ed.oneShot);
                current = before;
            }
        }
        else Sample(mFactor, false);
    }

    private void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseIn) val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
        else if (method == Method.EaseOut) val = Mathf.Sin(0.5f * Mathf.PI * val);
        else if (method == Method.EaseInOut) val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
        // No animationCurve is applied after the easing here, whereas NGUI's UITweener also passes
        // the value through its animationCurve, which is a straight line unless changed.
        OnUpdate(val, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
    public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    internal void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        if (!enabled) { enabled = true; mStarted = false; }
        DoUpdate();
    }

    // Back to the start of the current direction (the end when playing in reverse), sampled at once.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }
}

// Sets the alpha of the UIRect (UIWidget or UIPanel) on its object, else of one below it.
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    UIRect mRect;
    bool mCached;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (!mCached) { mCached = true; mRect = GetComponent<UIRect>(); if (mRect == null) mRect = GetComponentInChildren<UIRect>(); }
        if (mRect != null) mRect.alpha = Mathf.Lerp(from, to, factor);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    protected override void OnUpdate(float factor, bool isFinished) { transform.localPosition = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
    [SerializeField] private Vector3 from = Vector3.one, to = Vector3.one;
    protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = from * (1f - factor) + to * factor; }
}

public class TweenRotation : UITweener
{
    [SerializeField] private Vector3 from, to;
    protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(from * (1f - factor) + to * factor); }
}

// Plays the tweeners of tweenTarget; onFinished runs once all of them have finished.
public class UIPlayTween : MonoBehaviour
{
    private static UIPlayTween current;

    public GameObject tweenTarget;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    int mActive;

    void Awake() { if (tweenTarget == null) tweenTarget = gameObject; }

    /// <summary>
    /// Only the target's own tweeners are played, and an inactive target is left alone, whereas
    /// NGUI's UIPlayTween can also enable the target first, include children, filter by tween group
    /// and reset tweens on play.
    /// </summary>
    public void Play(bool forward)
    {
        mActive = 0;
        GameObject go = tweenTarget == null ? gameObject : tweenTarget;
        if (!NGUITools.GetActive(go)) return;
        foreach (UITweener tw in go.GetComponents<UITweener>())
        {
            ++mActive;
            EventDelegate.Add(tw.onFinished, OnFinished, true);
            tw.Play(forward);
        }
    }

    void OnFinished()
    {
        if (--mActive != 0 || current != null) return;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = null; }
    }
}
