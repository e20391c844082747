/*
 * Static helpers that attach a TweenScale or TweenPosition to a game object, set it relative to
 * the object's current transform and start it forward. They differ in how they treat an existing
 * tween and in cleanup. FlashScale and AnimateTo destroy their tween when it ends, and SingleScale
 * hands it to the callback. PingPongScale leaves its tween running.
 */
using UnityEngine;
using System;

namespace LanvoRix
{
    public class TweenHelper
    {
        /// <summary>
        /// Private so the class is used only through its static methods.
        /// </summary>
        private TweenHelper()
        {
        }

        public static TweenScale FlashScale(
            GameObject go,
            float toScale,
            float duration,
            UITweener.Method method = UITweener.Method.EaseInOut)
        {
            // An object with exactly this name is skipped and null is returned.
            if (go != null && go.name != null && go.name == "scenery_tree_7")
            {
                return null;
            }

            var tween = go.GetComponent<TweenScale>();
            // Refusing when a TweenScale exists keeps flashes from stacking and keeps the scale
            // read below from being a mid-tween value.
            if (tween != null)
            {
                return null;
            }

            tween = go.AddComponent<TweenScale>();
            Vector3 originalScale = go.transform.localScale;
            tween.from = originalScale;
            tween.to = toScale * originalScale;
            tween.method = method;
            // Half of the duration each way, e.g. 0.5 seconds up and 0.5 seconds back for a
            // duration of 1.
            tween.duration = 0.5f * duration;
            // When the forward pass ends, the handler is swapped for a cleanup one and the tween
            // is reversed. The reverse pass then destroys the tween and restores the exact
            // original scale.
            tween.SetOnFinished(() =>
            {
                tween.SetOnFinished(() =>
                {
                    UnityEngine.Object.Destroy(tween);
                    go.transform.localScale = originalScale;
                });
                tween.PlayReverse();
            });
            tween.PlayForward();

            return tween;
        }

        public static TweenPosition AnimateTo(
            GameObject go,
            Vector2 toPosition,
            float duration,
            UITweener.Method method,
            Action onComplete = null)
        {
            var tween = go.GetComponent<TweenPosition>();
            // An existing TweenPosition is returned unchanged, so the new target, duration and
            // onComplete are ignored.
            if (tween != null)
            {
                return tween;
            }

            tween = go.AddComponent<TweenPosition>();
            tween.from = go.transform.localPosition;
            tween.to = toPosition;
            tween.method = method;
            tween.duration = duration;
            tween.SetOnFinished(() =>
            {
                UnityEngine.Object.Destroy(tween);
                if (onComplete != null)
                {
                    onComplete();
                }
            });
            tween.PlayForward();

            return tween;
        }

        /// <summary>
        /// Scales a gameobject up, or down, once and then calls the provided callback delegate.
        /// </summary>
        /// <returns>The TweenScale single instance.</returns>
        /// <param name="go">GameObject.</param>
        /// <param name="fromScale">Scale to tween from.</param>
        /// <param name="duration">Duration over which to perform tween.</param>
        /// <param name="method">TweenMethod.</param>
        /// <param name="onComplete">OnComplete.</param>
        public static TweenScale SingleScale(GameObject go, float fromScale, float duration, UITweener.Method method, Action<TweenScale> onComplete)
        {
            // The end factor is 1 - fromScale: a fromScale of 0.2 tweens from 0.2 to 0.8 of the
            // current scale, and 0 tweens from 0 to 1.
            return SingleScale(go, fromScale * Vector3.one, (1 - fromScale) * Vector3.one, duration, method, onComplete);
        }

        public static TweenScale SingleScale(
            GameObject go,
            Vector3 fromScale,
            Vector3 toScale,
            float duration,
            UITweener.Method method,
            Action<TweenScale> onComplete)
        {
            // Both factors are multiplied component-wise by the current localScale, so they are
            // relative: with a scale of 2, a factor of 0.5 gives 1.
            fromScale.Scale(go.transform.localScale);
            toScale.Scale(go.transform.localScale);

            // A new TweenScale is added even if one is already there.
            TweenScale tween = go.AddComponent<TweenScale>();
            tween.from = fromScale;
            tween.to = toScale;
            tween.method = method;
            tween.duration = duration;
            if (onComplete != null)
            {
                tween.SetOnFinished(() => { onComplete(tween); });
            }
            tween.PlayForward();

            return tween;
        }

        public static TweenScale PingPongScale(
            GameObject go,
            float toScale,
            float duration,
            UITweener.Method method = UITweener.Method.EaseInOut)
        {
            TweenScale tween = go.AddComponent<TweenScale>();
            tween.from = go.transform.localScale;
            tween.to = toScale * go.transform.localScale;
            tween.method = method;
            tween.duration = duration;
            // PingPong keeps bouncing between the two scales, and nothing here removes it.
            tween.style = UITweener.Style.PingPong;
            tween.PlayForward();

            return tween;
        }
    }
}
