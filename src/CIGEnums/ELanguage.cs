/*
 * The two languages this enum names: English and Dutch.
 */
namespace CIGEnums
{
    public enum ELanguage
    {
        English,
        Dutch
    }
}
