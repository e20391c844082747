/*
 * Wraps the default video manager so a showing video is registered as a critical process with the
 * session restarter and reported to the crash watcher under a "(Video)" key. Completion or failure
 * unregisters it.
 */
using System;

using LanvoRix.Ads;
using IXBERO.Core;
using LanvoRix;

public class CrashWatchingVideoManager : DefaultVideoManager<CrashWatchingVideoManager>
{
  public override void OnVideoWillAppear(IVideoProvider provider)
  {
    base.OnVideoWillAppear(provider);
    // Registration pairs with the unregister calls in OnVideoCompleted and OnVideoFailed; a video
    // ending by neither path stays registered.
    SingletonMonobehaviour<CIGSessionRestarter>.Instance.RegisterCriticalProcess(this);
    CrashWatcher.Instance.ActivityWillStart(GetProviderName(provider.GetType()));
  }

  public override void OnVideoCompleted(IVideoProvider provider, bool fullView, string reward)
  {
    // Unregistering happens before the base call, so the process is released before any completion
    // handling runs.
    SingletonMonobehaviour<CIGSessionRestarter>.Instance.UnregisterCriticalProcess(this);
    base.OnVideoCompleted(provider, fullView, reward);
  }

  public override void OnVideoFailed(IVideoProvider provider)
  {
    SingletonMonobehaviour<CIGSessionRestarter>.Instance.UnregisterCriticalProcess(this);
    base.OnVideoFailed(provider);
  }

  public static string GetProviderName(Type type)
  {
    return type.Name + "(Video)";
  }

  public static bool IsEnabled(Type type)
  {
    return CrashWatcher.Instance.IsProviderEnabled(GetProviderName(type));
  }
}
