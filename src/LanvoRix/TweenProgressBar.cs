/*
 * Drives progressBar.value linearly from `from` to `to` as the tween factor runs from 0 to 1.
 */
using UnityEngine;

namespace LanvoRix
{
    [RequireComponent(typeof(UIProgressBar))]
    public class TweenProgressBar : UITweener
    {
        public float from = 0.0f;
        public float to = 1.0f;
        public UIProgressBar progressBar;

        protected override void OnUpdate(float factor, bool isfinished)
        {
            progressBar.value = from * (1f - factor) + to * factor;
        }
    }
}
