/*
 * Declares no members; it serves only as a type to refer to.
 */
namespace IXBERO.Cloud
{
    public interface ILeaderboardController
    {
    }
}
