/*
 * Shows the offerwall through the first added provider that has it available, and refuses while it
 * is already on screen. The providers' appear and dismiss events keep one showing flag that all
 * the providers share.
 */
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace LanvoRix.Ads
{
    /// <summary>
    /// Shows the offerwall through the providers it is given, the first one that has it ready.
    /// </summary>
    public abstract class DefaultOfferwallManager<T> : SingletonMonobehaviour<T> where T : MonoBehaviour
    {
        private readonly List<IOfferwallProvider> _providers = new List<IOfferwallProvider>();
        private bool _showing;

        public void AddProvider(IOfferwallProvider provider)
        {
            _providers.Add(provider);
            provider.OfferwallWillAppear += OnOfferwallWillAppear;
            provider.OfferwallDismissed += OnOfferwallDismissed;
        }

        public bool ShowOfferwall()
        {
            // Providers are tried in the order they were added, so an earlier provider wins when
            // several are ready.
            IOfferwallProvider provider = _providers.Find(p => p.IsOfferwallAvailable);
            // Returns false when no provider is ready or an offerwall is already up. Unlike the
            // interstitial manager, this check has no virtual hook.
            if (provider == null || _showing)
            {
                return false;
            }
            provider.ShowOfferwall();
            return true;
        }

        public virtual void OnOfferwallWillAppear(IOfferwallProvider provider)
        {
            _showing = true;
        }

        public virtual void OnOfferwallDismissed(IOfferwallProvider provider)
        {
            _showing = false;
        }
    }
}
