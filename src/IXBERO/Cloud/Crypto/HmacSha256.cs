using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXBERO.Cloud.Crypto
{
//
// C# Implementation of an HMAC using the HMAC defintion found at:
// http://en.wikipedia.org/wiki/Hash-based_message_authentication_code
//

public class HmacSha256
{
    /// <summary>
    /// SHA-256 block size in bytes.
    /// </summary>
    private const int BlockSize = 64;

    private byte[] _key;

    public HmacSha256(byte[] key)
    {
        // Keys longer than 64 bytes are hashed to 32 bytes. Shorter keys are copied as-is. Either
        // way the rest is zero-padded, so a 100-byte key becomes a 32-byte digest plus 32 zero
        // bytes. A null key throws on key.Length.
        _key = new byte[BlockSize];

        //
        // If the size of the key is greater than the 
        // block size of the algorithm we need to 
        // hash the key to get it to the right size.
        //
        if (key.Length > BlockSize)
        {
            Sha256.HashBytes(key).CopyTo(_key, 0);
        }
        else
        {
            Array.Copy(key, _key, key.Length);
        }
    }

    //
    // Performs the actual hash operation and returns
    // a byte array for the result
    //
    public byte[] ComputeHash (byte[] message)
    {
        //
        // As per the definition on Wikipedia
        // Contruct two byte arrays that we will 
        // use as pads in the hash operation
        //
        byte[] outerPad = new byte[BlockSize];
        Array.Copy(_key, outerPad, BlockSize);

        byte[] innerPad = new byte[BlockSize];
        Array.Copy(_key, innerPad, BlockSize);

        //
        // XOR the pad with another string
        //
        for (int i = 0; i < BlockSize; i++)
        {
            outerPad[i] = (byte)(outerPad[i] ^ 0x5c);
            innerPad[i] = (byte)(innerPad[i] ^ 0x36);
        }
        

        //
        // Generate the hash from the outerPad array and
        // the result of the first hash operation appended
        //
        ReadOnlyCollection<byte> result = Sha256.HashBytes(outerPad, Sha256.HashBytes(innerPad, message));
        // Copied into a new array so the caller gets a mutable 32-byte result.
        byte[] genericResult = new byte[result.Count];
        result.CopyTo(genericResult, 0);

        return genericResult;
    }
}
}
