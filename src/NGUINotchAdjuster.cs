/*
 * Indents a UIWidget's left or right anchor by a fixed notch size according to landscape
 * orientation. The anchor offsets are saved once on first enable, and each indentation starts from
 * them, so repeated applications don't accumulate. Update polls the orientation each frame and
 * reapplies the indentation when it changes while a notch is flagged.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class NGUINotchAdjuster : MonoBehaviour
{
    [SerializeField] private UIWidget _container;
    [SerializeField] private int _notchSize;

    private bool _hasNotch;
    private ScreenOrientation _currentOrientation;

    private bool _initialized;
    private int _initialLeftAnchorAbsolute;
    private int _initialRightAnchorAbsolute;

    private void Awake()
    {
        _currentOrientation = Screen.orientation;
        _hasNotch = false;
    }

    private void OnEnable()
    {
        if (!_initialized)
        {
            _initialized = true;
            // Read before any indentation so the baseline is the unmodified layout.
            _initialLeftAnchorAbsolute = _container.leftAnchor.absolute;
            _initialRightAnchorAbsolute = _container.rightAnchor.absolute;

            if (_hasNotch)
            {
                ApplyNotchIndentation();
            }
        }
    }

    private void Update()
    {
        ScreenOrientation screenOrientation = Screen.orientation;

        if (_hasNotch && _currentOrientation != screenOrientation)
        {
            _currentOrientation = screenOrientation;

            ApplyNotchIndentation();
        }
    }

    private void ApplyNotchIndentation() 
    {
        int leftAnchorAbsoluteValue = _initialLeftAnchorAbsolute;
        int rightAnchorAbsoluteValue = _initialRightAnchorAbsolute;

        // Example: with notch 40 and initial left and right offsets of 0, LandscapeLeft gives left
        // 40; any other orientation gives right -40.
        if (_currentOrientation == ScreenOrientation.LandscapeLeft)
        {
            leftAnchorAbsoluteValue += _notchSize;
        }
        else
        {
            rightAnchorAbsoluteValue -= _notchSize;
        }

        _container.leftAnchor.absolute = leftAnchorAbsoluteValue;
        _container.rightAnchor.absolute = rightAnchorAbsoluteValue;

        _container.MarkAsChanged();
        _container.ResetAnchors();
        _container.UpdateAnchors();
    }
}
