using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Opens the popups (its children) one at a time. Requests made while a popup is open, or while
/// popups may not open, wait in line and open in turn when the way is free.
/// </summary>
public class PopupManager : SingletonMonobehaviour<PopupManager>
{
    public delegate void PopupOpened(State state);

    private readonly List<PopupRequest> _requests = new List<PopupRequest>();
    private State _current;
    private bool _popupsMayOpen = true;

    public bool PopupsMayOpen
    {
        get { return _popupsMayOpen; }
        set
        {
            _popupsMayOpen = value;
            OpenNextRequest();
        }
    }

    public bool PopupIsOpen()
    {
        return _current != null;
    }

    /// <summary>
    /// Puts the popup first in line, ahead of the requests already waiting; it opens at once when
    /// no popup is open. The callback gets the entered state.
    /// </summary>
    public void RequestFirstPopup<T>(PopupOpened callback) where T : State
    {
        _requests.Insert(0, new PopupRequest(GetState<T>(), callback));
        OpenNextRequest();
    }

    /// <summary>
    /// Leaves the open popup for the popup of type T, which is entered and returned.
    /// </summary>
    public T SwitchState<T>() where T : State
    {
        T newState = GetState<T>();
        State oldState = _current;
        if (oldState != null)
        {
            oldState.Leave(newState);
        }
        _current = newState;
        newState.Enter(oldState);
        return newState;
    }

    public void PopupClosed(State state)
    {
        if (state != _current)
        {
            return;
        }
        _current = null;
        state.Leave(null);
        OpenNextRequest();
    }

    private void OpenNextRequest()
    {
        if (_current != null || !_popupsMayOpen || _requests.Count == 0)
        {
            return;
        }
        PopupRequest request = _requests[0];
        _requests.RemoveAt(0);
        _current = request.requestedState;
        request.requestedState.Enter(null);
        if (request.callback != null)
        {
            request.callback(request.requestedState);
        }
    }

    private T GetState<T>() where T : State
    {
        T state = null;
        foreach (State candidate in GetComponentsInChildren<State>(true))
        {
            // The exact type: a popup whose state derives from T is another popup.
            if (candidate.GetType() == typeof(T))
            {
                state = (T)candidate;
            }
        }
        if (state._fsm == null)
        {
            state._fsm = this;
            PopupBaseView view = state.GetComponent<PopupBaseView>();
            if (view != null)
            {
                view.Init();
            }
        }
        return state;
    }
}
