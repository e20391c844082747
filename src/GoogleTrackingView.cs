using System.Collections.Generic;
using CIGEnums;
using LanvoRix.Tracking;

/// <summary>
/// The player viewed a screen; it tracks as a Google Analytics screen view named after it.
/// </summary>
public class GoogleTrackingView : IGameEvent, ITrackingEvent
{
    /// <summary>
    /// The kind to add to Trackers for Google screen views.
    /// </summary>
    public static readonly GoogleTrackingView Kind = new GoogleTrackingView(default(GoogleTrackingName));

    private readonly GoogleTrackingName _name;

    public GoogleTrackingView(GoogleTrackingName name)
    {
        _name = name;
    }

    /// <summary>
    /// Returns this view for the Google screen view kind and null for any other kind.
    /// </summary>
    public ITrackingEvent Convert(ITrackingEvent type)
    {
        return type is GoogleTrackingView ? this : null;
    }

    public List<ITrackingEvent> ConvertToMany(ITrackingEvent type)
    {
        List<ITrackingEvent> events = new List<ITrackingEvent>();
        ITrackingEvent converted = Convert(type);
        if (converted != null)
        {
            events.Add(converted);
        }
        return events;
    }

    public void Send()
    {
        GoogleAnalytics.LogScreen(_name.ToString());
    }
}
