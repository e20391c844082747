/*
 * A building's stage: being built, standing, or awaiting and undergoing demolition.
 */
namespace CIGEnums
{
    public enum BuildingState
    {
        Constructing,
        Normal,
        WaitingForDemolishing,
        Demolishing,
    }
}
