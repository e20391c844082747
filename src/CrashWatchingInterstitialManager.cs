/*
 * Extends the default interstitial manager to report each interstitial about to appear to the
 * crash watcher under its type name plus an "(Interstitial)" suffix, and adds popup and timing
 * checks before an interstitial may show.
 */
using System;

using LanvoRix.Ads;
using IXBERO.Core;

public class CrashWatchingInterstitialManager : DefaultInterstitialManager<CrashWatchingInterstitialManager>
{
  public override void OnInterstitialWillAppear(IInterstitialProvider provider)
  {
    base.OnInterstitialWillAppear(provider);

    CrashWatcher.Instance.ActivityWillStart(GetProviderName(provider.GetType()));
  }

  public static string GetProviderName(Type type)
  {
    return type.Name + "(Interstitial)";
  }

  public static bool IsEnabled(Type type)
  {
    return CrashWatcher.Instance.IsProviderEnabled(GetProviderName(type));
  }

  protected override bool CanShowInterstitial()
  {
    return
      PopupManager.IsAvailable &&
      PopupManager.Instance.PopupsMayOpen &&
      !PopupManager.Instance.PopupIsOpen() &&

      base.CanShowInterstitial() &&

      ((DateTime.UtcNow - IconManager.LastPlingTime).TotalSeconds > 2);
  }
}
