/*
 * The contract for offerwall providers: availability, a show call, and events for appearing and
 * being dismissed.
 */
using System;

namespace LanvoRix.Ads
{
    public interface IOfferwallProvider
    {
        event Action<IOfferwallProvider> OfferwallWillAppear;
        event Action<IOfferwallProvider> OfferwallDismissed;

        bool IsOfferwallAvailable { get; }

        void ShowOfferwall();
    }
}
