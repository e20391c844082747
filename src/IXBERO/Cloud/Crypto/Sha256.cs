using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;

namespace IXBERO.Cloud.Crypto
{
    /// <summary>
    /// SHA-256 digests (32 bytes) of one byte sequence or of two joined end to end.
    /// </summary>
    public static class Sha256
    {
        public static ReadOnlyCollection<byte> HashBytes(byte[] data)
        {
            return new ReadOnlyCollection<byte>(SHA256.HashData(data));
        }

        public static ReadOnlyCollection<byte> HashBytes(byte[] first, byte[] second)
        {
            return HashBytes(first.Concat(second).ToArray());
        }

        public static ReadOnlyCollection<byte> HashBytes(byte[] first, IEnumerable<byte> second)
        {
            return HashBytes(first.Concat(second).ToArray());
        }
    }
}
