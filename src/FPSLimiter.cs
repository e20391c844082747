using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Keeps the frame rate low to spare the battery, and high while any requester (a scrolling
/// list, say) has asked for smooth frames.
/// </summary>
public class FPSLimiter : SingletonMonobehaviour<FPSLimiter>
{
    public int LimitedFrameRate = 30;
    public int UnlimitedFrameRate = 60;

    private readonly List<object> _unlimitedRequests = new List<object>();

    protected override void Awake()
    {
        base.Awake();
        Apply();
    }

    public void PushUnlimitedFPSRequest(object requester)
    {
        _unlimitedRequests.Add(requester);
        Apply();
    }

    public void PopUnlimitedFPSRequest(object requester)
    {
        _unlimitedRequests.Remove(requester);
        Apply();
    }

    private void Apply()
    {
        Application.targetFrameRate = _unlimitedRequests.Count > 0 ? UnlimitedFrameRate : LimitedFrameRate;
    }
}
