using System;

using LanvoRix.Ads;
using LanvoRix;

public class CrashWatchingOfferwallManager : DefaultOfferwallManager<CrashWatchingOfferwallManager>
{
  public override void OnOfferwallWillAppear(IOfferwallProvider provider)
  {
    base.OnOfferwallWillAppear(provider);

    // Uses the "(Video)" suffix, the same one as CrashWatchingVideoManager, so IsEnabled gives the
    // same answer for the same provider type in both.
    CrashWatcher.Instance.ActivityWillStart(GetProviderName(provider.GetType()));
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
