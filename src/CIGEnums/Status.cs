/*
 * Status values; None is the only member and the default.
 */
namespace CIGEnums
{
    public enum Status
    {
        None,
    }
}
