using System;
using CIGEnums;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Shows the plings: each Show makes a Pling from the prefab with the sprite of its type.
/// </summary>
public class IconManager : SingletonMonobehaviour<IconManager>
{
	public GameObject plingPrefab;
	/// <summary>
	/// One sprite name per PlingType, in the enum's order.
	/// </summary>
	public string[] plingSprites;
	public float plingTime = 2f;

	/// <summary>
	/// UTC time of the last Show.
	/// </summary>
	public static DateTime LastPlingTime { get; private set; }

	public void Show(PlingType type, string text, Vector3 position)
	{
		LastPlingTime = DateTime.UtcNow;
		GameObject pling = Instantiate(plingPrefab, transform);
		pling.GetComponent<Pling>().Show(plingSprites[(int)type], text, position, plingTime);
	}
}
