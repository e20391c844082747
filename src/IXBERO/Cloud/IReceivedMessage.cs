/*
 * A received message: its id, the sender's install id, a data dictionary and a version number.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud
{
    public interface IReceivedMessage
    {
        string MessageUuid { get; }
        string FromInstallUuid { get; }
        IDictionary<string, object> Data { get; }
        int Version { get; }
    }
}
