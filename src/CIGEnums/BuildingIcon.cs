/*
 * Icons a building's tile can show; Cash marks collectable profit.
 */
namespace CIGEnums
{
    public enum BuildingIcon
    {
        Cash,
    }
}
