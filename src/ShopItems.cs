/*
 * Spawns one shop prefab per array slot (two) as children on Awake, stacks them vertically, and
 * hands their ShopItem components to callers through Items.
 */
using UnityEngine;
using UnityEngine.Events;
public class ShopItems : MonoBehaviour
{
    // Inspector fields
    [SerializeField]
    GameObject shopPrefab;

    // fields
    ShopItem[] itms = new ShopItem[2];

    // Methods
    // Instantiate shop items at local y positions (-215, 215, ...)
    public void Awake()
    {
        for (int i = 0; i < itms.Length; i++)
        {
            GameObject itmInstance = Instantiate(shopPrefab, transform);
            itmInstance.transform.localPosition = new Vector3(0, i * 430 - 215, 0);
            itmInstance.transform.localRotation = Quaternion.identity;
            itmInstance.transform.localScale = Vector3.one;
            // GetComponent returns null when the prefab has no ShopItem, which leaves that slot
            // null in Items.
            itms[i] = itmInstance.GetComponent<ShopItem>();
        }
    }

    // Properties
    public ShopItem[] Items
    {
        get { return itms; }
    }
}
