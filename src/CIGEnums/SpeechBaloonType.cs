/*
 * Kinds of vehicle speech balloon: one with cash, one with XP.
 */
namespace CIGEnums
{
    public enum SpeechBaloonType
    {
        Cash,
        XP,
    }
}
