namespace PCIS
{
    /// <summary>
    /// One step on the grid; the value is the bit of Road's sprite index that the step joins. Cast
    /// from -1 means no move.
    /// </summary>
    public enum Direction
    {
        NE = 0,
        SE = 1,
        SW = 2,
        NW = 3
    }
}
