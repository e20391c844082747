/*
 * Pling kinds; their names serve as the IconManager's pling sprite names.
 */
namespace CIGEnums
{
    public enum PlingType
    {
        Cash_Green,
        XP,
    }
}
