using UnityEngine;

/// <summary>
/// One option of the building menu, carried by the building's object. When the option is possible
/// it takes a button slot of the menu, shows its icon there and handles the slot's tap.
/// </summary>
public abstract class ContextMenuButton : MonoBehaviour
{
	public GameObject iconPrefab;

	public abstract bool OptionPossible();

	public abstract void OnClick(GameObject button);

	public virtual void Show(GameObject button)
	{
		Instantiate(iconPrefab, button.transform);
	}
}
