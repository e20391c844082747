/*
 * The returned request's Error stays null unless the refresh yields a FriendErrors failure.
 */
namespace IXBERO.Cloud
{
    public interface IFriendsController
    {
        CloudRequest<FriendErrors?> RefreshLists();
    }
}
