/*
 * A floating UI element bound to one OverlayController. It places itself under the tracked
 * object's renderer bounds, shows title labels, and runs a progress bar and a remaining-time label
 * that poll the controller every 0.2 s through InvokeRepeating. When the controller reports no
 * time left, the polling hides the bar and the speed-up button on its own. The speed-up button
 * forwards its click to the action given in the last ShowSpeedupButton call.
 */
using LanvoRix;
using UnityEngine;

public class OverlayUI : MonoBehaviour
{
	public GameObject menuContainer;
	public GameObject background;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UIProgressBar progressBar;
	public UILabel progressLabel;
	public Color defaultProgressBarColor;
	public GameObject speedupButton;
	public UILabel speedupCostsLabel;
	
	private OverlayController _controller;
	
	private System.Action _speedupAction;
	
	public OverlayController Controller
	{
		get { return _controller; }
		// The new value must be non-null, because the GameObject is renamed after its owner.
		set
		{
			_controller = value;
			name = "Overlay(" + OwnerObject.name + ")";
		}
	}

	public GameObject OwnerObject {
		get
		{
			if (_controller != null)
				return _controller.gameObject;
			
			return null;
		}
	}

	/// <summary>
	/// Subscribed once for the element's lifetime; the action that runs is swapped later through
	/// ShowSpeedupButton.
	/// </summary>
	protected virtual void Awake()
	{
		if (speedupButton != null)
			Clickable.Instance(speedupButton).OnClickEvent += OnSpeedupClick;
	}

	public virtual void ClearOverlay()
	{
		HideProgressBar();
		HideSpeedupButton();
	}

	/// <summary>
	/// The menu container sits at the bottom centre of the renderer bounds. The title uses
	/// Building.RendererBounds when the object is a building, and the same renderer bounds
	/// otherwise.
	/// </summary>
	public virtual void UpdatePosition(GameObject gameobject)
	{
		Bounds b = gameobject.GetComponent<Renderer>().bounds;
		Vector3 overlayPosition = MenuPosition(b);

		menuContainer.transform.position = overlayPosition;
		
		Building building = gameobject.GetComponent<Building>();
		if (building != null)
			b = building.RendererBounds();
		
		titleLabel.transform.position = TitlePosition(gameobject, overlayPosition, b);
	}

	public virtual void SetTitles(string title, string subtitle)
	{
		titleLabel.text = title;
		subtitleLabel.text = subtitle;
		background.SetActive(true);
		titleLabel.gameObject.SetActive(true);
		subtitleLabel.gameObject.SetActive(true);
	}

	public virtual void HideLabels()
	{
		if (this == null) //happens during exit sequence, when overlays are destroyed
			return;
		if (background != null)
			background.SetActive(false);
		if (titleLabel != null && titleLabel.gameObject != null)
			titleLabel.gameObject.SetActive(false);
		if (subtitleLabel != null && subtitleLabel.gameObject != null)
			subtitleLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Cancels any running time poll first, so repeated calls do not stack timers, then polls the
	/// bar value every 0.2 s starting now.
	/// </summary>
	public virtual void ShowProgressBar()
	{
		HideRemainingProgressTime();
		UpdateRemainingProgressTime();
		progressBar.gameObject.SetActive(true);
		InvokeRepeating("UpdateProgressBar",0,.2f);
	}
	
	public virtual void SetProgressBarLabel(string text)
	{
		if (progressLabel != null)
			progressLabel.text = text;
	}
	
	public virtual void SetProgressBarColor(Color c)
	{
		progressBar.foregroundWidget.color = c;
	}
	
	public virtual void ResetProgressBarColor()
	{
		SetProgressBarColor(defaultProgressBarColor);
	}

	/// <summary>
	/// Cancelling before InvokeRepeating keeps only one time poll running, however often this is
	/// called.
	/// </summary>
	public virtual void ShowRemainingProgressTime()
	{
		HideRemainingProgressTime();
		UpdateRemainingProgressTime();
		InvokeRepeating("UpdateRemainingProgressTime", 0, .2f);
	}

	public virtual void HideProgressBar()
	{
		CancelInvoke("UpdateProgressBar");
		HideRemainingProgressTime();
		if (progressBar != null && progressBar.gameObject != null)
			progressBar.gameObject.SetActive(false);
	}
	
	public virtual void SetVisible(bool isVisible)
	{
		gameObject.SetActive(isVisible);
	}

	public virtual void ShowSpeedupButton(System.Action clickaction, long costs)
	{
		if (speedupButton != null)
		{
			speedupButton.SetActive(true);
			_speedupAction = clickaction;
			speedupCostsLabel.text = Formatter.Instance.Display(costs,"N0");
		}
	}
	
	public virtual void HideSpeedupButton()
	{
		if (speedupButton != null)
		{
			speedupButton.SetActive(false);
		}
	}
	
	#region click event
	protected virtual void OnSpeedupClick(GameObject go)
	{
		if (go == speedupButton)
		{
			if (_speedupAction != null)
			{
				_speedupAction();
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Rounds to whole seconds, so 12.6 shows as 13. At zero or below it stops both polls and hides
	/// the speed-up button.
	/// </summary>
	protected virtual void UpdateRemainingProgressTime()
	{
		double timeLeft = Controller.TimeLeft;
		
		if (timeLeft > 0)
		{
			SetProgressBarLabel(Formatter.FormatTimeLeft(Mathf.RoundToInt((float)timeLeft)));
			if (speedupCostsLabel != null && speedupCostsLabel.gameObject.activeInHierarchy)
				speedupCostsLabel.text = Formatter.Instance.Display(Controller.SpeedupCosts,"N0");
		}
		else
		{
			HideProgressBar();
			HideSpeedupButton();
		}
	}
	
	protected virtual void UpdateProgressBar()
	{
		progressBar.value = Controller.Progress;
	}
	
	protected virtual void HideRemainingProgressTime()
	{
		CancelInvoke("UpdateRemainingProgressTime");
		SetProgressBarLabel(string.Empty);
	}
	
	protected virtual Vector3 MenuPosition(Bounds renderBounds)
	{
		Vector3 v = renderBounds.center;
		v.y = renderBounds.min.y;
		v.z = ZPos;
		return v;
	}
	
	/// <summary>
	/// Places the title above the bottom of the bounds by height plus offset, but by at least 100:
	/// height 30 with offset 55 gives 85, raised to 100; height 80 gives 135.
	/// </summary>
	protected Vector3 TitlePosition(GameObject go, Vector3 menuPosition, Bounds renderBounds)
	{
		float y = renderBounds.size.y;
		int offset;
		OverlayController oc = go.GetComponent<OverlayController>();
		if (oc != null)
		{
			offset = oc.TitleOffsetFromMenu;
		}
		else
		{
			offset = 55;
		}
		
		menuPosition.y = renderBounds.min.y + Mathf.Max(y + offset, 100);
		
		return menuPosition;
	}
	
	/// <summary>
	/// Depth applied by MenuPosition to the menu container.
	/// </summary>
	protected virtual float ZPos
	{
		get { return -3; }
	}

}
