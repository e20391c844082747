using UnityEngine;

/// <summary>
/// A popup's state: entering opens its view (on the same object), ClosePopup closes it and lets
/// the PopupManager open the next request.
/// </summary>
public class PopupBaseState : State
{
    public bool Closed { get; private set; } = true;

    public PopupBaseView View
    {
        get { return GetComponent<PopupBaseView>(); }
    }

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        Closed = false;
        View.Open();
    }

    public override void Leave(State newState)
    {
        base.Leave(newState);
        Closed = true;
        View.Close();
    }

    public void ClosePopup()
    {
        if (!Closed)
        {
            _fsm.PopupClosed(this);
        }
    }
}
