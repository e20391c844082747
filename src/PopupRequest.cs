/// <summary>
/// Pairs a requested popup state with its PopupManager.PopupOpened callback.
/// </summary>
public struct PopupRequest
{
	public State requestedState;
	public PopupManager.PopupOpened callback;

	public PopupRequest(State requestedState, PopupManager.PopupOpened callback)
	{
		this.requestedState = requestedState;
		this.callback = callback;
	}
}
