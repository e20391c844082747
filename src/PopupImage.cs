/*
 * Holds one sprite reference for use by a popup.
 */
using UnityEngine;
using CIGEnums;

public class PopupImage : MonoBehaviour
{
	public Sprite sprite;
}
