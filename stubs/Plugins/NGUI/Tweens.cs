// Stands in for NGUI's tweens (UITweener, TweenScale, TweenPosition, TweenAlpha), run by the frame loop.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float factor;
    private float direction = 1f;

    public void PlayForward()
    {
        this.Play(true);
    }

    public void PlayReverse()
    {
        this.Play(false);
    }

    public void Play(bool forward)
    {
        this.direction = forward ? 1f : -1f;
        this.enabled = true;
    }

    /// <summary>Goes back to the start of the current direction and shows it.</summary>
    public void ResetToBeginning()
    {
        this.factor = this.direction > 0f ? 0f : 1f;
        this.OnUpdate(this.Ease(this.factor), false);
    }

    public void SetOnFinished(EventDelegate.Callback callback)
    {
        this.onFinished.Clear();
        this.onFinished.Add(new EventDelegate(callback));
    }

    protected virtual void Update()
    {
        float delta = this.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        this.factor += (this.duration > 0f ? delta / this.duration : 1f) * this.direction;
        bool finished = false;
        if (this.style == Style.Loop)
        {
            this.factor -= Mathf.Floor(this.factor);
        }
        else if (this.style == Style.PingPong && (this.factor > 1f || this.factor < 0f))
        {
            this.factor = this.factor > 1f ? 2f - this.factor : -this.factor;
            this.direction = -this.direction;
        }
        else if (this.style == Style.Once && (this.factor >= 1f || this.factor <= 0f))
        {
            this.factor = Mathf.Clamp01(this.factor);
            finished = true;
        }
        this.OnUpdate(this.Ease(this.factor), finished);
        if (finished)
        {
            // Stopped first, so a finish handler may play the tween again.
            this.enabled = false;
            EventDelegate.Execute(this.onFinished);
        }
    }

    /// <summary>
    /// This stub eases with quadratic curves, for example EaseIn at 0.5 gives 0.25, while NGUI's
    /// UITweener uses sine-based curves for EaseIn, EaseOut and EaseInOut.
    /// </summary>
    private float Ease(float f)
    {
        switch (this.method)
        {
            case Method.EaseIn:
                return f * f;
            case Method.EaseOut:
                return 1f - (1f - f) * (1f - f);
            case Method.EaseInOut:
                return f < 0.5f ? 2f * f * f : 1f - 2f * (1f - f) * (1f - f);
            default:
                return f;
        }
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        this.transform.localScale = Vector3.LerpUnclamped(this.from, this.to, factor);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        this.transform.localPosition = Vector3.LerpUnclamped(this.from, this.to, factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget widget = this.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = this.from + (this.to - this.from) * factor;
        }
    }
}
