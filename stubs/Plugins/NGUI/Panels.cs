// Stands in for NGUI's UIPanel, UIScrollView, UIRoot and UICamera: plain holders of what the game sets.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int depth;
}

public class UIScrollView : MonoBehaviour
{
    private Vector3 startPosition;

    public UIPanel panel
    {
        get { return this.GetComponent<UIPanel>(); }
    }

    private void Awake()
    {
        this.startPosition = this.transform.localPosition;
    }

    /// <summary>Scrolls the content back to where it started.</summary>
    public void ResetPosition()
    {
        this.transform.localPosition = this.startPosition;
    }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        Flexible,
        Constrained,
        ConstrainedOnMobiles
    }

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
}

public class UICamera : MonoBehaviour
{
}
