/*
 * Manages an install's identity and a player's account against a username server. Install and
 * player IDs, the install secret, the player name and the refresh token are kept in a dictionary
 * from long-lived storage, while OAuth access tokens are held only in memory. Public methods wrap
 * private iterator coroutines in CloudRequest objects. Each coroutine yields OAuthRequest or
 * ApiRequest objects to wait on them and reports failure by yielding YieldError. Compound flows
 * chain registering the install, logging in the install or the player, and creating an account or
 * linking the install to one, and later steps read values that earlier steps stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Cloud.Boomlagoon.JSON;
using IXBERO.Storage;

namespace IXBERO.Cloud
{
    public class PlayernameController : IPlayernameController
    {
        /// <summary>
        /// Key of the dictionary in persistent storage; the key constants that follow name entries
        /// inside that dictionary.
        /// </summary>
        public const string StorageKey = "playernameController";
        public const string RefreshTokenKey = "refreshToken";
        public const string AccessTokenKey = "accessToken";
        public const string InstallUuidKey = "installUuid";
        public const string PlayerUuidKey = "playerUuid";
        public const string InstallSecretKey = "installSecret";
        public const string PlayerNameKey = "playerName";

        /// <summary>
        /// Format strings filled with the server base URL and, where present, an install ID and an
        /// access token sent as a query parameter.
        /// </summary>
        private const string InstallsCall = "{0}/installs";
        private const string AccountsCall = "{0}/accounts?access_token={1}";
        private const string LinkInstallCall = "{0}/installs/link/{1}?access_token={2}";
        /// <summary>
        /// Resource name used in login URLs and as the key of the account token in
        /// _playerAccessTokens.
        /// </summary>
        private const string AccountsResource = "accounts";

        private string _quanoTroGameId;
        private int _buildVersion;

        private string _serverUrl;
        private string _loginUrl;

        private string _deviceVendorId;
        /// <summary>
        /// Player access tokens by resource name, kept in memory only, so a new instance starts
        /// with an empty cache even when a refresh token is stored.
        /// </summary>
        private Dictionary<string, AccessToken> _playerAccessTokens = new Dictionary<string, AccessToken>();
        /// <summary>
        /// Token from logging the install in with its UUID and secret; CoCreateAndLogin passes it
        /// to the account-creation call.
        /// </summary>
        private AccessToken _installAccessToken;
        /// <summary>
        /// Pending account-creation request; CreatePlayer returns it while it is set, and
        /// CoCreatePlayerName clears it on each of its completion paths.
        /// </summary>
        private CloudRequest<ApiError> _creatingPlayerLock;
        /// <summary>
        /// Concurrent RegisterInstall callers share this request while it runs.
        /// </summary>
        private CloudRequest<PlayernameErrors?> _registeringLock;

        /// <summary>
        /// Raised by LogOutPlayer, which also runs from ClearInstall, from a password login that
        /// replaces a logged-in player, and from refresh logins whose error is neither missing
        /// internet nor a server error.
        /// </summary>
        public event Action LogoutEvent;

        protected virtual void FireLogoutEvent()
        {
            if (LogoutEvent != null)
            {
                LogoutEvent();
            }
        }

        /// <summary>
        /// Stores the game ID and build version sent with every API request and the vendor ID sent
        /// in the install registration body; the server URL and login URL format are fixed here.
        /// </summary>
        public PlayernameController(string quanoTroGameId, int buildVersion, string deviceVendorId)
        {
            _quanoTroGameId = quanoTroGameId;
            _buildVersion = buildVersion;
            _deviceVendorId = deviceVendorId;

            _serverUrl = "https://usernames.example";
            _loginUrl = "https://usernames.example/login/{0}";
        }

        #region Public properties
        /// <summary>
        /// True only when both an account UUID and a name are stored; a failed link clears the
        /// UUID, which turns this false.
        /// </summary>
        public bool IsLinkedToPlayerName
        {
            get { return !String.IsNullOrEmpty(PlayerUuid) && !String.IsNullOrEmpty(PlayerName); }
        }

        /// <summary>
        /// Based only on whether a refresh token is stored, so a token the server would reject
        /// still counts until a login with it fails and clears it.
        /// </summary>
        public bool IsPlayerLoggedIn
        {
            get { return !String.IsNullOrEmpty(RefreshToken); }
        }

        public bool IsInstallRegistered
        {
            get { return !String.IsNullOrEmpty(InstallSecret) && !String.IsNullOrEmpty(InstallUuid); }
        }

        /// <summary>
        /// Each stored-string getter writes an empty string when its key is missing, so the first
        /// read creates the entry.
        /// </summary>
        public string InstallUuid
        {
            get
            {
                if (!storage.ContainsKey(InstallUuidKey))
                {
                    storage[InstallUuidKey] = "";
                }
                return (string)storage[InstallUuidKey];
            }
            private set { storage[InstallUuidKey] = value; }
        }

        public string InstallSecret
        {
            get
            {
                if (!storage.ContainsKey(InstallSecretKey))
                {
                    storage[InstallSecretKey] = "";
                }
                return (string)storage[InstallSecretKey];
            }
            private set { storage[InstallSecretKey] = value; }
        }

        public string PlayerUuid
        {
            get
            {
                if (!storage.ContainsKey(PlayerUuidKey))
                {
                    storage[PlayerUuidKey] = "";
                }
                return (string)storage[PlayerUuidKey];
            }
            private set { storage[PlayerUuidKey] = value; }
        }

        public string PlayerName
        {
            get
            {
                if (!storage.ContainsKey(PlayerNameKey))
                {
                    storage[PlayerNameKey] = "";
                }
                return (string)storage[PlayerNameKey];
            }
            private set { storage[PlayerNameKey] = value; }
        }
        #endregion

        #region Private properties
        private bool HasPlayerAccessToken
        {
            get
            {
                return _playerAccessTokens.ContainsKey(AccountsResource) && _playerAccessTokens[AccountsResource] != null && !_playerAccessTokens[AccountsResource].HasExpired;
            }
        }

        private bool HasInstallAccessToken
        {
            get { return _installAccessToken != null && !_installAccessToken.HasExpired; }
        }

        private string DeviceVendorId
        {
            get { return _deviceVendorId; }
        }

        /// <summary>
        /// Looked up again on every access instead of being cached, so every read and write goes to
        /// whatever dictionary the forever-lifecycle storage currently holds under StorageKey.
        /// </summary>
        private Dictionary<string, object> storage
        {
            get { return IXBERO.Storage.Storage.Get(StorageLifecycle.Forever).GetDictionary(StorageKey); }
        }
        #endregion

        /// <summary>
        /// Persisted; replaced after each successful refresh or password login with the refresh
        /// token the server returns.
        /// </summary>
        private string RefreshToken
        {
            get
            {
                if (!storage.ContainsKey(RefreshTokenKey))
                {
                    storage[RefreshTokenKey] = "";
                }
                return (string)storage[RefreshTokenKey];
            }
            set { storage[RefreshTokenKey] = value; }
        }

        public bool IsValidPlayername(string playername)
        {
            // Accepts 3 to 25 characters with no brace, parenthesis or square bracket: "ab" fails
            // on length, "abc" passes, "a[b]c" fails on the bracket.
            return !String.IsNullOrEmpty(playername) && playername.Length > 2 && playername.Length <= 25 && playername.IndexOfAny("{}()[]".ToCharArray()) == -1;
        }

        public bool IsValidPassword(string password)
        {
            // Requires at least five characters, so "abcd" fails and "abcde" passes.
            return !String.IsNullOrEmpty(password) && password.Length > 4;
        }

        /// <summary>
        /// Invalidates each cached player token but leaves it in the dictionary; the empty refresh
        /// token makes IsPlayerLoggedIn false.
        /// </summary>
        public void LogOutPlayer()
        {
            foreach (AccessToken token in _playerAccessTokens.Values)
            {
                token.Invalidate();
            }
            RefreshToken = "";
            FireLogoutEvent();
        }

        /// <summary>
        /// Logs the player out first, then wipes the install identity and its access token; the
        /// stored name stays, but the empty PlayerUuid makes IsLinkedToPlayerName false.
        /// </summary>
        public void ClearInstall()
        {
            LogOutPlayer();
            InstallUuid = "";
            InstallSecret = "";
            PlayerUuid = "";
            _installAccessToken = null;
        }

        /// <summary>
        /// Builds a new request on each call, so concurrent callers each make their own network
        /// request.
        /// </summary>
        public CloudRequest<IAccessToken, PlayernameErrors?> RequestPlayerAccessToken(string resourceName)
        {
            return new CloudRequest<IAccessToken, PlayernameErrors?>(CoRequestPlayerAccessToken(resourceName));
        }

        public CloudRequest<IAccessToken, PlayernameErrors?> RequestInstallAccessToken(string resourceName)
        {
            return new CloudRequest<IAccessToken, PlayernameErrors?>(CoRequestInstallAccessToken(resourceName));
        }

        /// <summary>
        /// Reuses the running request while it still reports keepWaiting, so concurrent callers
        /// share one registration; once it has finished, the next call starts a fresh one.
        /// </summary>
        public CloudRequest<PlayernameErrors?> RegisterInstall()
        {
            if (_registeringLock == null || !_registeringLock.keepWaiting)
            {
                _registeringLock = new CloudRequest<PlayernameErrors?>(CoRegisterInstall());
            }
            return _registeringLock;
        }

        public CloudRequest<PlayernameErrors?> CreatePlayerName(string username, string password)
        {
            return new CloudRequest<PlayernameErrors?>(CoCreateAndLogin(username, password));
        }

        public CloudRequest<PlayernameErrors?> LinkToPlayerName(string username, string password)
        {
            return new CloudRequest<PlayernameErrors?>(CoLoginAndLink(username, password));
        }
        #region Private pure methods

        #region Compound methods
        private CloudRequest<ApiError> LoginInstall(string installUuid, string installSecret)
        {
            return new CloudRequest<ApiError>(CoLoginInstall(installUuid, installSecret));
        }

        private IEnumerator CoLoginInstall(string installUuid, string installSecret)
        { 
            // Skips the network when a non-expired install token is already held.
            if (!HasInstallAccessToken)
            {
                string scope = "read-write";
                OAuthRequest request = OAuthRequest.LoginPassword(string.Format(_loginUrl, AccountsResource), installUuid, installSecret, scope);
                yield return request;
                if (request.Result != null)
                {
                    _installAccessToken = request.Result.AccessToken;
                }
                else
                {
                    // On failure the install token is replaced by a newly constructed AccessToken
                    // before the API error is yielded.
                    _installAccessToken = new AccessToken();
                    yield return new YieldError<ApiError>(request.Error);
                }
            }
        }

        private CloudRequest<ApiError> LoginPlayer(string playerRefreshToken)
        {
            return new CloudRequest<ApiError>(CoLoginPlayer(playerRefreshToken));
        }

        /// <summary>
        /// Refresh-token login for the accounts resource; on success the access token goes into the
        /// cache and the refresh token is replaced.
        /// </summary>
        private IEnumerator CoLoginPlayer(string playerRefreshToken)
        {
            string scope = "read-write";
            OAuthRequest request = OAuthRequest.LoginRefreshToken(string.Format(_loginUrl, AccountsResource), playerRefreshToken, scope);
            yield return request;
            if (request.Result != null)
            {
                UpdateAccessTokenCache(AccountsResource, request.Result.AccessToken);
                RefreshToken = request.Result.RefreshToken;
            }
            else
            {
                // Only a failure that is neither missing internet nor a server error, such as a
                // rejected refresh token, logs the player out; those two transient cases keep the
                // stored token.
                if (!request.Error.NoInternet && !request.Error.ServerError)
                {
                    LogOutPlayer();
                }
                yield return new YieldError<ApiError>(request.Error);
            }
        }

        private IEnumerator CoRequestPlayerAccessToken(string resourceName)
        {
            if (IsPlayerLoggedIn && IsInstallRegistered)
            {
                // The scope carries the install UUID, which is why the install must be registered
                // as well as the player logged in.
                string scope = string.Format("read-write:{0}", InstallUuid);
                OAuthRequest request = OAuthRequest.LoginRefreshToken(string.Format(_loginUrl, resourceName), RefreshToken, scope);
                yield return request;
                if (request.Result != null)
                {
                    // The server returns a new refresh token with each refresh, so it is stored
                    // before the access token is cached and handed back.
                    RefreshToken = request.Result.RefreshToken;

                    UpdateAccessTokenCache(resourceName, request.Result.AccessToken);
                    yield return new YieldResult<IAccessToken>(request.Result.AccessToken);
                }
                else if (request.Error != null)
                {
                    // No internet and server errors leave the login in place; any other error, or
                    // no error object at all, logs the player out and reports
                    // LostValidRefreshToken.
                    if (request.Error.NoInternet)
                    {
                        yield return new YieldError<PlayernameErrors?>(PlayernameErrors.NoInternet);
                    }
                    else if (request.Error.ServerError)
                    {
                        Debug.LogError("Server error:" + request.Error.Error);
                        yield return new YieldError<PlayernameErrors?>(PlayernameErrors.GeneralError);
                    }
                    else
                    {
                        LogOutPlayer();
                        yield return new YieldError<PlayernameErrors?>(PlayernameErrors.LostValidRefreshToken);
                    }
                }
                else
                {
                    LogOutPlayer();
                    yield return new YieldError<PlayernameErrors?>(PlayernameErrors.LostValidRefreshToken);
                }
            }
            else
            {
                // Reached without any network call when there is no refresh token or no registered
                // install.
                yield return new YieldError<PlayernameErrors?>(PlayernameErrors.LostValidRefreshToken);
            }
        }

        /// <summary>
        /// Password login with the install's UUID and secret; unlike the player token path, the
        /// returned token goes to the caller without being cached.
        /// </summary>
        private IEnumerator CoRequestInstallAccessToken(string resourceName)
        {
            if (IsInstallRegistered)
            {
                string scope = "read-write";
                OAuthRequest request = OAuthRequest.LoginPassword(string.Format(_loginUrl, resourceName), InstallUuid, InstallSecret, scope);
                yield return request;
                if (request.Result != null)
                {
                    yield return new YieldResult<IAccessToken>(request.Result.AccessToken);
                }
                else if (request.Error.NoInternet)
                {
                    yield return new YieldError<PlayernameErrors?>(PlayernameErrors.NoInternet);
                }
                else if (request.Error.ServerError)
                {
                    Debug.LogError("Server error:" + request.Error.Error);
                    yield return new YieldError<PlayernameErrors?>(PlayernameErrors.GeneralError);
                }
                else
                {
                    // An error other than missing internet or a server error logs the player out,
                    // even though the install's own credentials were used.
                    Debug.LogWarning("Playernames lost Refresh token! Message:" + request.Error.Error);
                    LogOutPlayer();
                    yield return new YieldError<PlayernameErrors?>(PlayernameErrors.LostValidRefreshToken);
                }
            }
            else
            {
                yield return new YieldError<PlayernameErrors?>(PlayernameErrors.LostValidRefreshToken);
            }
        }

        /// <summary>
        /// Registers the install if needed, logs the player in by name and password, then links the
        /// install to that account unless it is already linked under the same name.
        /// </summary>
        private IEnumerator CoLoginAndLink(string username, string password)
        {
            if (!IsInstallRegistered)
            {
                var reg = RegisterInstall();
                yield return reg;
                if (reg.Error != null)
                {
                    yield return new YieldError<PlayernameErrors?>(reg.Error);
                }
            }

            // The password login logs out any current player first and, on success, puts the
            // account token into _playerAccessTokens, which the link step below reads.
            var login = LoginPlayer(username, password);
            yield return login;
            if (login.Error != null)
            {
                yield return CheckErrors(login.Error);
            }

            // Example: stored name "anna" and login as "ben" relinks with a warning; stored "ben"
            // with a non-empty UUID skips linking.
            if (!IsLinkedToPlayerName || username != PlayerName)
            {
                if (username != PlayerName)
                {
                    Debug.LogWarning("Game already linked to other player! Relinking to new player name.");
                }

                var link = LinkInstallToPlayerName(_playerAccessTokens[AccountsResource], InstallUuid, InstallSecret);
                yield return link;
                if (link.Error != null)
                {
                    yield return CheckErrors(link.Error);
                }
            }
        }

        /// <summary>
        /// Account creation needs an install token, so the steps run in order: register if needed,
        /// log the install in if its token is missing or expired, create the account, then log the
        /// new player in by password.
        /// </summary>
        private IEnumerator CoCreateAndLogin(string username, string password)
        {
            if (!IsInstallRegistered)
            {
                var reg = RegisterInstall();
                yield return reg;
                if (reg.Error != null)
                {
                    yield return new YieldError<PlayernameErrors?>(reg.Error);
                }
            }

            if (!HasInstallAccessToken)
            {
                var installLogin = LoginInstall(InstallUuid, InstallSecret);
                yield return installLogin;
                if (installLogin.Error != null)
                {
                    yield return CheckErrors(installLogin.Error);
                }
            }

            // Reads _installAccessToken, which the install login step above assigns.
            var create = CreatePlayer(_installAccessToken, username, password);
            yield return create;
            if (create.Error != null)
            {
                yield return CheckErrors(create.Error);
            }

            var loginPlayer = LoginPlayer(username, password);
            yield return loginPlayer;
            if (loginPlayer.Error != null)
            {
                yield return CheckErrors(loginPlayer.Error);
            }
        }

        /// <summary>
        /// Turns an ApiError into the PlayernameErrors value reported to callers: no internet and
        /// server errors map directly, and any other code passes through only when it lies in one
        /// of two accepted enum ranges.
        /// </summary>
        private YieldError<PlayernameErrors?> CheckErrors(ApiError error)
        {
            if (error.NoInternet)
            {
                return new YieldError<PlayernameErrors?>(PlayernameErrors.NoInternet);
            }
            if (error.ServerError)
            {
                Debug.LogError("Server error:" + error.Error);
                return new YieldError<PlayernameErrors?>(PlayernameErrors.GeneralError);
            }
            int code = error.ErrorCode;
            // Both ranges are inclusive and rely on the numeric order of the PlayernameErrors
            // values; a code equal to PlayernameTaken passes through as that value, while a code
            // outside both ranges is logged and becomes GeneralError.
            if ((code >= (int)PlayernameErrors.WrongPassword && code <= (int)PlayernameErrors.UnknownPlayername) || (code >= (int)PlayernameErrors.PlayernameTaken && code <= (int)PlayernameErrors.InvalidPlayername))
            {
                return new YieldError<PlayernameErrors?>((PlayernameErrors)error.ErrorCode);
            }
            Debug.LogError("Server returned unexpected error code (" + error.ErrorCode + "):" + error.Error);
            return new YieldError<PlayernameErrors?>(PlayernameErrors.GeneralError);
        }
        #endregion

        #region Resovling indirection
        /// <summary>
        /// Overload of the refresh-token LoginPlayer, told apart by taking a name and a password.
        /// </summary>
        private CloudRequest<ApiError> LoginPlayer(string username, string password)
        {
            return new CloudRequest<ApiError>(CoLoginPlayer(username, password));
        }

        private IEnumerator CoLoginPlayer(string username, string password)
        {
            // Clears the previous player's refresh token and cached tokens before logging in a
            // possibly different player.
            if (IsPlayerLoggedIn)
            {
                LogOutPlayer();
            }
            string scope = "read-write";
            OAuthRequest request = OAuthRequest.LoginPassword(string.Format(_loginUrl, AccountsResource), username, password, scope);
            yield return request;
            if (request.Result != null)
            {
                UpdateAccessTokenCache(AccountsResource, request.Result.AccessToken);
                RefreshToken = request.Result.RefreshToken;
            }
            else
            {
                // Unlike the refresh-token login, a failure here does not call LogOutPlayer again;
                // any earlier player was already logged out above.
                yield return new YieldError<ApiError>(request.Error);
            }
        }
        #endregion
        #endregion
        #region Private derived methods
        #region Transactional methods
        private IEnumerator CoRegisterInstall()
        {
            // On a registered install this returns at once and leaves _registeringLock untouched.
            if (IsInstallRegistered)
            {
                Debug.LogWarning("This install is allready registered. Doing nothing!");
                yield break;
            }

            string url = string.Format(InstallsCall, _serverUrl);
            JSONValue body = jsonInstall();
            // The build version and game ID go with every API request this class makes.
            var request = ApiRequest.Post(url, body, _buildVersion.ToString(), _quanoTroGameId);
            yield return request;
            if (request.Result != null)
            {
                JSONValue json = request.Result.Data;
                if (json.Type == JSONValueType.Object)
                {
                    JSONObject jo = json.Obj;
                    // Both values are persisted; together they make IsInstallRegistered true and
                    // serve as the install's login credentials.
                    InstallSecret = jo.GetString("secret");
                    InstallUuid = jo.GetString("sagId");
                    // Cleared on completion so the next RegisterInstall call starts a new request.
                    _registeringLock = null;
                }
                else
                {
                    Debug.LogError(url + " returned " + json.Type + " but was expecting " + JSONValueType.Object);
                    yield return new YieldError<PlayernameErrors?>(PlayernameErrors.GeneralError);
                }
            }
            else
            {
                // Failures are logged, as a warning without internet and as an error otherwise,
                // and yielded as NoInternet or GeneralError.
                if (!request.Error.NoInternet)
                {
                    Debug.LogError("PlayernameController.CoRegisterInstall failed with: " + request.Error.Error);
                }
                else
                {
                    Debug.LogWarning(string.Format("PlayernameController.CoRegisterInstall failed with no internet: '{0}'", request.Error.Error));
                }
                _registeringLock = null;
                yield return new YieldError<PlayernameErrors?>(request.Error.NoInternet ? PlayernameErrors.NoInternet : PlayernameErrors.GeneralError);
            }
        }

        private CloudRequest<ApiError> LinkInstallToPlayerName(AccessToken playerAccessToken, string installUuid, string installSecret)
        {
            return new CloudRequest<ApiError>(CoLinkInstallToPlayerName(playerAccessToken, installUuid, installSecret));
        }

        private IEnumerator CoLinkInstallToPlayerName(IAccessToken playerAccessToken, string installUuid, string installSecret)
        {
            // The player's access token goes in the query string and the install secret in the
            // JSON body.
            string url = string.Format(LinkInstallCall, _serverUrl, installUuid, playerAccessToken.Token);
            JSONValue body = new JSONValue(new JSONObject { { "install_secret", new JSONValue(installSecret) } });
            var request = ApiRequest.Post(url, body, _buildVersion.ToString(), _quanoTroGameId);
            yield return request;
            if (request.Result != null)
            {
                JSONValue json = request.Result.Data;
                if (json.Type == JSONValueType.Object)
                {
                    // The account UUID and player name from the server replace the stored ones, so
                    // relinking overwrites the previous link.
                    PlayerUuid = JSONParse.StringField(json.Obj, "accountUuid");
                    PlayerName = JSONParse.StringField(json.Obj, "playerName");
                }
                else
                {
                    // A failure clears PlayerUuid so the install no longer counts as linked.
                    PlayerUuid = "";
                    yield return new YieldError<ApiError>(
                        new ApiError() { Status = 0, Error = url + " returned " + json.Type + " but was expecting " + JSONValueType.Object, ErrorCode = 0, ServerError = true }
                        );
                }
            }
            else
            {
                PlayerUuid = "";
                yield return new YieldError<ApiError>(request.Error);
            }
        }

        /// <summary>
        /// While a creation is pending, later calls get that same request back, which runs with the
        /// first call's token, name and password.
        /// </summary>
        private CloudRequest<ApiError> CreatePlayer(IAccessToken installAccessToken, string username, string password)
        {
            if (_creatingPlayerLock == null)
            {
                _creatingPlayerLock = new CloudRequest<ApiError>(CoCreatePlayerName(installAccessToken, username, password));
            }
            return _creatingPlayerLock;
        }

        private IEnumerator CoCreatePlayerName(IAccessToken installAccessToken, string username, string password)
        {
            string url = string.Format(AccountsCall, _serverUrl, installAccessToken.Token);
            // Email is sent empty and the subscription flag false.
            JSONValue body = jsonPlayer(username, password, "", false);
            ApiRequest request = ApiRequest.Post(url, body, _buildVersion.ToString(), _quanoTroGameId);
            yield return request;
            if (request.Result != null)
            {
                JSONValue json = request.Result.Data;
                // Returns null when the data is not a JSON object, and that case is reported below
                // as a server error.
                PlayerNameData pnd = PlayerNameData.fromJson(json);
                if (pnd != null)
                {
                    PlayerUuid = pnd.AccountUuid;
                    PlayerName = pnd.Playername;
                    _creatingPlayerLock = null;
                }
                else
                {
                    _creatingPlayerLock = null;
                    yield return new YieldError<ApiError>(
                        new ApiError() { Status = 0, Error = url + " returned " + json.Type + " but was expecting " + JSONValueType.Object, ErrorCode = 0, ServerError = true }
                        );
                }
            }
            else
            {
                _creatingPlayerLock = null;
                yield return new YieldError<ApiError>(request.Error);
            }
        }
        #endregion
        #region Json-construction helpers
        private JSONValue jsonInstall()
        {
            return new JSONValue(new JSONObject {
                    { "gameId", new JSONValue(_quanoTroGameId) },
                    { "deviceVendorId", new JSONValue(this.DeviceVendorId) },
                    { "deviceInfo", jsonDeviceInfo() }
                }
            );
        }

        private JSONValue jsonPlayer(string username, string password, string email, bool aweber)
        {
            return new JSONValue(new JSONObject {
                    { "username", new JSONValue(username) },
                    { "email", new JSONValue(email) },
                    { "password", new JSONValue(password) },
                    { "aweberSubscription", new JSONValue(aweber) }
                }
            );
        }

        private JSONValue jsonDeviceInfo()
        {
            return new JSONValue(new JSONObject {
                    { "devicePlatform", new JSONValue(Application.platform.ToString()) },
                    { "deviceHardware", new JSONValue(SystemInfo.deviceModel) },
                    { "deviceOs", new JSONValue(SystemInfo.operatingSystem) },
                    { "deviceType", new JSONValue(SystemInfo.deviceType.ToString()) }
                }
            );
        }
        #endregion
        #endregion
        #region Other private methods
        /// <summary>
        /// When a different token replaces a cached one, the old one is invalidated first; if the
        /// token strings match, the entry is just overwritten.
        /// </summary>
        private void UpdateAccessTokenCache(string resource, AccessToken newToken)
        {
            if (_playerAccessTokens.ContainsKey(resource) && newToken.Token != _playerAccessTokens[resource].Token)
            {
                _playerAccessTokens[resource].Invalidate();
            }
            _playerAccessTokens[resource] = newToken;
        }
        #endregion
    }

    /// <summary>
    /// Account fields read from the create-account response.
    /// </summary>
    public class PlayerNameData
    {
        public string Email { get; set; }
        public string Playername { get; set; }
        public string AccountUuid { get; set; }
        public bool AweberSubscription { get; set; }
        public string Role { get; set; }

        public static PlayerNameData fromJson(JSONValue json)
        {
            // The account UUID comes from the "sauId" field and the name from "username".
            if (json.Type == JSONValueType.Object)
            {
                JSONObject jo = json.Obj;
                return new PlayerNameData() { AccountUuid = JSONParse.StringField(jo, "sauId"), Playername = JSONParse.StringField(jo, "username"), Email = JSONParse.StringField(jo, "email"), AweberSubscription = JSONParse.BoolField(jo, "aweberSubscription"), Role = JSONParse.StringField(jo, "role", "player") };
            }
            // Anything other than a JSON object gives null.
            return null;
        }

    }
}
