using IXBERO.Scheduling;
using IXBERO.Storage;
using UnityEngine;

/// <summary>
/// Builds the game's scene in code, as the scene file would, in the order the Awakes need, and
/// saves the storage when the game is paused or quits.
/// </summary>
public class CIGGameStart : MonoBehaviour
{
    private void Awake()
    {
        // TimingScaleRestore must wake before Timing: Timing reads the stored clock only once.
        new GameObject("TimingScaleRestore").AddComponent<TimingScaleRestore>();
        new GameObject("Timing").AddComponent<Timing>();
        new GameObject("Scheduler").AddComponent<Scheduler>();
        CreatePopups();
    }

    /// <summary>
    /// The PopupManager with each popup as its child: view and state on the popup's object, and
    /// the widgets the view's fields name.
    /// </summary>
    private void CreatePopups()
    {
        PopupManager manager = new GameObject("PopupManager").AddComponent<PopupManager>();
    }

    private static TView AddPopup<TState, TView>(PopupManager manager, string name)
        where TState : PopupBaseState where TView : PopupBaseView
    {
        GameObject popup = new GameObject(name);
        popup.SetActive(false);
        popup.transform.SetParent(manager.transform, false);
        popup.AddComponent<TState>();
        TView view = popup.AddComponent<TView>();
        view.popupPanel = popup.AddComponent<UIPanel>();
        return view;
    }

    private static T AddWidget<T>(Component parent, string name) where T : Component
    {
        GameObject widget = new GameObject(name);
        widget.transform.SetParent(parent.transform, false);
        return widget.AddComponent<T>();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveStorage();
        }
    }

    private void OnApplicationQuit()
    {
        SaveStorage();
    }

    private static void SaveStorage()
    {
        Storage.Get(StorageLifecycle.Game).Save();
        Storage.Get(StorageLifecycle.Player).Save();
        Storage.Get(StorageLifecycle.Forever).Save();
    }
}
