// Stands in for the Android device's native side: the apps installed on it, and the store app, whose pages it prints instead of opening.
using System.Collections.Generic;
using UnityEngine;

public static class NativeDevice
{
    public static readonly HashSet<string> InstalledApps = new HashSet<string>();
    public static readonly List<string> OpenedStorePages = new List<string>();

    public static bool IsAppInstalled(string packageName)
    {
        return InstalledApps.Contains(packageName);
    }

    public static void OpenStorePage(string url)
    {
        OpenedStorePages.Add(url);
        Debug.Log("Store opens " + url);
    }
}
