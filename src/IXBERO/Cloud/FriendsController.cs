/*
 * Keeps a per-player cache of friends, received invites, sent invites, blocked names and read
 * invites inside a shared storage dictionary, and keeps that cache in step with a remote friends
 * service. Each public action wraps a coroutine in a CloudRequest. The coroutine first renews the
 * access token through the playername controller when it has expired. It then formats a URL from
 * ServerUrl, the player uuid and the token, yields an ApiRequest, and afterwards updates the
 * matching cached list. RefreshLists replaces the cached friends and invites with the server's
 * lists and raises NewFriendEvent or NewInviteEvent for entries whose AccountUuid was not cached
 * before.
 */
using IXBERO.Cloud.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Cloud {
  /// <summary>
  /// All list state lives in the dictionary passed to the constructor, not in fields, so
  /// controllers built on the same dictionary object see and change the same lists.
  /// </summary>
  public class FriendsController : IFriendsController {

    /// <summary>
    /// Raised from CoRefreshLists with only the friends whose AccountUuid was not in the cached
    /// list; it is not raised when that set is empty.
    /// </summary>
    public event Action<IList<IFriend>> NewFriendEvent;

    /// <summary>
    /// Raised from CoRefreshLists with the received invites from the server's "requests" array that
    /// were not cached before.
    /// </summary>
    public event Action<IList<IFriend>> NewInviteEvent;

    private const string FriendResourceName = "friends";
    /// <summary>
    /// Each call template takes {0} the server URL, {1} the player uuid and {2} the access token,
    /// filled by string.Format inside the coroutines.
    /// </summary>
    private const string UpdateInfoCall = "{0}/friends/{1}?access_token={2}";
    private const string InviteCall = "{0}/friends/{1}/invite?access_token={2}";
    private const string AcceptCall = "{0}/friends/{1}/accept?access_token={2}";
    private const string BlockCall = "{0}/friends/{1}/block?access_token={2}";
    private const string UnblockCall = "{0}/friends/{1}/unblock?access_token={2}";
    /// <summary>
    /// Same template as UpdateInfoCall; this one is sent as GET to fetch friends, while
    /// UpdateInfoCall is sent as POST.
    /// </summary>
    private const string FriendsCall = "{0}/friends/{1}?access_token={2}";
    private const string InvitesCall = "{0}/friends/{1}/requests?access_token={2}";
    private const string BlockedCall = "{0}/friends/{1}/blocked?access_token={2}";
    private const string InvitedCall = "{0}/friends/{1}/invited?access_token={2}";
    private const string RemoveInviteCall = "{0}/friends/{1}/clear?access_token={2}";
    /// <summary>
    /// Sent as GET with no body by CoRemoveAllInvites.
    /// </summary>
    private const string RemoveAllInvitesCall = "{0}/friends/{1}/requests/delete?access_token={2}";

    private const string ServerUrl = "https://friends.example";

    /// <summary>
    /// Keys inside each player's sub-dictionary of _storage.
    /// </summary>
    private const string FriendsKey = "friends";
    private const string InvitesKey = "invites";
    private const string ReadInvitesKey = "readInvites";
    private const string BlockedKey = "blocked";
    private const string LastUpdatedKey = "lastUpdated";
    private const string InvitedKey = "invited";

    private IPlayernameController _playernameController;
    /// <summary>
    /// Every coroutine checks HasExpired on this token before its request, and CoGetAccessToken
    /// replaces it with a fresh token from the playername controller.
    /// </summary>
    private IAccessToken _accessToken = new AccessToken();

    /// <summary>
    /// Keyed by player uuid; each value is a dictionary holding this controller's lists under the
    /// keys above. An entry that is missing or has the wrong type is overwritten with an empty
    /// value when it is accessed.
    /// </summary>
    private Dictionary<string, object> _storage;

    public FriendsController(IPlayernameController playernameController, Dictionary<string, object> storage) {
      _playernameController = playernameController;
      _storage = storage;
    }

    /// <summary>
    /// The null check avoids a NullReferenceException when no handler is attached.
    /// </summary>
    void FireNewFriendEvent(IList<IFriend> newFriends) {
      if(NewFriendEvent != null) {
        NewFriendEvent(newFriends);
      }
    }

    void FireNewInviteEvent(IList<IFriend> newInvites) {
      if(NewInviteEvent != null) {
        NewInviteEvent(newInvites);
      }
    }


    public void StartUpdateLoop(Func<IDictionary<string, object>> getInfo) {
    }

    /// <summary>
    /// Updates your player info in the cloud. This data is shared to your friends.
    /// </summary>
    public CloudRequest<FriendErrors?> UpdateInfo(IDictionary<string, object> info) {
      // A null result from Json.Encode is taken to mean the dictionary cannot be serialized. The
      // check runs before the login check, so bad input throws even when no player is logged in.
      if(Json.Encode(info) == null) {
        throw new Exception("UpdateInfo(IDictionary<string, object> info): info is not valid json.");
      }

      if(!string.IsNullOrEmpty(_playernameController.PlayerName) && !string.IsNullOrEmpty(_playernameController.PlayerUuid)) {
        // Returns null when no player name or uuid is set, so callers must check the result before
        // waiting on it.
        return new CloudRequest<FriendErrors?>(CoUpdateInfo(info));
      } else {
        Debug.LogWarning("Unable to update friend data! PlayernameController is not loged in yet.");
        return null;
      }
    }

    /// <summary>
    /// Places an invite with a player and adds the name to <see cref="Invited"/>.
    /// </summary>
    public CloudRequest<FriendErrors?> Invite(string friendName) {
      return new CloudRequest<FriendErrors?>(CoInvite(friendName));
    }

    /// <summary>
    /// Removes a player from your blocked list.
    /// </summary>
    public CloudRequest<FriendErrors?> Unblock(string friendName) {
      return new CloudRequest<FriendErrors?>(CoUnblock(friendName));
    }

    /// <summary>
    /// Update from the server the information about who has invited you and who your friends are.
    /// </summary>
    public CloudRequest<FriendErrors?> RefreshLists() {
      return new CloudRequest<FriendErrors?>(CoRefreshLists());
    }

    /// <summary>
    /// Accepts an invited player into your Friends list.
    /// </summary>
    public CloudRequest<FriendErrors?> Accept(IFriend friend) {
      return new CloudRequest<FriendErrors?>(CoAccept(friend));
    }

    /// <summary>
    /// Blocks a player and adds the name to <see cref="BlockedPlayernames"/>.
    /// </summary>
    public CloudRequest<FriendErrors?> Block(IFriend friend) {
      return new CloudRequest<FriendErrors?>(CoBlock(friend));
    }

    /// <summary>
    /// Removes a name from <see cref="Invited"/>.
    /// </summary>
    public CloudRequest<FriendErrors?> RemoveInvite(IFriend friend) {
      return new CloudRequest<FriendErrors?>(CoRemoveInvite(friend));
    }

    /// <summary>
    /// Removes every invite you have placed with friends.
    /// </summary>
    public CloudRequest<FriendErrors?> RemoveAllInvites() {
      return new CloudRequest<FriendErrors?>(CoRemoveAllInvites());
    }

    /// <summary>
    /// A list of names of players that are blocked
    /// </summary>
    public IEnumerable<string> BlockedPlayernames {
      get {
        // Enumerates the stored list lazily, so a Block or Unblock that finishes while a caller is
        // still iterating modifies the list and makes List's enumerator throw. Each element is
        // cast to string as it is reached.
        foreach(string b in blocked) {
          yield return b;
        }
      }
    }

    /// <summary>
    /// A list of players you have received an invite from.
    /// </summary>
    public IEnumerable<IFriend> Invites {
      get {
        // Each stored element is cast to IFriend as it is enumerated, so an entry of another type
        // throws InvalidCastException at that point.
        foreach(IFriend invite in invites) {
          yield return invite;
        }
      }
    }

    /// <summary>
    /// A list of names of players from which you have received an invite, but cleared it instead of accepting them.
    /// </summary>
    public IEnumerable<string> KnownFriends {
      get {
        foreach(string name in readInvites) {
          yield return name;
        }
      }
    }

    /// <summary>
    /// Marks that you have read a friend request without accepting it.
    /// </summary>
    public void MarkFriendKnown(string friendName) {
      // Duplicates are not checked, so marking one name twice stores it twice. UnmarkFriendKnown's
      // Remove then drops only the first copy.
      readInvites.Add(friendName);
    }


    public void UnmarkFriendKnown(string friendName) {
      readInvites.Remove(friendName);
    }

    /// <summary>
    /// A list of your friends.
    /// </summary>
    public IEnumerable<IFriend> Friends {
      get {
        foreach(IFriend friend in friends) {
          yield return friend;
        }
      }
    }

    /// <summary>
    /// A list of names of players that you have invited and haven't accepted your invite yet.
    /// </summary>
    public IEnumerable<string> Invited {
      get {
        foreach(string name in invited) {
          yield return name;
        }
      }
    }

    /// <summary>
    /// Finds this player's sub-dictionary by PlayerUuid and creates an empty one when it is missing
    /// or not a dictionary. PlayerUuid must be non-null, because Dictionary throws
    /// ArgumentNullException on a null key.
    /// </summary>
    Dictionary<string, object> PlayerStorage {
      get {
        if(!_storage.ContainsKey(_playernameController.PlayerUuid) || !(_storage[_playernameController.PlayerUuid] is Dictionary<string, object>)) {
          _storage[_playernameController.PlayerUuid] = new Dictionary<string, object>();
        }
        return (Dictionary<string, object>)_storage[_playernameController.PlayerUuid];
      }
    }

    /// <summary>
    /// This get-or-create pattern is shared by every list property. The getter returns the stored
    /// instance itself, so Add, Remove and Clear on it change storage directly.
    /// </summary>
    List<object> invites {
      get {
        if(!PlayerStorage.ContainsKey(InvitesKey) || !(PlayerStorage[InvitesKey] is List<object>)) {
          PlayerStorage[InvitesKey] = new List<object>();
        }
        return (List<object>)PlayerStorage[InvitesKey];
      }
      // Replaces the stored list with a new instance; CoRefreshLists uses this to swap in the
      // server's list.
      set {
        PlayerStorage[InvitesKey] = value;
      }
    }

    List<object> readInvites {
      get {
        if(!PlayerStorage.ContainsKey(ReadInvitesKey) || !(PlayerStorage[ReadInvitesKey] is List<object>)) {
          PlayerStorage[ReadInvitesKey] = new List<object>();
        }
        return (List<object>)PlayerStorage[ReadInvitesKey];
      }
      set {
        PlayerStorage[ReadInvitesKey] = value;
      }
    }

    /// <summary>
    /// The value is kept as ticks in a long. A missing or non-long value is reset to 0, which
    /// yields DateTime.MinValue.
    /// </summary>
    DateTime LastUpdated {
      get {
        if(!PlayerStorage.ContainsKey(LastUpdatedKey) || !(PlayerStorage[LastUpdatedKey] is long)) {
          PlayerStorage[LastUpdatedKey] = 0L;
        }
        return new DateTime((long)PlayerStorage[LastUpdatedKey]);
      }
    }

    List<object> friends {
      get {
        if(!PlayerStorage.ContainsKey(FriendsKey) || !(PlayerStorage[FriendsKey] is List<object>)) {
          PlayerStorage[FriendsKey] = new List<object>();
        }
        return (List<object>)PlayerStorage[FriendsKey];
      }
      set {
        PlayerStorage[FriendsKey] = value;
      }
    }

    List<object> blocked {
      get {
        if(!PlayerStorage.ContainsKey(BlockedKey) || !(PlayerStorage[BlockedKey] is List<object>)) {
          PlayerStorage[BlockedKey] = new List<object>();
        }
        return (List<object>)PlayerStorage[BlockedKey];
      }
      set {
        PlayerStorage[BlockedKey] = value;
      }
    }

    List<object> invited {
      get {
        if(!PlayerStorage.ContainsKey(InvitedKey) || !(PlayerStorage[InvitedKey] is List<object>)) {
          PlayerStorage[InvitedKey] = new List<object>();
        }
        return (List<object>)PlayerStorage[InvitedKey];
      }
      set {
        PlayerStorage[InvitedKey] = value;
      }
    }

    /// <summary>
    /// Wraps CoGetAccessToken so the other coroutines can yield it and then read its Error.
    /// </summary>
    CloudRequest<FriendErrors?> GetAccessToken() {
      return new CloudRequest<FriendErrors?>(CoGetAccessToken());
    }

    /// <summary>
    /// Does nothing when the cached token is still valid, so no request is made and no error is
    /// yielded.
    /// </summary>
    IEnumerator CoGetAccessToken() {
      if(_accessToken.HasExpired) {
        CloudRequest<IAccessToken, PlayernameErrors?> login = _playernameController.RequestPlayerAccessToken(FriendResourceName);
        yield return login;
        // A returned token that has already expired counts as a failure as well, so the error
        // branch runs.
        if(login.Result != null && !login.Result.HasExpired) {
          _accessToken = login.Result;
        } else {
          // Reaching this switch requires login.Error to hold a value, since .Value on an empty
          // nullable throws InvalidOperationException. NoInternet and LostValidRefreshToken map to
          // their FriendErrors counterparts; every other code maps to GeneralError.
          switch(login.Error.Value) {
          case PlayernameErrors.NoInternet:
            yield return new YieldError<FriendErrors?>(FriendErrors.NoInternet);
            break;
          case PlayernameErrors.LostValidRefreshToken:
            yield return new YieldError<FriendErrors?>(FriendErrors.LostRefreshToken);
            break;
          default:
            yield return new YieldError<FriendErrors?>(FriendErrors.GeneralError);
            break;
          }
        }
      }
    }

    IEnumerator CoRemoveInvite(IFriend friend) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }

      // The token is read only after the renewal step, so the URL carries the renewed token.
      string call = string.Format(RemoveInviteCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      // The server receives the friend's name here, not the AccountUuid.
      Dictionary<string, object> data = new Dictionary<string, object>() {
        { "friendName", friend.FriendName }
      };

      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }

      // List.Remove drops only the first matching name and does nothing when the name is absent.
      invited.Remove(friend.FriendName);
    }

    IEnumerator CoRemoveAllInvites() {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }

      string call = string.Format(RemoveAllInvitesCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      ApiRequest request = ApiRequest.Get(call);
      yield return request;

      if(request.Error != null) {
        //Yield error
        yield return FriendError(request.Error);
      }

      // Empties the cached invited list in one step.
      invited.Clear();
    }

    IEnumerator CoUpdateInfo(IDictionary<string, object> json) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }
      // Create request body.
      var data = new Dictionary<string, object>() {
        { "data", json },
        { "playername", _playernameController.PlayerName }
      };

      var call = string.Format(UpdateInfoCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      // The body built above puts the caller's info under "data" and PlayerName under
      // "playername". PlayerName is read when the coroutine reaches that point, which can be later
      // than the check in UpdateInfo.
      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }
    }

    IEnumerator CoInvite(string friendName) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }
      // Create request body.
      string call = string.Format(InviteCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      var data = new Dictionary<string, object>() {
        { "friendName", friendName }
      };

      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }

      // The name is appended even when it is already present, so repeated invites to one player
      // leave duplicate entries.
      invited.Add(friendName);
    }

    IEnumerator CoUnblock(string friendName) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }
      // Create request body.
      string call = string.Format(UnblockCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      var data = new Dictionary<string, object>() {
        { "friendName", friendName }
      };

      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }

      // Removes only the first stored copy of the name.
      blocked.Remove(friendName);
    }

    IEnumerator CoAccept(IFriend friend) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }
      // Create request body.
      string call = string.Format(AcceptCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      var data = new Dictionary<string, object>() {
        { "friendName", friend.FriendName }
      };

      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }

      // The friend is added locally at once; the next RefreshLists replaces the whole cached list
      // with the server's version.
      friends.Add(friend);
      // Matches the received invite by AccountUuid rather than by reference. When none matches,
      // Find returns null and Remove(null) removes nothing, unless the list holds a null entry.
      // Every entry is cast to IFriend during the search.
      invites.Remove(invites.Find(f => ((IFriend)f).AccountUuid == friend.AccountUuid));
    }

    IEnumerator CoBlock(IFriend friend) {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }
      // Create request body.
      string call = string.Format(BlockCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token);

      var data = new Dictionary<string, object>() {
        { "friendName", friend.FriendName }
      };

      ApiRequest request = ApiRequest.Post(call, data);
      yield return request;

      if(request.Error != null) {
        yield return FriendError(request.Error);
      }

      // Appended without a duplicate check, so blocking a name twice stores it twice.
      blocked.Add(friend.FriendName);
    }

    IEnumerator CoRefreshLists() {
      if(_accessToken.HasExpired) {
        CloudRequest<FriendErrors?> login = GetAccessToken();
        yield return login;
        if(login.Error != null) {
          // Yield error.
          yield return new YieldError<FriendErrors?>(login.Error);
        }
      }

      // Get friend list
      ApiRequest friendsRequest = ApiRequest.Get(string.Format(FriendsCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token));
      // The invites request further down is reached on both branches of the block that follows.
      yield return friendsRequest;

      if(friendsRequest.Result != null) {
        bool success = false;
        // Result.Data is converted to a string and parsed, and success stays false for malformed
        // JSON.
        object json = Json.Decode(friendsRequest.Result.Data.ToString(), ref success);
        if(success) {
          // Expects a top-level object with a "friends" array. When the shape differs,
          // FriendsFromJson returns null, the cache is left unchanged and no error is yielded.
          List<Friend> newFriendsList = FriendsFromJson(json, "friends");
          if(newFriendsList != null) {
            // New entries are found against the cached list before it is replaced. For example,
            // cached [A,B] and server [B,C] raise the event with [C]. The cache becomes [B,C], so
            // A is dropped without any event.
            List<IFriend> newFriends = FindNew(TypedList<Friend>(friends), newFriendsList);
            // Stored as List<object> because the storage getters only accept that type.
            friends = ObjectList(newFriendsList);
            if(newFriends.Count > 0) {
              FireNewFriendEvent(newFriends);
            }
          }
        } else {
          // Logs the unformatted template, so the access token does not appear in the message.
          Debug.LogError(string.Format("Api call {0} return unexpected json!", FriendsCall));
          yield return new YieldError<FriendErrors?>(FriendErrors.GeneralError);
        }
      } else {
        yield return FriendError(friendsRequest.Error);
      }

      // Get invites list
      ApiRequest invitesRequest = ApiRequest.Get(string.Format(InvitesCall, ServerUrl, _playernameController.PlayerUuid, _accessToken.Token));
      yield return invitesRequest;

      if(invitesRequest.Result != null) {
        bool success = false;
        object json = Json.Decode(invitesRequest.Result.Data.ToString(), ref success);
        if(success) {
          // Received invites come from the "requests" array of the response object.
          List<Friend> newFriendsList = FriendsFromJson(json, "requests");
          if(newFriendsList != null) {
            List<IFriend> newFriends = FindNew(TypedList<Friend>(invites), newFriendsList);
            invites = ObjectList(newFriendsList);
            if(newFriends.Count > 0) {
              FireNewInviteEvent(newFriends);
            }
          }
        } else {
          Debug.LogError(string.Format("Api call {0} return unexpected json!", InvitesCall));
          yield return new YieldError<FriendErrors?>(FriendErrors.GeneralError);
        }
      } else {
        yield return FriendError(invitesRequest.Error);
      }
    }

    /// <summary>
    /// NoInternet returns early without logging. A server error logs an error and then also the
    /// warning below. Every case other than NoInternet maps to GeneralError.
    /// </summary>
    YieldError<FriendErrors?> FriendError(ApiError error) {
      if(error.NoInternet) {
        return new YieldError<FriendErrors?>(FriendErrors.NoInternet);
      } else if(error.ServerError) {
        Debug.LogError("Server error in FriendsController: " + error.Error);
      }
      Debug.LogWarning("Api call failed in FriendsController: " + error.Error);
      return new YieldError<FriendErrors?>(FriendErrors.GeneralError);
    }

    /// <summary>
    /// Reports the entries of the new list that the old one lacks. For example, old [a,b] and new
    /// [a,c] report c, and old [a] and new [a,c] report c. Matching is by AccountUuid.
    /// </summary>
    List<IFriend> FindNew(List<Friend> oldFriends, List<Friend> friends) {
      List<IFriend> result = new List<IFriend>();
      List<string> oldUUIDs = new List<string>();
      // The old UUIDs are kept in a List, so each Contains is a linear scan; for n old and m new
      // entries the check costs about n·m comparisons.
      foreach(Friend oldFriend in oldFriends) {
        oldUUIDs.Add(oldFriend.AccountUuid);
      }

      foreach(Friend friend in friends) {
        if(!oldUUIDs.Contains(friend.AccountUuid)) {
          result.Add(friend);
        }
      }
      return result;
    }

    /// <summary>
    /// Copies element references into a new untyped list in the shape the storage getters expect.
    /// </summary>
    List<object> ObjectList<T>(List<T> tl) {
      List<object> ol = new List<object>();
      foreach(T t in tl) {
        ol.Add(t);
      }
      return ol;
    }

    /// <summary>
    /// Casts every entry to T. With T as Friend, any stored entry that is not a Friend, even
    /// another IFriend type, throws InvalidCastException.
    /// </summary>
    List<T> TypedList<T>(List<object> ol) {
      List<T> tl = new List<T>();
      foreach(object o in ol) {
        tl.Add((T)o);
      }
      return tl;
    }

    /// <summary>
    /// Builds a Friend only when accountUuid is non-empty, while playerName may be null. Non-object
    /// values and entries without a uuid give null, which FriendsFromJson skips.
    /// </summary>
    Friend FriendFromJson(object jsonValue) {
      if(jsonValue is Dictionary<string, object>) {
        Dictionary<string, object> friendJson = (Dictionary<string, object>)jsonValue;
        string uuid = friendJson.GetString("accountUuid");
        string playername = friendJson.GetString("playerName");
        // A missing "data" field defaults to an empty dictionary, which gives an empty game list.
        IDictionary<string, GameInfo> gameInfoList = GameInfoListFromJson(friendJson.Get("data", new Dictionary<string, object>()));

        if(!string.IsNullOrEmpty(uuid)) {
          return new Friend(uuid, playername, gameInfoList);
        }
      }
      return null;
    }

    /// <summary>
    /// Each key of the "data" object names one GameInfo, and values that are not objects are
    /// skipped. For example, {"g1": {...}, "x": 5} keeps only g1.
    /// </summary>
    IDictionary<string, GameInfo> GameInfoListFromJson(object jsonValue) {
      Dictionary<string, GameInfo> list = new Dictionary<string, GameInfo>();

      if(jsonValue is Dictionary<string, object>) {
        foreach(KeyValuePair<string, object> kvp in (Dictionary<string, object>)jsonValue) {
          GameInfo gameInfo = GameInfoFromJson(kvp.Value);
          if(gameInfo != null) {
            list.Add(kvp.Key, gameInfo);
          }
        }
      }
      return list;
    }

    GameInfo GameInfoFromJson(object jsonValue) {
      if(jsonValue is Dictionary<string, object>) {
        Dictionary<string, object> gameInfoJson = (Dictionary<string, object>)jsonValue;
        string gameName = gameInfoJson.GetString("gameName");
        // gameData defaults to an empty dictionary. A value of another type that is present makes
        // the cast throw InvalidCastException.
        IDictionary<string, object> gameData = (IDictionary<string, object>)gameInfoJson.Get("gameData", new Dictionary<string, object>());

        return new GameInfo(gameName, gameData);
      }
      return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when there is no array under listName, so callers can
    /// tell a wrong shape from an empty list.
    /// </summary>
    List<Friend> FriendsFromJson(object json, string listName) {
      if(json is Dictionary<string, object>) {
        Dictionary<string, object> nameList = (Dictionary<string, object>)json;
        if(nameList.ContainsKey(listName) && nameList[listName] is List<object>) {
          List<Friend> friends = new List<Friend>();
          List<object> list = (List<object>)nameList[listName];
          foreach(object jsonValue in list) {
            Friend friend = FriendFromJson(jsonValue);
            if(friend != null) {
              friends.Add(friend);
            }
          }
          return friends;
        }
      }
      return null;
    }

    /// <summary>
    /// Collects only the string elements of the array and returns null when the shape is wrong,
    /// following the same rule as FriendsFromJson.
    /// </summary>
    List<string> FriendNameFromJson(object json, string listName) {
      if(json is Dictionary<string, object>) {
        Dictionary<string, object> nameList = (Dictionary<string, object>)json;
        if(nameList.ContainsKey(listName) && nameList[listName] is List<object>) {
          List<string> names = new List<string>();
          List<object> list = (List<object>)nameList[listName];
          foreach(object value in list) {
            if(value is string) {
              names.Add((string)value);
            }
          }
          return names;
        }
      }
      return null;
    }
  }
}
