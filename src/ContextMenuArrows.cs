using LanvoRix;
using UnityEngine;

/// <summary>
/// The four arrows of the building menu, one at the middle of each side of a footprint of grid
/// cells, placed from the footprint's front corner (its largest u and v).
/// </summary>
public class ContextMenuArrows : MonoBehaviour
{
	public GameObject[] arrows;
	public Vector2 cellSize = new Vector2(1f, 0.5f);

	public void SetToSurround(GridSize size)
	{
		// From the front corner, one cell back along u goes up left and one along v up right.
		Vector2 alongU = new Vector2(-cellSize.x, cellSize.y) * 0.5f * size.u;
		Vector2 alongV = new Vector2(cellSize.x, cellSize.y) * 0.5f * size.v;
		Vector2[] middles = { alongU * 0.5f, alongV * 0.5f, alongU + alongV * 0.5f, alongV + alongU * 0.5f };
		for (int i = 0; i < arrows.Length; i++)
		{
			arrows[i].transform.localPosition = middles[i];
		}
		SetEnabled(true);
	}

	public void SetEnabled(bool isEnabled)
	{
		gameObject.SetActive(isEnabled);
	}
}
