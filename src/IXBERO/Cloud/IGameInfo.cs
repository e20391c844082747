/*
 * An empty marker interface for game info; it declares no members.
 */
namespace IXBERO.Cloud
{
    public interface IGameInfo
    {
    }
}
