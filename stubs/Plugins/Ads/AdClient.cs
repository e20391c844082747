// Stands in for an ad network's SDK: it shows an interstitial, a rewarded video or an offerwall in front of the game and calls back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdNetwork
{
    public enum AdFormat
    {
        Interstitial,
        RewardedVideo,
        Offerwall
    }

    /// <summary>
    /// An ad runs in its own activity: the game is paused while it shows and resumes when the player
    /// closes it or it breaks off. The closing callbacks reach the game on its next frame, through
    /// the client's events object.
    /// </summary>
    public class AdClient
    {
        public event Action<AdFormat, string> AdWillAppear;
        public event Action<AdFormat, string, bool> AdClosed;
        public event Action<AdFormat, string, string> AdFailed;

        private readonly Queue<Action> callbacks = new Queue<Action>();
        private string placement;

        public AdClient()
        {
            new GameObject("AdNetworkEvents").AddComponent<AdNetworkEvents>().client = this;
        }

        /// <summary>The client whose ad is on the screen, for the player to close.</summary>
        public static AdClient OnScreen { get; private set; }

        public AdFormat? Showing { get; private set; }

        public bool IsAvailable(AdFormat format)
        {
            return this.Showing == null;
        }

        public void Show(AdFormat format, string placement)
        {
            if (this.Showing != null)
            {
                Debug.LogWarning("Ad network: " + format + " not shown, another ad is showing");
                return;
            }
            this.Showing = format;
            this.placement = placement;
            OnScreen = this;
            if (this.AdWillAppear != null) this.AdWillAppear(format, placement);
            Console.WriteLine("Ad network: showing " + format + (placement == null ? "" : " (" + placement + ")"));
            EngineLoop.Pause(true);
        }

        /// <summary>The player closes the ad; completed tells whether it ran to its end.</summary>
        public void Close(bool completed)
        {
            AdFormat format = this.End();
            string shown = this.placement;
            this.callbacks.Enqueue(() => { if (this.AdClosed != null) this.AdClosed(format, shown, completed); });
        }

        /// <summary>The ad breaks off with an error.</summary>
        public void Fail(string error)
        {
            AdFormat format = this.End();
            string shown = this.placement;
            this.callbacks.Enqueue(() => { if (this.AdFailed != null) this.AdFailed(format, shown, error); });
        }

        private AdFormat End()
        {
            if (this.Showing == null)
            {
                throw new InvalidOperationException("No ad is showing.");
            }
            AdFormat format = this.Showing.Value;
            this.Showing = null;
            OnScreen = null;
            EngineLoop.Pause(false);
            return format;
        }

        internal void Dispatch()
        {
            while (this.callbacks.Count > 0) this.callbacks.Dequeue()();
        }
    }

    internal class AdNetworkEvents : MonoBehaviour
    {
        internal AdClient client;

        private void Update()
        {
            this.client.Dispatch();
        }
    }
}
