/*
 * Refreshes the friends lists and then the gift inbox in sequence, logging each failure, and
 * returns the gifts wrapped in an Inbox. When either step fails it reports a single InboxErrors
 * value instead of a result.
 */
using IXBERO.Cloud.Extensions;
using IXBERO.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IXBERO.Cloud
{
    public class Inbox
    {
        /// <summary>
        /// List of new gifts claimed from the server.
        /// </summary>
        public IList<IGift> gifts { get; private set; }

        public Inbox (IList<IGift> newGifts)
        {
            gifts = newGifts;
        }
    }

    public class SSPInboxController
    {

        private IFriendsController _friendsController;
        private GiftController _giftController;

        public SSPInboxController(IFriendsController friendsController, GiftController giftController)
        {
            _friendsController = friendsController;
            _giftController = giftController;
        }

        public CloudRequest<Inbox, InboxErrors?> RefreshLists()
        {
            return new CloudRequest<Inbox, InboxErrors?>(CoRefreshLists());
        }

        private IEnumerator CoRefreshLists()
        {
            // The gift inbox is still requested when the friends refresh fails, so both errors get
            // logged.
            var refreshTask = _friendsController.RefreshLists();
            yield return refreshTask;
            if (refreshTask.Error != null)
            {
                Debug.LogError("Error refreshing friends list: " + refreshTask.Error);
            }

            var giftInboxTask = _giftController.Inbox();
            yield return giftInboxTask;
            if (giftInboxTask.Error != null)
            {
                Debug.LogError("Error retrieving gifts inbox: " + giftInboxTask.Error);
            }

            if (refreshTask.Error != null || giftInboxTask.Error != null)
            {
                // Errors are ranked: NoInternet from either step first, then the gift step's
                // PlayernamesNotLoggedIn, else GeneralError. Equals on an empty GiftErrors?
                // returns false, so these checks also work when only the friends refresh failed.
                if (refreshTask.Error == FriendErrors.NoInternet || giftInboxTask.Error.Equals(GiftErrors.NoInternet))
                {
                    yield return new YieldError<InboxErrors?>(InboxErrors.NoInternet);
                }
                if (giftInboxTask.Error.Equals(GiftErrors.PlayernamesNotLoggedIn))
                {
                    yield return new YieldError<InboxErrors?>(InboxErrors.PlayernamesNotLoggedIn);
                }
                yield return new YieldError<InboxErrors?>(InboxErrors.GeneralError);
            }

            // The list is the same one GiftController keeps in its Gifts property.
            yield return new YieldResult<Inbox>(new Inbox(giftInboxTask.Result));
        }
    }
}
