using System.Collections.Generic;

namespace LanvoRix.Tracking {
	/// <summary>
	/// Tracks a game event with every analytics kind added: the event converts itself into
	/// events of each kind, and each of them is sent.
	/// </summary>
	public class Trackers : Singleton<Trackers>, ITracker {
		private readonly List<ITrackingEvent> _kinds = new List<ITrackingEvent>();

		/// <summary>
		/// A kind already added is not added twice.
		/// </summary>
		public void AddKind(ITrackingEvent kind) {
			if (!_kinds.Contains(kind)) {
				_kinds.Add(kind);
			}
		}

		public void Track(IGameEvent gameEvent) {
			foreach (ITrackingEvent kind in _kinds) {
				foreach (ITrackingEvent trackingEvent in gameEvent.ConvertToMany(kind)) {
					trackingEvent.Send();
				}
			}
		}
	}
}
