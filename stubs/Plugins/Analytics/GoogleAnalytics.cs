// Stands in for the Google Analytics plugin: records the screen views it is sent and logs them.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleAnalytics
{
    public static readonly List<string> ScreensLogged = new List<string>();

    public static void LogScreen(string title)
    {
        ScreensLogged.Add(title);
        Debug.Log("Analytics screen view: " + title);
    }
}
