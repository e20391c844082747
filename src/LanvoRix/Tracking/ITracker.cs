/*
 * Trackers receive game events one at a time through a single method.
 */
namespace LanvoRix.Tracking {
	public interface ITracker {
		void Track(IGameEvent gameEvent);
	}
}
