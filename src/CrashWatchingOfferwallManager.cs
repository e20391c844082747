using System;

using LanvoRix.Ads;
using LanvoRix;

public class CrashWatchingOfferwallManager : DefaultOfferwallManager<CrashWatchingOfferwallManager>
{
  public override void OnOfferwallWillAppear(IOfferwallProvider provider)
  {
    base.OnOfferwallWillAppear(provider);

    // Uses its own "(Offerwall)" suffix, so an offerwall crash leaves the provider's videos on.
    CrashWatcher.Instance.ActivityWillStart(GetProviderName(provider.GetType()));
  }

  public static string GetProviderName(Type type)
  {
    return type.Name + "(Offerwall)";
  }

  public static bool IsEnabled(Type type)
  {
    return CrashWatcher.Instance.IsProviderEnabled(GetProviderName(type));
  }
}
