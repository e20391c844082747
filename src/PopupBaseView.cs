using UnityEngine;

/// <summary>
/// A popup's view: it shows while its state is entered and hands the taps on its buttons to that
/// state.
/// </summary>
public class PopupBaseView : MonoBehaviour
{
    public UIPanel popupPanel;

    private State _state;

    public State State
    {
        get { return _state; }
    }

    public PopupBaseState PopupState
    {
        get { return _state as PopupBaseState; }
    }

    /// <summary>
    /// Called once by the PopupManager before the popup first opens.
    /// </summary>
    public virtual void Init()
    {
        _state = GetComponent<State>();
        gameObject.SetActive(false);
    }

    public virtual void Open()
    {
        gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }

    public virtual void OnBlackOverlayClicked()
    {
        PopupState.ClosePopup();
    }
}
