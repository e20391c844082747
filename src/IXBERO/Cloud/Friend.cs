/*
 * Saves and restores a friend record through IStorable. ToStorage flattens the record into a
 * dictionary under three fixed keys, copying the per-game info into a plain object dictionary, and
 * FromStorage reads the same keys back. The private parameterless constructor leaves every
 * property unset until FromStorage fills them.
 */
using System.Collections.Generic;
using IXBERO.Storage;

namespace IXBERO.Cloud
{
    /// <summary>
    /// A player on one of the friend lists, with the game info that player shares, keyed by game.
    /// </summary>
    public class Friend : IFriend, IStorable
    {
        /// <summary>
        /// ToStorage and FromStorage must use the same keys. Renaming one stops records saved
        /// earlier from being read.
        /// </summary>
        private const string AccountUuidKey = "accountUuid";
        private const string FriendNameKey = "playerName";
        private const string GameInfoKey = "data";

        public string AccountUuid { get; private set; }
        public string FriendName { get; private set; }
        public IDictionary<string, GameInfo> GameInfoList { get; private set; }

        public Friend(string accountUuid, string friendName, IDictionary<string, GameInfo> gameInfo)
        {
            AccountUuid = accountUuid;
            FriendName = friendName;
            GameInfoList = gameInfo;
        }

        private Friend()
        {
        }

        void IStorable.FromStorage(IDictionary<string, object> dict)
        {
            // The casts require the stored types to come back unchanged. The data key must hold a
            // Dictionary<string, object> whose values are GameInfo objects.
            AccountUuid = (string)dict[AccountUuidKey];
            FriendName = (string)dict[FriendNameKey];
            GameInfoList = new Dictionary<string, GameInfo>();
            foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)dict[GameInfoKey])
            {
                GameInfoList.Add(pair.Key, (GameInfo)pair.Value);
            }
        }

        IDictionary<string, object> IStorable.ToStorage()
        {
            // Copies the entries into a new dictionary, giving the plain object shape that
            // FromStorage casts back. Later changes to GameInfoList do not alter what was handed
            // out.
            var gameInfo = new Dictionary<string, object>();
            foreach (KeyValuePair<string, GameInfo> pair in GameInfoList)
            {
                gameInfo.Add(pair.Key, pair.Value);
            }
            return new Dictionary<string, object>
            {
                { AccountUuidKey, AccountUuid },
                { FriendNameKey, FriendName },
                { GameInfoKey, gameInfo }
            };
        }
    }
}
