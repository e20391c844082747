/*
 * Keeps a local cache of leaderboard pages, global and per country, filled from a web API and read
 * back as merged boards for the top list and for the pages around the player's own rank. Every
 * cached value (pages, the player's page numbers and ranks, and the obsolete token fields) lives
 * in one dictionary from game-lifecycle storage under StorageKey, which all properties read and
 * write. Posting a score through UpdateScore stores the player's rank pages; UpdateLeaderboards
 * and StartLeaderboardSync then fetch the top pages plus those local pages, and the Get methods
 * only read the cache. LeaderboardEntry is the stored row type that each fetched record becomes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Storage;
using IXBERO.Cloud.Crypto;
using System.Text;
using IXBERO.Cloud;
using IXBERO.Cloud.Boomlagoon.JSON;

namespace IXBERO.Cloud {
	/// <summary>
	/// All network work runs as coroutines started through CloudRequestRunner; the public getters
	/// never wait on the network and return whatever the last fetches left in storage.
	/// </summary>
	public class LeaderboardController : ILeaderboardController {

    	[System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames for all login features.")]
        public event Action LoginLostEvent;

        /// <summary>
        /// Checks for subscribers first, since invoking an event with none attached would throw.
        /// </summary>
        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames for all login features.")]
		private void FireLoginLostEvent () {
			if (LoginLostEvent != null)
				LoginLostEvent ();
        }

        // -- Storage -- //

        public const string StorageKey =                    "leaderboardController";
        [System.Obsolete]
        public const string RefreshTokenKey =               "refreshToken2";
        [System.Obsolete]
        public const string InstallUuidKey =                "installUuid";
        [System.Obsolete]
        public const string AccessTokenKey =                "accessToken";
        [System.Obsolete]
        public const string ScopeKey =                      "oauthScope";

        /// <summary>
        /// Key under which the global page cache is stored; cached pages are kept per page number,
        /// written as a string.
        /// </summary>
        public const string LeaderboardsKey =               "leaderboardpages1";
        public const string LeaderboardPageKey =            "LeaderboardPage1";
        public const string GobalRankKey =                  "GobalRank";
        public const string CountryRankKey =                "CountryRank";

        public const string CountryBoardsCacheKey =         "CountryBoardsCache1";
        public const string CountryPageKey =                "CountryPage1";

        public const string VotesResetAtKey =               "VotesResetAt";
        public const string VotesLeftKey =                  "VotesLeft";

        /// <summary>
        /// Format arguments are server URL, board name, game id and page; the country form adds the
        /// country code before the page.
        /// </summary>
        private const string GetLeaderboardsCall =          "{0}/leaderboards/{1}/{2}/{3}";
        private const string GetCountryLeaderboardsCall =   "{0}/leaderboards/{1}/{2}/{3}/{4}";
        private const string StoreLeaderboardsCall =        "{0}/leaderboards/records?access_token={1}";
        private const string VoteCall =                     "{0}/leaderboards/vote/{1}?access_token={2}&voteUp={3}";

        private string _quanoTroGameId =    "YOUR_GAME_ID";

        private string _serverUrl;
        private string _loginUrl;
        private IPlayernameController _playernames;

        /// <summary>
        /// Number of entries the fetched pages are assumed to hold; used to size each cached
        /// Leaderboard and to derive how many pages make up the top list.
        /// </summary>
        private int _pageSize =             20;
        private int _leaderboardTopSize =   100;
        private string _boardName =         "boards";
        private string _countryCode =       "xx";

        private int _buildVersion =         0;
        /// <summary>
        /// Seconds periodicUpdate waits between rounds of fetches; taken from
        /// syncLeaderboardsEverySeconds in the constructor.
        /// </summary>
        private int _refreshCacheEvery =    0;
        
        // -- Local Storage -- //

        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames, and shouldn't need Refreshtokens")]
        private string RefreshToken {
            // Reading writes an empty string into storage when the key is absent, so even a read
            // creates the entry.
            get {
                if (!storage.ContainsKey (RefreshTokenKey)) {
                    storage[RefreshTokenKey] = "";
                }
                return (string)storage[RefreshTokenKey];
            }
            set { storage[RefreshTokenKey] = value; }
        }

        [System.Obsolete]
        private string InstallUuid {
            // Same pattern as RefreshToken: a missing key is created empty on first read.
            get {
                if (!storage.ContainsKey (InstallUuidKey)) {
                    storage[InstallUuidKey] = "";
                }
                return (string)storage [InstallUuidKey];
            }
            set { storage[InstallUuidKey] = value; }
        }

        [System.Obsolete]
        private string Scope {
            get {
                if (!storage.ContainsKey (ScopeKey)) {
                    storage[ScopeKey] = "";
                }
                return (string)storage [ScopeKey];
            }
            set { storage [ScopeKey] = value; }
        }


        // -- Global Related -- //
        
        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames for all login features.")]
		public bool IsLoggedIn { get { return !string.IsNullOrEmpty (RefreshToken); } }
        /// <summary>
        /// A rank of -1 means no rank is stored, so the player counts as in the top only with a
        /// stored rank from 0 up to _leaderboardTopSize; with a top size of 100, rank 100 is in and
        /// 101 is out.
        /// </summary>
        public bool InCountryTop { get { return CountryRank >= 0 && CountryRank <= _leaderboardTopSize; } }
        public bool InGlobalTop { get { return GlobalRank >= 0 && GlobalRank <= _leaderboardTopSize; } }

        /// <summary>
        /// Ranks come from the last successful score post; -1 when none has been stored yet. The
        /// country rank follows the same rule.
        /// </summary>
        public int GlobalRank { get { return storage.ContainsKey (GobalRankKey) ? (int) storage [GobalRankKey] : -1; } private set { storage[GobalRankKey] = value; } }
        public int CountryRank { get { return storage.ContainsKey (CountryRankKey) ? (int) storage [CountryRankKey] : -1; } private set { storage[CountryRankKey] = value; } }

        private class Leaderboards : StorableDictionary<Leaderboard> { }
        /// <summary>
        /// Looked up again on every access, so all properties share one dictionary and their values
        /// persist with the game storage rather than in fields.
        /// </summary>
        private Dictionary<string, object> storage { get { return Storage.Storage.Get (StorageLifecycle.Game).GetDictionary (StorageKey); } }
        /// <summary>
        /// A missing entry, or one holding another type, is replaced with a new empty Leaderboards,
        /// so callers always get a usable cache.
        /// </summary>
        private Leaderboards GlobalBoardsCache {
            get {
                if (!storage.ContainsKey (LeaderboardsKey) || !(storage[LeaderboardsKey] is Leaderboards)) {
                    storage[LeaderboardsKey] = new Leaderboards ();
                }

                return (Leaderboards) storage [LeaderboardsKey];
            }

            set { storage[LeaderboardsKey] = value; }
        }

        /// <summary>
        /// The global page number holding the player's record, as returned by the last score post;
        /// -1 means unknown and stops GlobalLocalPages from adding any page.
        /// </summary>
        private int Page { get { return storage.ContainsKey (LeaderboardPageKey) ? (int)storage [LeaderboardPageKey] : -1; } set { storage[LeaderboardPageKey] = value; } }


        // -- Local Storage Related -- //
        
        private IAccessToken _accessToken = new AccessToken();

        /// <summary>
        /// True only when a token object exists, has not expired and carries a non-empty token
        /// string; any other case makes the request coroutines log in first.
        /// </summary>
        private bool HasAccessToken { get { return _accessToken != null && !_accessToken.HasExpired && !String.IsNullOrEmpty (_accessToken.Token); } }
        /// <summary>
        /// Ceiling division of top size by page size: with 100 and 20 it is (100 + 19) / 20 = 5
        /// pages, and with 101 and 20 it is 120 / 20 = 6.
        /// </summary>
        private int LeaderboardTopPages { get { return (_leaderboardTopSize + _pageSize - 1) / _pageSize; } }

        [System.Obsolete("Currently not used.")]
        public DateTime VotesResetAt { get { return storage.ContainsKey (VotesResetAtKey) ? (DateTime)storage [VotesResetAtKey] : DateTime.UtcNow; } private set { storage[VotesResetAtKey] = value; } }

        [System.Obsolete("Currently not used.")]
        public int VotesLeft { get { return storage.ContainsKey (VotesLeftKey) ? (int)storage [VotesLeftKey] : -1; } private set { storage[VotesLeftKey] = value; } }


        // -- Country Related -- //

        private Leaderboards CountryBoardsCache {
            // Same repair rule as GlobalBoardsCache, applied to the per-country pages.
            get {
                if (!storage.ContainsKey (CountryBoardsCacheKey) || !(storage[CountryBoardsCacheKey] is Leaderboards)) {
                    storage[CountryBoardsCacheKey] = new Leaderboards ();
                }

                return (Leaderboards) storage [CountryBoardsCacheKey];
            }

            set { storage[CountryBoardsCacheKey] = value; }
        }

        /// <summary>
        /// The country page holding the player's record; -1 leaves CountryLocalPages empty.
        /// </summary>
        private int CountryPage { get { return storage.ContainsKey (CountryPageKey) ? (int)storage [CountryPageKey] : -1; } set { storage[CountryPageKey] = value; } }


        // -- Constructor -- //

		public LeaderboardController (IPlayernameController playernames, string boardName, string countryCode, int leaderboardTopSize, int syncLeaderboardsEverySeconds, string quanoTroGameId, int buildVersion) {
			// The arguments are only stored here; no request is made and no sync starts until the
			// public update methods are called.
			_leaderboardTopSize = leaderboardTopSize;
            _refreshCacheEvery = syncLeaderboardsEverySeconds;
            _quanoTroGameId = quanoTroGameId;
            _buildVersion = buildVersion;

            _boardName = boardName;
            _countryCode = countryCode;

            _playernames = playernames;

            // Both URLs are fixed here; the login URL is used only by the obsolete password login.
            _serverUrl = "https://leaderboards.example";
			_loginUrl = "https://usernames.example/login/leaderboards";
        }


        // -- ILeaderboardController -- //

        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames to get access tokens.")]
        public CloudRequest<LeaderboardErrors?> Login(string username, string password, string installUuid) {
            // Wraps the password-login coroutine so the caller can wait on it and read its error.
            return new CloudRequest<LeaderboardErrors?>(CoLogin(username, password, installUuid));
        }

        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames to get access tokens.")]
		public void LogOut () {
            // Clears the token and stored credentials and sets both player page numbers to -1, so
            // later syncs fetch only the top pages.
            _accessToken = new AccessToken ();
            RefreshToken = "";
            InstallUuid = "";
            Scope = "";
            Page = -1;
            CountryPage = -1;
		}

		/// <summary>
		/// Returns an empty board when the player is not logged in or already ranks in the top
		/// list, since the top board already shows them.
		/// </summary>
		public Leaderboard GetGlobalLocal () {
            if (_playernames.IsPlayerLoggedIn && !InGlobalTop) {
                // Three pages' worth of entries, matching the three pages around the player that
                // GlobalLocalPages picks; with a page size of 20 that is 60.
                return CollectAndCreateBoard (_pageSize * 3, GlobalBoardsCache, GlobalLocalPages ());
	        }
            return new Leaderboard ();
		}

		public Leaderboard GetCountryLocal () {
	        // Gated on the player's login, as the global view: both read only the cache.
	        if (_playernames.IsPlayerLoggedIn && !InCountryTop) {
                // Uses the country cache with the same three-page limit as the global view.
                return CollectAndCreateBoard (_pageSize * 3, CountryBoardsCache, CountryLocalPages ());
	        }
            return new Leaderboard ();
		}

		/// <summary>
		/// Not gated on login: merges cached pages 1 to LeaderboardTopPages and cuts the result to
		/// the top size.
		/// </summary>
		public Leaderboard GetGlobalTop () {
            return CollectAndCreateBoard (_leaderboardTopSize, GlobalBoardsCache, TopPages());
		}

		/// <summary>
		/// Uses the same page numbers as the global top, read from the country cache.
		/// </summary>
		public Leaderboard GetCountryTop () {
            return CollectAndCreateBoard (_leaderboardTopSize, CountryBoardsCache, TopPages ());
		}

		/// <summary>
		/// Fetches one page after another; the returned instruction lets a caller wait until all of
		/// them have finished.
		/// </summary>
		public CustomYieldInstruction UpdateLeaderboards () {
            return CloudRequestRunner.StartCoroutine (CoUpdateLeaderboards ());
		}

		/// <summary>
		/// Starts a loop that never ends on its own, so each call adds another repeating sync.
		/// </summary>
		public void StartLeaderboardSync () {
            CloudRequestRunner.StartCoroutine (periodicUpdate ());
        }

        /// <summary>
        /// Posting the score also stores the player's page numbers and ranks, which later decide
        /// which local pages get fetched.
        /// </summary>
        public CustomYieldInstruction UpdateScore (IScoreRecord record) {
            return CloudRequestRunner.StartCoroutine (CoUpdateLeaderboardScore (record));
        }

        /// <summary>
        /// Builds the string to sign by appending the four scores as decimal text, then country
        /// code, game UUID, sagid and a fixed suffix, with no separators; scores of 10, 0, 0 and 0
        /// start the string with "10000".
        /// </summary>
        public string SignRecord (IScoreRecord record, string leaderboardSecret) {
            // concatenate
            var str = record.PrimaryScore.ToString () + 
                      record.SecondaryScore.ToString () +
                      record.TertiaryScore.ToString () + 
                      record.QuaternaryScore.ToString () +
                      record.CountryCode +
                      record.GameUuid +
                      record.Sagid +
                      "2"; //CONSTANT

            // Returns the Base64 text of the keyed hash made by CreateToken.
            return CreateToken (str, leaderboardSecret);
        }


        // -- Leaderboard Controller only -- //

        [System.Obsolete("Currently not used.")]
        public CloudRequest<LeaderboardErrors?> Vote(string installUuid, bool upVote) {
            // Wraps CoVote so callers can wait for it and read any error.
            return new CloudRequest<LeaderboardErrors?>(CoVote(installUuid, upVote));
        }

        [System.Obsolete("Currently not used.")]
        public System.Collections.IEnumerator CoVote (string installUuid, bool upVote) {
            // Gets a token through the player-name controller before building the URL, which needs
            // it.
            if (!HasAccessToken) {
                CloudRequest<LeaderboardErrors?> loginRequest = Login();
                yield return loginRequest;
                if (loginRequest.Error != null) {
                    yield return new YieldError<LeaderboardErrors?>(loginRequest.Error );
                }
            }
            // The URL takes the install UUID from the player-name controller, while the body
            // carries the installUuid argument.
            var url = String.Format (VoteCall, _serverUrl, _playernames.InstallUuid, _accessToken.Token, upVote ? "true" : "false");
          
            // make post content
            var payload = new JSONObject ();
            payload.Add (InstallUuidKey, installUuid);

			ApiRequest request = ApiRequest.Post (url, payload, _buildVersion.ToString (), _quanoTroGameId);
			yield return request;
	            
            // A successful response is only logged; the votes-left values in storage are not
            // updated here.
            if (request.Result != null) {
                JSONValue data = request.Result.Data;
                Debug.LogWarning ("TODO: save votes left: " + data.ToString ());
			} else if (request.Error != null) { 
                // A status of 0 is treated as no connection and reported as NoInternet; any other
                // status becomes GeneralError.
                if (request.Error.Status == 0) {
		            Debug.Log ("Failed to update leaderboard record. Message:" + request.Error.Error);
                    yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.NoInternet);
                } else {
	                Debug.LogError ("Post record (" + request.Error.Status + "): " + request.Error.Error);
                    yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.GeneralError);
                }
			}
        }

	// -- private -- //

        // simple utility for less parameters being passed around when we always have the same ones
        private CloudRequest<LeaderboardErrors?> Login () {
            // Runs the token-fetch coroutine inside a CloudRequest so callers can wait on it and
            // check Error.
            return new CloudRequest<LeaderboardErrors?>(CoLogin());
        }

        // spark account authentication for leaderboards and island access token
        private System.Collections.IEnumerator CoLogin () {
            // Nothing is requested while the current token is still valid.
            if (!HasAccessToken) {
                // The token is asked for with the "leaderboards" scope through the player-name
                // controller.
                CloudRequest<IAccessToken, PlayernameErrors?> login = _playernames.RequestPlayerAccessToken ("leaderboards");
                yield return login;

                if (login.Result != null) {
                    _accessToken = login.Result;
                    // The received token is checked with the same rule as before; an empty or
                    // expired one is reported as GeneralError.
                    if (!HasAccessToken) {
                       Debug.LogError ("Leaderboards received invalid access token from _playernames.");
                       yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.GeneralError);
                    }
                }
                else switch (login.Error.Value) {
                // Only a missing connection keeps its own error kind; every other player-name
                // error becomes GeneralError.
                case PlayernameErrors.NoInternet:
                    yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.NoInternet);
                    break;
                default:
                    yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.GeneralError);
                    break;
                }
            }
        }


        [System.Obsolete("No longer needed! Leaderboard Controller now uses IPlayernames for all login features.")]
        private System.Collections.IEnumerator CoLogin (string username, string password, string installUuid) {
            // Skipped entirely while a valid token is held.
            if (!HasAccessToken) {
                // The scope ties the token to the install, for example "read-write:" followed by
                // the install UUID.
                var scope = "read-write:" + installUuid;
                var request = OAuthRequest.LoginPassword (_loginUrl, username, password, scope);
                yield return request;

                if (request.Result != null) {
                    _accessToken = request.Result.AccessToken;
                    RefreshToken = request.Result.RefreshToken;
                    InstallUuid = installUuid;
                    Scope = request.Result.Scope;
                } else {
                    // A failed login always drops the token; stored credentials are kept on a
                    // connection failure and cleared on any other failure.
                    _accessToken = new AccessToken ();
                    if (request.Error.NoInternet) {
                        yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.NoInternet);
                    }
                    else {
                        RefreshToken = "";
                        InstallUuid = "";
                        Scope = "";

                        yield return new YieldError<LeaderboardErrors?>(LeaderboardErrors.GeneralError);
                    }
                }
            }
        }

        // coroutine function
		private System.Collections.IEnumerator CoFetchLeaderboard(string boardName, int page) {
			// Fills in the page URL; page 3 of board "boards" ends in "/boards/<game id>/3".
			var url = String.Format (GetLeaderboardsCall, _serverUrl, boardName, _quanoTroGameId, page);
	        ApiRequest request = ApiRequest.Get (url, _buildVersion.ToString (), _quanoTroGameId);
			yield return request;
			
            if (request.Result != null) {
                var data = request.Result.Data;
                var records = parseRecords (data);
                if (records.Count > 0) {
                    // The first record's rank becomes the page's FirstRank, which
                    // CollectAndCreateBoard uses to pick the lowest rank across pages.
                    var firstRank = records[0].Rank;
                    var entries = new List<LeaderboardEntry> ();
                    foreach (var record in records) {
                        entries.Add (new LeaderboardEntry (record.Sagid, record.Username, record.PrimaryScore, record.SecondaryScore, record.TertiaryScore, record.QuaternaryScore, record.Votes, record.IslandReady));
                    }

                    // Stored under the page number as a string, for example "3", replacing
                    // whatever was cached for that page.
                    GlobalBoardsCache[page.ToString()] = new Leaderboard (_pageSize, firstRank, entries);
                } else {
                    // An empty response still overwrites the page with an empty board, which
                    // CollectAndCreateBoard then skips.
                    GlobalBoardsCache[page.ToString()] = new Leaderboard ();
                }
			} else if (request.Error.NoInternet) {
	            // On a failed request the cached page is left untouched, so the last good copy
	            // remains readable.
	            Debug.Log ("Failed to update leaderboards. (No internet) Message:" + request.Error.Error);
            } else {
				Debug.LogError ("Get leaderboard (" + request.Error.Status + "): " + request.Error.Error);
			}
		}

        // fetchCountryLeaderboard function (coroutine function)
		private System.Collections.IEnumerator CoFetchCountryLeaderboard (string boardName, int page, string countryCode) {
			var url = String.Format (GetCountryLeaderboardsCall, _serverUrl, boardName, _quanoTroGameId, countryCode, page);
	        ApiRequest request = ApiRequest.Get (url, _buildVersion.ToString (), _quanoTroGameId);
			yield return request;
			
            if (request.Result != null) {
                var data = request.Result.Data;
                var records = parseRecords (data);
                if (records.Count > 0) {
                    // Country pages take their first rank from CountryRank instead of the global
                    // Rank.
                    var firstRank = records[0].CountryRank;
                    var entries = new List<LeaderboardEntry> ();
                    foreach (var record in records) {
                        entries.Add (new LeaderboardEntry (record.Sagid, record.Username, record.PrimaryScore, record.SecondaryScore, record.TertiaryScore, record.QuaternaryScore, record.Votes, record.IslandReady));
                    }

                    CountryBoardsCache[page.ToString()] = new Leaderboard (_pageSize, firstRank, entries);
                } else {
                    CountryBoardsCache[page.ToString()] = new Leaderboard ();
                }
			} else if (request.Error.Status == 0) {
	            Debug.Log ("Failed to update leaderboards. (No internet) Message:" + request.Error.Error);
            } else {
				Debug.LogError ("Get leaderboard (" + request.Error.Status + "): " + request.Error.Error);
			}
        }
    
        // function
        private CustomYieldInstruction FetchLeaderboard(string boardName, int page) {
            // Starts the fetch and returns an instruction a caller may wait on; periodicUpdate
            // ignores it and CoUpdateLeaderboards waits on it.
            return CloudRequestRunner.StartCoroutine (CoFetchLeaderboard (boardName, page));
		}

        // function
        private CustomYieldInstruction FetchCountryLeaderboard (string boardName, int page, string countryCode) {
            return CloudRequestRunner.StartCoroutine (CoFetchCountryLeaderboard (boardName, page, countryCode));
        }

        // coroutine function
        private System.Collections.IEnumerator CoUpdateLeaderboardScore (IScoreRecord record) {
            // Logs in only when the current token is missing or expired; if that fails, the score
            // is not posted and the coroutine ends.
            if (!HasAccessToken) {
                CloudRequest<LeaderboardErrors?> loginRequest = Login();
                yield return loginRequest;
                if (loginRequest.Error != null) {
                    Debug.LogError ("Failed to update leaderboards: " + loginRequest.Error);
                    yield break;
                }
            }

            // The token goes into the query string of the records URL.
            var url = string.Format (StoreLeaderboardsCall, _serverUrl, _accessToken.Token);

            // make post content
            var payload = new JSONValue ( new JSONObject {
                {"username", new JSONValue (record.Username)},
                {"sauid", new JSONValue (record.Sauid)},
                {"sagid", new JSONValue (record.Sagid)},
                {"gameUuid", new JSONValue (record.GameUuid)},
                {"countryCode", new JSONValue (record.CountryCode)},
                {"signature", new JSONValue (record.Signature)},
                {"data", new JSONValue (record.Data)},
                {"primaryScore", new JSONValue (record.PrimaryScore)},
                {"secondaryScore", new JSONValue (record.SecondaryScore)},
                {"tertiaryScore", new JSONValue (record.TertiaryScore)},
                {"quaternaryScore", new JSONValue (record.QuaternaryScore)},
                {"isCheater",new JSONValue ( record.IsCheater) },
                {"islandReady",new JSONValue ( record.IslandReady)},
            });
            
			ApiRequest request = ApiRequest.Post (url, payload, _buildVersion.ToString (), _quanoTroGameId);
			yield return request;

            if (request.Result != null) {
                // The server's reply is parsed as a score record; its page numbers and ranks
                // replace the stored ones, which steer the local views and syncs.
                var jsonRecord = ScoreRecord.fromJson (request.Result.Data);
                Page = jsonRecord.RankPage;
                CountryPage = jsonRecord.CountryRankPage;
                GlobalRank = jsonRecord.Rank;
                CountryRank = jsonRecord.CountryRank;
                
			} else if (request.Error != null) { 
                // Failures are only logged and the stored ranks keep their earlier values; a
                // status of 0 is logged as a plain message, others as errors.
                if (request.Error.Status == 0)
		            Debug.Log ("Failed to update leaderboard record. Message:" + request.Error.Error);
                else 
	                Debug.LogError ("Post record (" + request.Error.Status + "): " + request.Error.Error);
			}
        }

        /// <summary>
        /// Merges the cached pages in the set, skipping those not cached or empty, and cuts the
        /// result to size entries. The board's first rank is the lowest FirstRank among those pages.
        /// If there are none, it stays int.MaxValue and the entry list is empty.
        /// </summary>
        private Leaderboard CollectAndCreateBoard (int size, Leaderboards fromCache, HashSet<int> pages) {
            // Entries are appended page by page in the order the set enumerates them, and each
            // page's records in stored order.
            var allEntries = new List<LeaderboardEntry> ();
            // Stays int.MaxValue when no listed page is cached with entries.
            int top = int.MaxValue;

            foreach (var page in pages) {
                if (fromCache.ContainsKey (page.ToString ()) && fromCache[page.ToString ()].Count > 0) {
                    top = Math.Min (top, fromCache[page.ToString ()].FirstRank);
		            foreach (var entry in fromCache[page.ToString ()].Records) {
                        allEntries.Add (entry);
                    }
                }
            }

            // Keeps only the first size entries; with size 60 and four full pages of 20, the last
            // 20 entries are dropped.
            if (allEntries.Count > size)
                allEntries = allEntries.GetRange (0, size);

            return new Leaderboard (size, top, allEntries);
        }

		private string CreateToken (string message, string secret) {
			// A null secret becomes an empty key instead of failing when the bytes are taken.
			secret = secret ?? "";
			// ASCII encoding turns any non-ASCII character in the key or message into '?', so such
			// text signs the same as its '?' form.
			var encoding = new System.Text.ASCIIEncoding ();
			byte[] keyByte = encoding.GetBytes (secret);
			byte[] messageBytes = encoding.GetBytes (message);
			HmacSha256 hmacsha256 = new HmacSha256 (keyByte);

			byte[] hashmessage = hmacsha256.ComputeHash (messageBytes);

			return Convert.ToBase64String (hashmessage);
		}

        /// <summary>
        /// Turns each element of the response array into a ScoreRecord, keeping the server's order;
        /// a non-array value is logged as an error.
        /// </summary>
        private List<ScoreRecord> parseRecords (JSONValue json) {
            if (json.Type != JSONValueType.Array)
                Debug.LogError ("Exprected leaderboards json to be an array. But got " + (json.Type.ToString ()));

            JSONArray array = json.Array;
            var res = new List<ScoreRecord> ();
            foreach (JSONValue row in array) {
                var record = ScoreRecord.fromJson (row);
                res.Add (record);
            }

            return res;
        }
        
        // coroutine function
        private System.Collections.IEnumerator periodicUpdate() {
            // Each round builds fresh page sets, so a changed player page is picked up on the next
            // pass.
            while (true) {
                var globalPages = TopPages();
                // Called twice so the two page sets are separate objects; the local pages for each
                // board are added to its own set.
                var countryPages = TopPages();
                
                globalPages.UnionWith (GlobalLocalPages());
                countryPages.UnionWith (CountryLocalPages());

                foreach (int page in globalPages) {
                    // The fetches are started without waiting, so all pages of a round are
                    // requested at once and finish in any order.
                    FetchLeaderboard(_boardName, page);
                }

                foreach (int page in countryPages) {
                    FetchCountryLeaderboard(_boardName, page, _countryCode);
                }

                // Waits _refreshCacheEvery seconds before the next round; with 0 it waits about
                // one frame.
                yield return new WaitForSeconds(_refreshCacheEvery);
            }
        }

        // coroutine function
        private System.Collections.IEnumerator CoUpdateLeaderboards () {
            // Uses the same page selection as periodicUpdate, but runs only once.
            var globalPages = TopPages();
            var countryPages = TopPages();

            globalPages.UnionWith (GlobalLocalPages());
            countryPages.UnionWith (CountryLocalPages());

            foreach (int page in globalPages) {
                // Each fetch is awaited before the next starts, so requests run one at a time and
                // the coroutine ends after the last country page.
                yield return FetchLeaderboard(_boardName, page);
            }
            foreach (int page in countryPages) {
                yield return FetchCountryLeaderboard(_boardName, page, _countryCode);
            }
        }

        /// <summary>
        /// Pages are numbered from 1; with five top pages the set is {1, 2, 3, 4, 5}.
        /// </summary>
        private HashSet<int> TopPages() {
            var maxPage = LeaderboardTopPages;
            var res = new HashSet<int> ();
            for (int page = 1; page <= maxPage; page++) {
                res.Add(page);
            }
            return res;
        }

        private HashSet<int> CountryLocalPages() {
            var res = new HashSet<int> ();
            // Nothing is added while the country page is unknown or the player already ranks in
            // the country top.
            if (CountryPage == -1 || InCountryTop)
                return res;

            // The pages before, on and after the player's page; page 7 gives {6, 7, 8}, and page 1
            // gives {0, 1, 2}.
            res.Add (CountryPage - 1);
            res.Add (CountryPage);
            res.Add (CountryPage + 1);

            return res;
        }

        private HashSet<int> GlobalLocalPages() {
            var res = new HashSet<int> ();
            // Same rule as CountryLocalPages, using the global page and global rank.
            if (Page == -1 || InGlobalTop)
                return res;

            res.Add (Page - 1);
            res.Add (Page);
            res.Add (Page + 1);

            return res;
        }
    }

/// <summary>
/// A board row that is built from a fetched record and stored in the page caches through IStorable.
/// </summary>
public class LeaderboardEntry : IStorable, ILeaderboardEntry {
	private const string UsernameKey = "Username";
	private const string PrimaryScoreKey = "PrimaryScore";
	private const string SecondaryScoreKey = "SecondaryScore";
	private const string TertiaryScoreKey = "TertiaryScore";
	private const string QuaternaryScoreKey = "QuaternaryScore";
	private const string SagidKey = "SagId";
	private const string VotesKey = "Votes";
	private const string IslandReadyKey = "IslandReady";

    /// <summary>
    /// Playername and InstallUuid only expose Username and Sagid under the interface's names.
    /// </summary>
    public string Playername { get { return Username; } }
    public string InstallUuid { get { return Sagid; } }
    public int Votes { get; set; }
    public bool IslandReady { get; set; }

	public string Username { get; set; }
	public string Sagid { get; set; }

	public int PrimaryScore { get; set; }
	public int SecondaryScore { get; set; }
	public int TertiaryScore { get; set; }
	public int QuaternaryScore { get; set; }

    [System.Obsolete("Use Leaderboard.GetRank(LeaderboardEntry myEntry)")]
	public int Rank { get; private set; }
	public void SetRank(int rank){Rank = rank;}

	/// <summary>
	/// Fills every stored field; the controller passes values from a parsed score record.
	/// </summary>
	public LeaderboardEntry (string sagid, string username, int primaryScore, int secondaryScore, int tertiaryScore, int quaternaryScore, int votes, bool islandReady) {
		Sagid = sagid;
		Username = username;
		PrimaryScore = primaryScore;
		SecondaryScore = secondaryScore;
		TertiaryScore = tertiaryScore;
		QuaternaryScore = quaternaryScore;
		Votes = votes;
		IslandReady = islandReady;
	}

	/// <summary>
	/// Leaves every field at its default so FromStorage can fill it.
	/// </summary>
	public LeaderboardEntry () {
	}

	/// <summary>
	/// Sets only the fields whose keys are present, so missing keys keep their defaults; a value of
	/// another type makes the cast throw.
	/// </summary>
	void IStorable.FromStorage (IDictionary<string, object> dict) {
		if (dict.ContainsKey (UsernameKey)) {
			Username = (string)dict [UsernameKey];
		}

		if (dict.ContainsKey (PrimaryScoreKey)) {
			PrimaryScore = (int)dict [PrimaryScoreKey];
		}

		if (dict.ContainsKey (SecondaryScoreKey)) {
			SecondaryScore = (int)dict [SecondaryScoreKey];
		}

		if (dict.ContainsKey (TertiaryScoreKey)) {
			TertiaryScore = (int)dict [TertiaryScoreKey];
		}

		if (dict.ContainsKey (QuaternaryScoreKey)) {
			QuaternaryScore = (int)dict [QuaternaryScoreKey];
		}

		if (dict.ContainsKey (SagidKey)) {
			Sagid = (string)dict [SagidKey];
		}

		if (dict.ContainsKey (VotesKey)) {
			Votes = (int)dict [VotesKey];
		}

		if (dict.ContainsKey (IslandReadyKey)) {
			IslandReady = (bool)dict [IslandReadyKey];
		}
	}

	/// <summary>
	/// Writes all eight stored fields under the same keys that FromStorage reads, so an entry
	/// round-trips through storage without Rank.
	/// </summary>
	IDictionary<string, object> IStorable.ToStorage () {
		return new Dictionary<string, object> () { 
			{ UsernameKey,  Username},
			{ PrimaryScoreKey, PrimaryScore},
			{ SecondaryScoreKey, SecondaryScore},
			{ TertiaryScoreKey, TertiaryScore},
			{ QuaternaryScoreKey, QuaternaryScore},
			{ SagidKey, Sagid},
			{ VotesKey,Votes},
			{ IslandReadyKey, IslandReady},
		};
	}
}
}
