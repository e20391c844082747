/*
 * Declares no members, so its only value is the default zero.
 */
namespace CIGEnums
{
    public enum NotificationType
    {
    }
}
