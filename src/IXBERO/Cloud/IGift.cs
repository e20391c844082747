/*
 * A gift, identified by its id, that can write itself into a storage dictionary.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud
{
    public interface IGift
    {
        string GiftId { get; }

        IDictionary<string, object> ToStorage();
    }
}
