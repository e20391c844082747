/*
 * Places one object on an isometric grid and keeps its footprint, placement index, mirroring,
 * hidden state and status. Awake fixes the unmirrored size from the inspector fields, and
 * CurrentSize swaps it when mirrored. UpdateTransform finds the IsometricGrid among the ancestors,
 * moves the object to its cell's origin plus offset, sets sprite sorting orders from the index,
 * flips the scale when mirrored, and then raises DidUpdateTransformEvent. Hiding turns off the
 * renderer and collider and raises HiddenEvent for listeners.
 */
using System;
using UnityEngine;

namespace LanvoRix
{
    public class GridTile : MonoBehaviour {
        /// <summary>
        /// Receives the new hidden value after it has been applied to the renderer and collider.
        /// </summary>
        public delegate void TileHiddenHandler(bool isHidden);

        public int gridSizeU;
        public int gridSizeV;

        public bool canMirror = true;
        public bool canHide = true;

        public SpriteRenderer spriteRenderer;
        public SpriteRenderer bottomRenderer;
        public Vector3 offset = Vector3.zero;
        public int orderOffset;
        public bool fixedOrder;

        public event Action<GridTile> DidUpdateTransformEvent;
        public event TileHiddenHandler HiddenEvent;

        public int requiredGridType = 3;

        private CIGEnums.Status _status;
        private GridSize _size;
        private bool _mirrored;
        private GridIndex _index;
        private bool _hidden;

        private Renderer _renderer;
        private Collider2D _collider2D;

        private void Awake()
        {
            _renderer = GetComponent<Renderer>();
            _collider2D = GetComponent<Collider2D>();

            // Both sizes must be positive; when both are bad the exception names gridSizeU,
            // because that check comes first.
            if (gridSizeU <= 0 || gridSizeV <= 0)
            {
                string paramName = gridSizeU <= 0 ? "gridSizeU" : "gridSizeV";
                throw new ArgumentException("A tile's grid sizes must be larger than 0.", paramName);
            }

            _status = CIGEnums.Status.None;
            _size.u = gridSizeU;
            _size.v = gridSizeV;
            _mirrored = false;
            // The tile starts unplaced, so Index must be set to a real cell before UpdateTransform
            // or Element read the grid with it.
            _index = GridIndex.invalid;
            _hidden = false;
        }

        public CIGEnums.Status CurrentStatus
        {
            get { return _status; }
            set
            {
                // Assigning the same status does nothing, so receivers hear only real changes.
                // SendMessage calls OnGridTileStatusChanged with the previous status on every
                // component of this GameObject, and DontRequireReceiver keeps it silent when none
                // has that method.
                if (value != _status)
                {
                    CIGEnums.Status beforeStatus = _status;
                    _status = value;

                    SendMessage("OnGridTileStatusChanged", beforeStatus, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public GridSize Size
        {
            get { return _size; }
        }

        public GridSize CurrentSize
        {
            // This is the footprint as placed: mirroring swaps the axes, so a 2x3 tile that is
            // mirrored occupies 3x2.
            get { return _mirrored ? new GridSize(_size.v, _size.u) : _size; }
        }

        public bool Mirrored
        {
            get { return _mirrored; }
            set
            {
                // Only the flag is stored; the flipped scale appears at the next UpdateTransform.
                _mirrored = value;
            }
        }

        public GridIndex Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set
            {
                // When hiding is not allowed, every request becomes false, so setting true never
                // hides this tile.
                if (!canHide)
                {
                    value = false;
                }

                // The renderer, collider and listeners are touched only on an actual change, so
                // repeated assignments raise HiddenEvent once.
                if (value != _hidden)
                {
                    _hidden = value;
                    if (_renderer != null)
                    {
                        _renderer.enabled = !_hidden;
                    }
                    if (_collider2D != null)
                    {
                        _collider2D.enabled = !_hidden;
                    }

                    if (HiddenEvent != null)
                    {
                        HiddenEvent(value);
                    }
                }
            }
        }

        public GridPoint Middle
        {
            get
            {
                GridPoint point;
                // Gives the footprint's centre in grid units, counted back from the index cell.
                // For example, index (5,5) with CurrentSize (2,3) gives u = 5+1-1 = 5 and v =
                // 5+1-1.5 = 4.5.
                point.u = _index.u + 1 - (CurrentSize.u * 0.5f);
                point.v = _index.v + 1 - (CurrentSize.v * 0.5f);

                return point;
            }
        }

        public IsometricGrid Grid
        {
            get
            {
                IsometricGrid grid = null;
                Transform ancestor = transform;
                // Walks up from this object through its parents and returns the first
                // IsometricGrid found, or null past the root; the search runs again on every read.
                while (ancestor != null && (grid = ancestor.gameObject.GetComponent<IsometricGrid>()) == null)
                {
                    ancestor = ancestor.parent;
                }

                return grid;
            }
        }

        public GridElement Element
        {
            // Null when the tile is not under a grid; otherwise the ancestor search runs twice,
            // once for the check and once for the lookup.
            get { return Grid == null ? null : Grid[_index]; }
        }

        /// <summary>
        /// For example, index (3,2) with size.u 2 gives 4*(3+2-2) = 12.
        /// </summary>
        public static int GetSortingOrder(GridIndex index, GridSize size)
        {
            // SortingOrder for back left tile is 0, and increases by 4 in right-top direction.
            return 4 * (index.u + index.v - size.u);
        }

        public void UpdateTransform()
        {
            // Expects an IsometricGrid ancestor, because Grid is used here without a null check; z
            // is forced to 0 whatever the offset or origin hold.
            Vector3 position = offset + (Vector3)Grid[_index].Origin;
            position.z = 0f;
            // fixedOrder drops the index-based part and leaves only orderOffset; the main sprite
            // sits one order above the bottom sprite, so it draws on top of it.
            int sortingOrder = (fixedOrder ? 0 : GetSortingOrder(_index, _size)) + orderOffset;
            spriteRenderer.sortingOrder = sortingOrder + 1;
            if (bottomRenderer != null)
            {
                bottomRenderer.sortingOrder = sortingOrder;
            }

            // Scale is rebuilt from one on each call, so any other scaling on this transform is
            // overwritten; mirroring sets x to -1.
            Vector3 scale = Vector3.one;
            if (_mirrored) { scale.x = -scale.x; }

            transform.localPosition = position;
            transform.localScale = scale;

            // Listeners run after position and scale are final.
            if (DidUpdateTransformEvent != null)
            {
                DidUpdateTransformEvent(this);
            }
        }
    }
}
