namespace LanvoRix.Tracking {
	/// <summary>
	/// An event in the form one analytics service takes. An instance also stands for its kind
	/// when a game event is asked to convert itself; Send hands it to its service.
	/// </summary>
	public interface ITrackingEvent {
		void Send();
	}
}
