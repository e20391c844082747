/*
 * A road tile that picks its sprite from which of its four grid neighbours are connecting roads,
 * and decides whether a vehicle may enter it. type is treated as a bit set. Exact matching
 * compares whole values, while bridge matching only needs a shared bit, and interactionMask limits
 * which bits may connect. UpdateSprite builds a 4-bit neighbour index and uses it for both the
 * main sprite and an optional foreground sprite. IsAccessableFrom reads that index back to find a
 * bridge's orientation, so it depends on UpdateSprite having run.
 */
using UnityEngine;
using System;
using PCIS;

namespace LanvoRix
{
    public class Road : MonoBehaviour
    {
        [Tooltip("Used to mask interaction with other road tiles. Needed for bridges.")]
        public int interactionMask = 0xFF;

        /// <summary>
        /// Read as a RoadType, and as bits by RoadsMatch and InteractsWithNeighbour.
        /// </summary>
        public int type = 0;

        /// <summary>
        /// Indexed by neighbour bits: 1 for v-1, 2 for u+1, 4 for v+1 and 8 for u-1. Neighbours at
        /// v-1 and v+1 therefore select entry 5.
        /// </summary>
        public Sprite[] sprites = new Sprite[16];
        public Sprite[] foreground = new Sprite[16];

        /// <summary>
        /// Slots 0, 1 and 2 hold the bridges for road, walkway and canal.
        /// </summary>
        public GameObject[] bridgePrefabs = new GameObject[3];

        private int _spriteIndex = 0;
        private SpriteRenderer _foregroundRenderer;
        private GridTile _gridTile;

        /// <summary>
        /// Returns null when the index is off the grid, the cell has no tile, the tile has no Road,
        /// the types don't match, or GetComponent throws a UnityException.
        /// </summary>
        public static Road GetRoadOfTypeAt(IsometricGrid grid, GridIndex index, int type, bool includeBridges)
        {
            if (index.u >= 0 && index.u < grid.Size.u && index.v >= 0 && index.v < grid.Size.v)
            {
                GridTile tile = grid[index].Tile;
                if (tile != null)
                {
                    try
                    {
                        Road road = tile.GetComponent<Road>();
                        if (road != null && RoadsMatch(road.type, type, includeBridges))
                        {
                            return road;
                        }
                    }
                    catch (UnityException)
                    {
                        return null;
                    }
                }
            }

            return null;
        }



        public static bool RoadExists(IsometricGrid grid, GridIndex index, int type, bool includeBridges)
        {
            return GetRoadOfTypeAt(grid, index, type, includeBridges) != null;
        }

        public static bool RoadExists(IsometricGrid grid, GridIndex index, int type)
        {
            return RoadExists(grid, index, type, false);
        }

        public static bool RoadsMatch(int type1, int type2, bool includeBridges)
        {
            if (includeBridges)
            {
                // For example, types 3 and 1 match here because 3 & 1 = 1, but they fail the exact
                // test below.
                return (type1 & type2) > 0;
            }
            else
            {
                return type1 == type2;
            }
        }

        public GridTile gridTile
        {
            // Looked up once and cached on first access.
            get
            {
                if (_gridTile == null)
                {
                    _gridTile = GetComponent<GridTile>();
                }
                return _gridTile;
            }
        }

        public RoadType RoadType
        {
            get
            {
                return (RoadType)type;
            }
        }

        public bool IsBridge
        {
            get
            {
                // Every type except the three plain kinds counts as a bridge, including values
                // with no named member.
                return
                    RoadType != RoadType.Road &&
                    RoadType != RoadType.Walkway &&
                    RoadType != RoadType.Canal;
            }
        }

        /// <summary>
        /// Returns null for any roadType other than the three plain kinds.
        /// </summary>
        public GameObject getBridgePrefab(int roadType)
        {
            if (roadType == (int)RoadType.Road)
                return bridgePrefabs[0];

            if (roadType == ((int)RoadType.Walkway))
                return bridgePrefabs[1];

            if (roadType == (int)(RoadType.Canal))
                return bridgePrefabs[2];
            return null;
        }

        public bool canBuildBridgeOver(int roadType)
        {

            // True only when the matching slot holds a prefab.
            if (roadType == (int)(RoadType.Road))
            {
                return (bridgePrefabs[0] != null);
            }
            if (roadType == (int)(RoadType.Walkway))
            {
                return (bridgePrefabs[1] != null);
            }
            if (roadType == (int)(RoadType.Canal))
            {
                return (bridgePrefabs[2] != null);
            }

            return false;
        }

        public void UpdateSprite()
        {
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();

            if (renderer == null)
            {
                return;
            }

            // Reset first, so a tile with no grid element gets index 0.
            _spriteIndex = 0;

            GridTile gridTile = this.gridTile;
            if (gridTile != null)
            {
                GridElement element = gridTile.Element;
                if (element != null)
                {
                    IsometricGrid grid = element.Grid;
                    if (grid != null)
                    {
                        GridIndex index = element.Index;

                        // Visits v-1, u+1, v+1 and u-1 in turn; each step undoes the previous
                        // offset, and the last line returns to the centre cell.
                        index.v -= 1;
                        if (InteractsWithNeighbour(grid, index, type, interactionMask))
                        {
                            _spriteIndex += 1;
                        }

                        index.v += 1;
                        index.u += 1;
                        if (InteractsWithNeighbour(grid, index, type, interactionMask))
                        {
                            _spriteIndex += 2;
                        }

                        index.u -= 1;
                        index.v += 1;
                        if (InteractsWithNeighbour(grid, index, type, interactionMask))
                        {
                            _spriteIndex += 4;
                        }

                        index.v -= 1;
                        index.u -= 1;
                        if (InteractsWithNeighbour(grid, index, type, interactionMask))
                        {
                            _spriteIndex += 8;
                        }

                        index.u += 1;
                    }
                }
            }

            Sprite sprite = null;
            // An index past an array's end leaves the main sprite null. The foreground renderer is
            // created on first need, and is cleared rather than destroyed when the new index has
            // no foreground sprite.
            if (sprites != null && _spriteIndex < sprites.Length)
            {
                sprite = sprites[_spriteIndex];

                if (foreground != null && _spriteIndex < foreground.Length && foreground[_spriteIndex] != null)
                {
                    if (_foregroundRenderer == null)
                    {
                        _foregroundRenderer = createSpriteRendererAt(gridTile.Index.u, gridTile.Index.v);
                    }

                    _foregroundRenderer.sprite = foreground[_spriteIndex];
                }
                else if (_foregroundRenderer != null)
                {
                    _foregroundRenderer.sprite = null;
                }
            }

            renderer.sprite = sprite;
        }

        /// <summary>
        /// Non-bridges are open from every side. On bridges, isWE holds for indices 2, 8 and 10,
        /// the ones with only u-side neighbours. For index 10 entered from SE, a Road vehicle on
        /// WalkwayOverRoad is refused and any other vehicle is allowed. Bridge types with no branch
        /// below return false.
        /// </summary>
        public bool IsAccessableFrom(Direction dir, RoadType vehicleRoadType)
        {
            if (!IsBridge)
            {
                return true;
            }

            bool isWE = _spriteIndex == 2 || _spriteIndex == 8 || _spriteIndex == 10;
            bool isNS = dir == Direction.SE || dir == Direction.NW;

            if (RoadType == RoadType.WalkwayOverRoad)
            {
                if (vehicleRoadType == RoadType.Road)
                {
                    return isWE ^ isNS;
                }
                else
                {
                    return isWE == isNS;
                }
            }
            else if (RoadType == RoadType.RoadOverWater)
            {
                if (vehicleRoadType == RoadType.Canal)
                {
                    return isWE ^ isNS;
                }
                else
                {
                    return isWE == isNS;
                }
            }
            else if (RoadType == RoadType.WalkwayOverWater)
            {
                if (vehicleRoadType == RoadType.Canal)
                {
                    return isWE ^ isNS;
                }
                else
                {
                    return isWE == isNS;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a child at the tile's origin whose sorting order is three above the tile's.
        /// </summary>
        private SpriteRenderer createSpriteRendererAt(int u, int v)
        {
            GameObject foregroundObject = new GameObject();
            foregroundObject.transform.parent = transform;
            foregroundObject.transform.localScale = Vector3.one;
            foregroundObject.name = "RoadForeground" + u + "." + v;
            foregroundObject.transform.localPosition = Vector2.zero;
            SpriteRenderer renderer = foregroundObject.AddComponent<SpriteRenderer>();
            renderer.sortingOrder = GridTile.GetSortingOrder(gridTile.Index, gridTile.Size) + 3;

            return renderer;
        }

        /// <summary>
        /// The lookup uses bridge matching, and the shared bits must then also pass this tile's own
        /// mask; the neighbour's interactionMask is not consulted.
        /// </summary>
        private bool InteractsWithNeighbour(IsometricGrid grid, GridIndex index, int type, int mask)
        {
            Road neighbour = GetRoadOfTypeAt(grid, index, type, true);

            if (neighbour == null)
            {
                return false;
            }

            return (neighbour.type & type & mask) > 0;
        }
    }
}
