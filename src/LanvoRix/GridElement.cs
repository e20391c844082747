using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// One cell of an isometric grid: its ground type and the tile covering it, if any.
    /// </summary>
    public class GridElement
    {
        private IsometricGrid _grid;
        private GridIndex _index;
        private int _type;

        public GridElement(IsometricGrid grid, GridIndex index, int type)
        {
            _grid = grid;
            _index = index;
            _type = type;
        }

        public IsometricGrid Grid
        {
            get { return _grid; }
        }

        public GridIndex Index
        {
            get { return _index; }
        }

        public int Type
        {
            get { return _type; }
        }

        public GridTile Tile { get; set; }

        /// <summary>
        /// The cell's lowest corner on screen, where a tile with this cell as its index stands.
        /// </summary>
        public Vector2 Origin
        {
            get { return _grid.GetPositionForGridPoint(new GridPoint(_index.u + 1, _index.v + 1)); }
        }
    }
}
