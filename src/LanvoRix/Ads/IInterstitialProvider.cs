/*
 * The contract a provider meets for the interstitial manager: availability, a show call, and
 * appear and dismiss events.
 */
using System;

namespace LanvoRix.Ads
{
    public interface IInterstitialProvider
    {
        event Action<IInterstitialProvider> InterstitialWillAppear;
        event Action<IInterstitialProvider> InterstitialDismissed;

        bool IsInterstitialAvailable { get; }

        void ShowInterstitial();
    }
}
