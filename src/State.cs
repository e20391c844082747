using UnityEngine;

/// <summary>
/// One state of the popup machine; _fsm is the PopupManager that entered it.
/// </summary>
public abstract class State : MonoBehaviour
{
    protected internal PopupManager _fsm;

    public virtual void Enter(State oldState)
    {
    }

    public virtual void Leave(State newState)
    {
    }
}
