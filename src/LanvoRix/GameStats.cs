/*
 * A daily-state base for game statistics, stored under a configurable key with the Game storage
 * lifecycle.
 */
using Storage = IXBERO.Storage;
using UnityEngine;

namespace LanvoRix
{
    public abstract class GameStats<T> : DailyAbstractState<T> where T : GameStats<T>
    {

        /// <summary>
        /// GetStorageKey returns this field, so changing it changes where the state is stored.
        /// </summary>
        public string storageKey = "GameStats";

        protected override void OnNewGameState()
        {
        }

        protected override string GetStorageKey()
        {
            return storageKey;
        }

        protected override Storage.StorageLifecycle GetLifecycle()
        {
            return Storage.StorageLifecycle.Game;
        }
    
    }
}
