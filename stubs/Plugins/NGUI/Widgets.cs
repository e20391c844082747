// Stands in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture): they hold what the game sets; nothing draws.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    /// <summary>One side of the widget tied to a target's side: relative 0 is the target's left edge, 1 its right edge.</summary>
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }
    }

    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);

    private UIWidget leftTarget;
    private UIWidget rightTarget;
    private bool anchorsResolved;

    public bool hasChanged { get; private set; }

    public float alpha
    {
        get { return this.color.a; }
        set { this.color.a = value; this.MarkAsChanged(); }
    }

    public void MarkAsChanged()
    {
        this.hasChanged = true;
    }

    public void ResetAnchors()
    {
        this.leftTarget = this.leftAnchor.target != null ? this.leftAnchor.target.GetComponent<UIWidget>() : null;
        this.rightTarget = this.rightAnchor.target != null ? this.rightAnchor.target.GetComponent<UIWidget>() : null;
        this.anchorsResolved = true;
    }

    /// <summary>Places the left and right edges on their anchors; without a target widget a side follows the screen.</summary>
    public void UpdateAnchors()
    {
        if (!this.anchorsResolved)
        {
            this.ResetAnchors();
        }
        float left = Edge(this.leftTarget, this.leftAnchor);
        float right = Edge(this.rightTarget, this.rightAnchor);
        this.width = Mathf.RoundToInt(right - left);
        Vector3 position = this.transform.localPosition;
        position.x = (left + right) * 0.5f;
        this.transform.localPosition = position;
    }

    private static float Edge(UIWidget target, AnchorPoint anchor)
    {
        float min = target != null ? target.transform.localPosition.x - target.width * 0.5f : -Screen.width * 0.5f;
        float max = target != null ? target.transform.localPosition.x + target.width * 0.5f : Screen.width * 0.5f;
        return min + (max - min) * anchor.relative + anchor.absolute;
    }

    /// <summary>Puts the widget on whole pixels.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 position = this.transform.localPosition;
        this.transform.localPosition = new Vector3(Mathf.Round(position.x), Mathf.Round(position.y), Mathf.Round(position.z));
        this.transform.localScale = Vector3.one;
        this.MarkAsChanged();
    }
}

public class UILabel : UIWidget
{
    private string content = "";

    public string text
    {
        get { return this.content; }
        set { this.content = value ?? ""; this.MarkAsChanged(); }
    }
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;

    /// <summary>Sizes the widget to its texture.</summary>
    public override void MakePixelPerfect()
    {
        if (this.mainTexture != null)
        {
            this.width = this.mainTexture.width;
            this.height = this.mainTexture.height;
        }
        base.MakePixelPerfect();
    }
}
