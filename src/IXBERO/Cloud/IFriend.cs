/*
 * The identity that Friend exposes: its account uuid and shown name.
 */
namespace IXBERO.Cloud
{
    public interface IFriend
    {
        string AccountUuid { get; }
        string FriendName { get; }
    }
}
