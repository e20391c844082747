/*
 * Game events turn a given tracking event into one or several tracking events.
 */
using System.Collections.Generic;

namespace LanvoRix.Tracking {
	public interface IGameEvent {
		ITrackingEvent Convert(ITrackingEvent type);
		List<ITrackingEvent> ConvertToMany(ITrackingEvent type);
	}
}
