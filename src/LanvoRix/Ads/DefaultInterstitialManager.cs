/*
 * Shows an interstitial through the first added provider that reports one available, and refuses
 * while one is on screen. Each provider's appear and dismiss events set and clear one showing flag
 * shared by all providers. Subclasses can override the handlers and the CanShowInterstitial check.
 */
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace LanvoRix.Ads
{
    /// <summary>
    /// Shows interstitials through the providers it is given, the first one with an ad ready.
    /// </summary>
    public abstract class DefaultInterstitialManager<T> : SingletonMonobehaviour<T> where T : MonoBehaviour
    {
        private readonly List<IInterstitialProvider> _providers = new List<IInterstitialProvider>();
        private bool _showing;

        public void AddProvider(IInterstitialProvider provider)
        {
            _providers.Add(provider);
            provider.InterstitialWillAppear += OnInterstitialWillAppear;
            provider.InterstitialDismissed += OnInterstitialDismissed;
        }

        public bool ShowInterstitial()
        {
            // List order is priority. If the first provider added has no ad and the second has one
            // ready, the second shows.
            IInterstitialProvider provider = _providers.Find(p => p.IsInterstitialAvailable);
            // ShowInterstitial returns false if no provider is ready or CanShowInterstitial
            // refuses, so the caller can tell that nothing was shown.
            if (provider == null || !CanShowInterstitial())
            {
                return false;
            }
            provider.ShowInterstitial();
            return true;
        }

        public virtual void OnInterstitialWillAppear(IInterstitialProvider provider)
        {
            _showing = true;
        }

        public virtual void OnInterstitialDismissed(IInterstitialProvider provider)
        {
            _showing = false;
        }

        /// <summary>
        /// In this base class, the only thing that blocks a show is an ad already on screen.
        /// </summary>
        protected virtual bool CanShowInterstitial()
        {
            return !_showing;
        }
    }
}
