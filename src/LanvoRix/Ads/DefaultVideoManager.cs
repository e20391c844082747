/*
 * Plays a rewarded video through the first added provider with one available, passing the reward
 * along. The providers' events set a shared showing flag when a video appears and clear it on
 * completion or failure, so only one video runs at a time.
 */
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace LanvoRix.Ads
{
    /// <summary>
    /// Shows rewarded videos through the providers it is given, the first one with a video ready.
    /// </summary>
    public abstract class DefaultVideoManager<T> : SingletonMonobehaviour<T> where T : MonoBehaviour
    {
        private readonly List<IVideoProvider> _providers = new List<IVideoProvider>();
        private bool _showing;

        public void AddProvider(IVideoProvider provider)
        {
            _providers.Add(provider);
            provider.VideoWillAppear += OnVideoWillAppear;
            provider.VideoCompleted += OnVideoCompleted;
            provider.VideoFailed += OnVideoFailed;
        }

        public bool ShowVideo(string reward)
        {
            // The providers are searched in the order they were added.
            IVideoProvider provider = _providers.Find(p => p.IsVideoAvailable);
            if (provider == null || _showing)
            {
                return false;
            }
            provider.ShowVideo(reward);
            return true;
        }

        public virtual void OnVideoWillAppear(IVideoProvider provider)
        {
            _showing = true;
        }

        /// <summary>
        /// The flag clears whether or not the video was watched to its end. Overrides can use
        /// fullView and reward to decide what to grant.
        /// </summary>
        public virtual void OnVideoCompleted(IVideoProvider provider, bool fullView, string reward)
        {
            _showing = false;
        }

        /// <summary>
        /// A failure clears the flag too, so a failed video does not block the next ShowVideo.
        /// </summary>
        public virtual void OnVideoFailed(IVideoProvider provider)
        {
            _showing = false;
        }
    }
}
