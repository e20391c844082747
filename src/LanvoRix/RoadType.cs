namespace LanvoRix
{
    /// <summary>
    /// Bits of Road.type: a bridge is the two road types it joins.
    /// </summary>
    public enum RoadType
    {
        Road = 1,
        Walkway = 2,
        Canal = 4,
        WalkwayOverRoad = Road | Walkway,
        RoadOverWater = Road | Canal,
        WalkwayOverWater = Walkway | Canal
    }
}
