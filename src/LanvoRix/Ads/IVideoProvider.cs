using System;

namespace LanvoRix.Ads
{
    public interface IVideoProvider
    {
        event Action<IVideoProvider> VideoWillAppear;
        /// <summary>Raised with whether the video was watched to its end and the reward it was shown for.</summary>
        event Action<IVideoProvider, bool, string> VideoCompleted;
        event Action<IVideoProvider> VideoFailed;

        bool IsVideoAvailable { get; }

        void ShowVideo(string reward);
    }
}
