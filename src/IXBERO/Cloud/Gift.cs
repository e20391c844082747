/*
 * Represents a gift by id, sender name, type and amount, and round-trips it through a storage
 * dictionary using the four key constants, so FromStorage reads back exactly what ToStorage
 * writes.
 */
using IXBERO.Cloud.Extensions;
using IXBERO.Storage;
using System.Collections.Generic;

namespace IXBERO.Cloud {
  public class Gift : IGift, IStorable {
    private const string IdKey = "id";
    private const string SenderNameKey = "senderName";
    private const string TypeKey = "type";
    private const string AmountKey = "amount";

    public Gift(string id, string senderName, string type, long amount) {
      GiftId = id;
      SenderName = senderName;
      Type = type;
      Amount = amount;
    }

    public string GiftId {
      get;
      private set;
    }

    public string SenderName {
      get;
      private set;
    }

    public string Type {
      get;
      private set;
    }

    public long Amount {
      get;
      private set;
    }

    /// <summary>
    /// Reads through the GetString and GetLong extension helpers rather than the indexer, so a
    /// missing or mistyped key is handled however those helpers define.
    /// </summary>
    public void FromStorage(IDictionary<string, object> dict) {
      GiftId = dict.GetString(IdKey);
      SenderName = dict.GetString(SenderNameKey);
      Type = dict.GetString(TypeKey);
      Amount = dict.GetLong(AmountKey);
    }

    /// <summary>
    /// Amount is stored as a long, the type FromStorage reads back through GetLong.
    /// </summary>
    public IDictionary<string, object> ToStorage() {
      return new Dictionary<string, object>() {
        { IdKey, GiftId},
        { SenderNameKey, SenderName},
        { TypeKey, Type},
        { AmountKey, Amount}
      };
    }
  }
}
