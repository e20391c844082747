/*
 * Tells whether a Currencies value holds a positive amount of Cash or of Gold.
 */
using LanvoRix;

public static class CIGUtilities
{
    public static bool HasCash(Currencies currencies)
    {
        return currencies.GetValue("Cash") > 0;
    }

    public static bool HasGold(Currencies currencies)
    {
        return currencies.GetValue("Gold") > 0;
    }
}
