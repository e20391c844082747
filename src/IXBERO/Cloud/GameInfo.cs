/*
 * Holds one game's name and free-form data for a friend, and converts it to and from a storage
 * dictionary under the keys gameName and gameData, the same keys FriendsController reads from
 * server JSON.
 */
using IXBERO.Storage;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Cloud {
  public class GameInfo : IGameInfo, IStorable {

    public GameInfo(string name, IDictionary<string, object> data) {
      Name = name;
      Data = data;
    }

    public IDictionary<string, object> Data {
      get;
      private set;
    }

    public string Name {
      get;
      private set;
    }

    /// <summary>
    /// Lets a caller create an empty instance and then fill it with FromStorage.
    /// </summary>
    public GameInfo() {
    }

    /// <summary>
    /// Indexes the keys directly, so a missing key throws KeyNotFoundException and a value of the
    /// wrong type throws InvalidCastException.
    /// </summary>
    public void FromStorage(IDictionary<string, object> dict) {
      Name = (string)dict["gameName"];
      Data = (IDictionary<string, object>)dict["gameData"];
    }

    public IDictionary<string, object> ToStorage() {
      return new Dictionary<string, object>() {
        {
          "gameName",
          Name
        },
        {
          "gameData",
          Data
        }
      };
    }
  }
}
