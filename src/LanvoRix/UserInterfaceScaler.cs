/*
 * Keeps the UIRoot's manual height matched to the camera's pixel height divided by screen density,
 * times a scale chosen by device form factor. Start finds the root, camera and manager and stops
 * with a warning at the first one missing, in which case no polling starts. Once all are found it
 * scales once, then re-runs UpdateScale every ResizeCheckInterval seconds.
 */
using UnityEngine;

namespace LanvoRix
{
	////////////////////////////////////////////////////////////////////////////////
	public class UserInterfaceScaler : MonoBehaviour
	{
		/////////////////////////////////////////////////////////////////////////
		// Properties
		public	float ResizeCheckInterval = 0.5f;
		public	float TabletScale		= 1f;
		/// <summary>
		/// Used only when the form factor is Phone; any other value falls back to TabletScale.
		/// </summary>
		public	float PhoneScale		= 1.25f;

		/////////////////////////////////////////////////////////////////////////
		// Fields
		UIRoot					root;
		UnityEngine.Camera				cam;
		MultiplatformManager	mpm;

		/// <summary>
		/// Last height UpdateScale applied.
		/// </summary>
		float					previousPixelHeight;

		/////////////////////////////////////////////////////////////////////////
		// Methods
		protected virtual void Start()
		{
			root = GetComponent<UIRoot>();
			if ( root == null )
			{
				Debug.LogWarning( "Could not find UIRoot component in children." );
				return;
			}

			UICamera cameraObj = GetComponentInChildren<UICamera>();
			if ( cameraObj == null )
			{
				Debug.LogWarning( "Could not find UICamera component in children." );
				return;
			}
			
			cam = cameraObj.GetComponentInChildren<UnityEngine.Camera>();
			if ( cam == null )
			{
				Debug.LogWarning( "Could not find Camera component on UICamera." );
				return;
			}

			mpm = MultiplatformManager.Instance;
			if ( mpm == null )
			{
				Debug.LogWarning( "Could not find MultiplatformManager." );
				return;
			}

			// Seeds an impossible height so the first UpdateScale always passes the change check
			// and applies a scale; the later checks apply a changed height.
			previousPixelHeight = -1;
			UpdateScale();
			// Invoked by method name, so renaming UpdateScale without updating this string stops
			// the polling.
			InvokeRepeating( "UpdateScale", ResizeCheckInterval, ResizeCheckInterval );
		}

		/////////////////////////////////////////////////////////////////////////
		protected virtual void UpdateScale()
		{
			float currentPixelHeight = cam.pixelHeight;
			if ( Mathf.Approximately( currentPixelHeight, previousPixelHeight ) == false )
			{
				float heightScale;
				if ( mpm.NativeBindings.DeviceFormFactor == DeviceFormFactor.Phone )
				{
					heightScale = PhoneScale;
				}
				else
				{
					heightScale = TabletScale;
				}
				
				root.scalingStyle = UIRoot.Scaling.Constrained;
				// For example, 1920 pixels at density 2 on a phone gives 1920 / 2 * 1.25 = 1200.
				root.manualHeight = Mathf.RoundToInt( currentPixelHeight / mpm.NativeBindings.Density * heightScale );
		
				previousPixelHeight = currentPixelHeight;
			}
		}
	}
}
