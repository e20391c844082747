namespace CIGEnums
{
    public enum BuildingIcon
    {
    }
}
