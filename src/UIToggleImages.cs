using UnityEngine;

/// <summary>
/// Shows one of two images: offImage, or onImage once toggled on. While disabled it shows neither.
/// </summary>
public class UIToggleImages : MonoBehaviour
{
    public UIWidget offImage;
    public UIWidget onImage;

    private bool _on;

    public void Toggle(bool on)
    {
        _on = on;
        if (isActiveAndEnabled)
        {
            Show(true);
        }
    }

    private void OnEnable()
    {
        Show(true);
    }

    private void OnDisable()
    {
        Show(false);
    }

    private void Show(bool visible)
    {
        offImage.enabled = visible && !_on;
        onImage.enabled = visible && _on;
    }
}
