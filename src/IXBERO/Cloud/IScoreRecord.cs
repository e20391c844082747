/*
 * A read-only view of one score entry: user and game identifiers, country code, signature, a data
 * string, four integer scores and two flags.
 */
namespace IXBERO.Cloud
{
    public interface IScoreRecord
    {
        string Username { get; }
        string Sauid { get; }
        string Sagid { get; }
        string GameUuid { get; }
        string CountryCode { get; }
        string Signature { get; }
        string Data { get; }
        int PrimaryScore { get; }
        int SecondaryScore { get; }
        int TertiaryScore { get; }
        int QuaternaryScore { get; }
        bool IsCheater { get; }
        bool IslandReady { get; }
    }
}
