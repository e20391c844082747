using UnityEngine;

/// <summary>
/// One item of a shop category, made from ShopItems' prefab.
/// </summary>
public class ShopItem : MonoBehaviour
{
}
