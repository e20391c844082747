/*
 * Adapts one AdClient to three provider interfaces at once. The constructor subscribes to the
 * client's appear, close and fail callbacks, and each handler switches on the ad format to raise
 * the matching provider event with this object as sender. Availability checks and Show calls go
 * straight through with the matching AdFormat; only a rewarded video passes a reward string to
 * Show. A failed rewarded video raises VideoFailed, while a failed interstitial or offerwall goes
 * down the close path and raises its dismissed event.
 */
using System;
using AdNetwork;

namespace LanvoRix.Ads
{
    /// <summary>
    /// Wraps the ad network's client: its interstitials, rewarded videos and offerwall, with its
    /// callbacks passed on as the providers' events.
    /// </summary>
    public class AdNetworkProvider : IInterstitialProvider, IVideoProvider, IOfferwallProvider
    {
        private readonly AdClient _client;

        public event Action<IInterstitialProvider> InterstitialWillAppear;
        public event Action<IInterstitialProvider> InterstitialDismissed;
        public event Action<IVideoProvider> VideoWillAppear;
        public event Action<IVideoProvider, bool, string> VideoCompleted;
        public event Action<IVideoProvider> VideoFailed;
        public event Action<IOfferwallProvider> OfferwallWillAppear;
        public event Action<IOfferwallProvider> OfferwallDismissed;

        public AdNetworkProvider(AdClient client)
        {
            _client = client;
            _client.AdWillAppear += OnAdWillAppear;
            _client.AdClosed += OnAdClosed;
            _client.AdFailed += OnAdFailed;
        }

        public bool IsInterstitialAvailable
        {
            get { return _client.IsAvailable(AdFormat.Interstitial); }
        }

        public bool IsVideoAvailable
        {
            get { return _client.IsAvailable(AdFormat.RewardedVideo); }
        }

        public bool IsOfferwallAvailable
        {
            get { return _client.IsAvailable(AdFormat.Offerwall); }
        }

        public void ShowInterstitial()
        {
            _client.Show(AdFormat.Interstitial, null);
        }

        public void ShowVideo(string reward)
        {
            // reward is the second Show argument; VideoCompleted later reports whatever placement
            // the client's close callback supplies.
            _client.Show(AdFormat.RewardedVideo, reward);
        }

        public void ShowOfferwall()
        {
            _client.Show(AdFormat.Offerwall, null);
        }

        private void OnAdWillAppear(AdFormat format, string placement)
        {
            // A format other than these three raises nothing.
            switch (format)
            {
                case AdFormat.Interstitial:
                    Raise(InterstitialWillAppear);
                    break;
                case AdFormat.RewardedVideo:
                    Raise(VideoWillAppear);
                    break;
                case AdFormat.Offerwall:
                    Raise(OfferwallWillAppear);
                    break;
            }
        }

        private void OnAdClosed(AdFormat format, string placement, bool completed)
        {
            switch (format)
            {
                case AdFormat.Interstitial:
                    Raise(InterstitialDismissed);
                    break;
                case AdFormat.RewardedVideo:
                    // VideoCompleted takes more arguments than Raise can pass, so it is invoked
                    // directly, with the client's completed flag and placement passed on
                    // unchanged.
                    if (VideoCompleted != null)
                    {
                        VideoCompleted(this, completed, placement);
                    }
                    break;
                case AdFormat.Offerwall:
                    Raise(OfferwallDismissed);
                    break;
            }
        }

        /// <summary>
        /// An interstitial or offerwall that breaks off is over just as one that is closed.
        /// </summary>
        private void OnAdFailed(AdFormat format, string placement, string error)
        {
            UnityEngine.Debug.LogWarning("Ad network: " + format + " failed: " + error);
            if (format == AdFormat.RewardedVideo)
            {
                Raise(VideoFailed);
            }
            else
            {
                // The completed value false is ignored on the interstitial and offerwall paths.
                OnAdClosed(format, placement, false);
            }
        }

        /// <summary>
        /// TProvider picks the interface the sender is cast to; the as-cast cannot give null,
        /// because this class implements all three. Since the delegate arrives as an argument, a
        /// listener removed meanwhile cannot null it between the check and the call.
        /// </summary>
        private void Raise<TProvider>(Action<TProvider> handler) where TProvider : class
        {
            if (handler != null)
            {
                handler(this as TProvider);
            }
        }
    }
}
