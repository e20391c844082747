using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Places copies of prefabs on its grid.
    /// </summary>
    public class Builder : MonoBehaviour
    {
        public IsometricGrid grid;

        /// <summary>
        /// Builds a copy of prefab with its largest corner at index. The whole footprint must lie on
        /// the grid, on free cells of the tile's ground type; a road over a road of another type
        /// replaces it with that road's bridge. The copy keeps the prefab's name, which is what the
        /// grid saves.
        /// </summary>
        public bool BuildAt(GameObject prefab, GridIndex index, bool mirrored, bool serialize)
        {
            GridTile prefabTile = prefab.GetComponent<GridTile>();
            GridSize size = mirrored ? new GridSize(prefabTile.gridSizeV, prefabTile.gridSizeU) : new GridSize(prefabTile.gridSizeU, prefabTile.gridSizeV);

            if (!grid.IsWithinBounds(index, size))
            {
                Debug.LogWarning(string.Format("{0} {1} at {2} does not fit on the grid.", prefab.name, size, index));
                return false;
            }

            GridTile occupant = grid.FindTileAt(index, size);
            if (occupant != null)
            {
                Road road = prefab.GetComponent<Road>();
                Road existing = occupant.GetComponent<Road>();
                if (road == null || existing == null || existing.type == road.type || !existing.canBuildBridgeOver(road.type))
                {
                    Debug.LogWarning(string.Format("Cannot build {0} at {1}: {2} is there.", prefab.name, index, occupant.name));
                    return false;
                }
                prefab = existing.getBridgePrefab(road.type);
                prefabTile = prefab.GetComponent<GridTile>();
            }

            for (int v = index.v; v > index.v - size.v; v--)
            {
                for (int u = index.u; u > index.u - size.u; u--)
                {
                    if (grid[u, v].Type != prefabTile.requiredGridType)
                    {
                        Debug.LogWarning(string.Format("Cannot build {0} at {1}: ground ({2},{3}) is of type {4}.", prefab.name, index, u, v, grid[u, v].Type));
                        return false;
                    }
                }
            }

            if (occupant != null)
            {
                grid.RemoveAtIndex(occupant.Index, occupant.CurrentSize, false);
                Destroy(occupant.gameObject);
            }

            GameObject copy = Instantiate(prefab, grid.transform);
            copy.name = prefab.name;
            GridTile tile = copy.GetComponent<GridTile>();
            tile.Mirrored = mirrored;
            tile.Index = index;
            grid.AddTileAt(tile, index, serialize);
            tile.UpdateTransform();

            UpdateRoadSprite(tile);
            foreach (GridTile neighbour in grid.GetNeighbourTiles(tile))
            {
                UpdateRoadSprite(neighbour);
            }
            return true;
        }

        public static void UpdateRoadSprite(GridTile tile)
        {
            Road road = tile.GetComponent<Road>();
            if (road != null)
            {
                road.UpdateSprite();
            }
        }
    }
}
