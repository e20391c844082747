/*
 * Shows a sprite and a value that rise 100 units over a given time while child alpha tweens run
 * for the same time, then destroys the object.
 */
using System.Collections;
using UnityEngine;

public class Pling : MonoBehaviour
{
	public UISprite Sprite;
	public UILabel Value;
	public AudioClip PlingSound;

	private GameObject localGo;
	private Transform localT;

	private void Awake()
	{
		this.localGo = this.gameObject;
		this.localT = this.transform;
	}

	public void Show(string spriteName, string value, Vector3 position, float time)
	{
		Sprite.spriteName = spriteName;
		Sprite.MakePixelPerfect();
		Value.text = value;

		TweenAlpha[] alphaTweens = this.GetComponentsInChildren<TweenAlpha>();
		foreach (TweenAlpha tween in alphaTweens)
		{
			tween.duration = time;
			tween.ignoreTimeScale = false;
			tween.PlayForward();
		}

		StartCoroutine(this.doShow(position, time));
	}

	/// <summary>
	/// Interpolates by the elapsed fraction, so halfway through the time the object is 50 units up.
	/// A time of zero or less skips the loop and hides the object at once.
	/// </summary>
	private IEnumerator doShow(Vector3 start, float time)
	{
		var end = start + Vector3.up*100;
		var current = 0f;
		while (current < time)
		{
			current += Time.deltaTime;
			localT.position = Vector3.Lerp(start, end, current/time);
			yield return null;
		}
		this.Hide();
	}

	private void Hide()
	{
		Destroy(this.localGo);
	}
}
