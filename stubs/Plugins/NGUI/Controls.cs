// Stands in for NGUI's UIButton, UIInput, UIProgressBar and EventDelegate.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback callback;
    private readonly MonoBehaviour target;
    private readonly string methodName;

    public EventDelegate(Callback callback)
    {
        this.callback = callback;
    }

    /// <summary>Calls the named method of the target, as a delegate set in the inspector does.</summary>
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
    }

    public void Execute()
    {
        if (this.callback != null)
        {
            this.callback();
        }
        else if (this.target != null)
        {
            this.target.GetType().GetMethod(this.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)
                .Invoke(this.target, null);
        }
    }

    /// <summary>Runs each delegate of the list as it stood when called; a delegate may change the list.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
        {
            d.Execute();
        }
    }
}

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
}

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string content = "";

    /// <summary>A new text runs onChange, as typing does.</summary>
    public string value
    {
        get { return this.content; }
        set
        {
            value = value ?? "";
            if (value == this.content)
            {
                return;
            }
            this.content = value;
            EventDelegate.Execute(this.onChange);
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public UIWidget foregroundWidget;

    private float fill;

    public float value
    {
        get { return this.fill; }
        set { this.fill = Mathf.Clamp01(value); }
    }
}
