using LanvoRix;

namespace PCIS
{
    public static class DirectionHelper
    {
        public static Direction InvertDirection(Direction direction)
        {
            return (Direction)(((int)direction + 2) % 4);
        }

        /// <summary>
        /// NE is v-1, SE is u+1, SW is v+1 and NW is u-1.
        /// </summary>
        public static GridIndex ApplyDirection(GridIndex index, Direction direction)
        {
            switch (direction)
            {
                case Direction.NE: index.v -= 1; break;
                case Direction.SE: index.u += 1; break;
                case Direction.SW: index.v += 1; break;
                case Direction.NW: index.u -= 1; break;
            }
            return index;
        }
    }
}
