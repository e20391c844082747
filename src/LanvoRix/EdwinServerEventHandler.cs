using System;
using System.Collections.Generic;
using IXBERO.Storage;

namespace LanvoRix
{
    /// <summary>
    /// Takes the event tokens the event server sends for the player. A token not seen before is
    /// registered in the player's storage and announced; one already registered is ignored.
    /// </summary>
    public static class EdwinServerEventHandler
    {
        private const string RegisteredTokensKey = "EdwinServerEventTokens";

        public static event Action<string> RecievedNewNonRegisteredEventToken;

        public static void ReceiveEventToken(string token)
        {
            Dictionary<string, object> registered = Storage.Get(StorageLifecycle.Player).GetDictionary(RegisteredTokensKey);
            if (registered.ContainsKey(token))
            {
                return;
            }
            registered[token] = true;
            if (RecievedNewNonRegisteredEventToken != null)
            {
                RecievedNewNonRegisteredEventToken(token);
            }
        }
    }
}
