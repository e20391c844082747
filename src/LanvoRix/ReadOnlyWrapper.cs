using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// A plain tile that stands in for a building on a read-only grid: it takes the building's
    /// name, footprint and look, but none of its behaviour.
    /// </summary>
    [RequireComponent(typeof(GridTile))]
    public class ReadOnlyWrapper : MonoBehaviour
    {
        public void WrapAround(GameObject prefab)
        {
            GridTile source = prefab.GetComponent<GridTile>();
            GridTile tile = GetComponent<GridTile>();

            name = prefab.name;
            tile.gridSizeU = source.gridSizeU;
            tile.gridSizeV = source.gridSizeV;
            tile.requiredGridType = source.requiredGridType;
            tile.spriteRenderer.sprite = source.spriteRenderer.sprite;
        }
    }
}
