/*
 * Sends, fetches, marks and updates player messages over the cloud service's HTTP API. Each public
 * method hands a private coroutine to a CloudRequest. Every coroutine first checks the shared
 * _playerAccessToken and, when it has expired, asks the IPlayernameController for a new one under
 * the "messages" resource and keeps it for later calls. The coroutine then formats an endpoint
 * with the server URL, the player and install uuids and the token, and runs an ApiRequest. It maps
 * the outcome to a YieldResult or to MessageErrors values yielded as YieldError, decoding replies
 * with Json.Decode into ReceivedMessage objects.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Cloud.Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.Networking;

namespace IXBERO.Cloud
{
	/**
	 * An implementation of the IMessageController
	 * 
	 * This controller uses the IPlayernameController to obtain access tokens
	 * and sends, receives and updates json messages between players on the Cloud service.
	 */
	public class MessageController : IMessageController
	{
		/// <summary>
		/// Resource name passed to RequestPlayerAccessToken, so every token fetched here is
		/// requested for the message calls.
		/// </summary>
		private const string MessageResourceName = "messages";
		/// <summary>
		/// Endpoint templates filled by string.Format; in each one the access token is the last
		/// argument, e.g. SendMessageCall takes only the server URL and the token.
		/// </summary>
		private const string AccountInboxCall =     "{0}/messages/inbox/{1}/player/{2}?access_token={3}";
		private const string MarkAsReadCall =       "{0}/messages/read/{1}/player/{2}?access_token={3}";
		private const string SendMessageCall =      "{0}/messages/send?access_token={1}";
		/// <summary>
		/// UpdateMessageCall and GetMessageCall share one path; CoUpdateMessage sends it as a POST
		/// with a body, CoGetMessage as a GET.
		/// </summary>
		private const string UpdateMessageCall =    "{0}/messages/player/{1}/install/{2}/message/{3}?access_token={4}";
		private const string GetMessageCall =       "{0}/messages/player/{1}/install/{2}/message/{3}?access_token={4}";
		private const string AccountInboxCallWithTag = "{0}/messages/inbox/{1}/player/{2}/tag/{3}?access_token={4}";

		/// <summary>
		/// Source of access tokens and of the PlayerUuid and InstallUuid placed in the endpoints
		/// and bodies.
		/// </summary>
		private IPlayernameController _playernames;

		private string _quanoTroGameId;
		private string _buildVersion;
		/// <summary>
		/// Token cache shared by all coroutines; it starts with an empty token, which HasExpired
		/// always reports as expired, so the first call of any kind fetches a token.
		/// </summary>
		private IAccessToken _playerAccessToken = new AccessToken();
		private const string ServerUrl = "https://messages.example";

		/**
		 * Constructor for the implementation of the IMessageController
		 * 
		 * @param playernames            The IPlayernameController that is related to this controller. It manages the production and validation of access tokens. 
		 * @param quanoTroGameId         The game uuid
		 * @param buildVersion           the version of the app
		 */
		public MessageController(IPlayernameController playernames, string quanoTroGameId, int buildVersion)
		{
			_playernames = playernames;
			_quanoTroGameId = quanoTroGameId;
			// Kept as text because it is passed as a string to every ApiRequest.
			_buildVersion = buildVersion.ToString();
		}

		/**
		* Gets the messages send to the player in inbox
		* 
		* @returns  List of received messages or an error if json could not be read
		*/
		public CloudRequest<List<IReceivedMessage>, MessageErrors?> Inbox()
		{
			return new CloudRequest<List<IReceivedMessage>, MessageErrors?>(CoAccountInbox());
		}

		/// <summary>
		/// Limits the inbox to messages tagged with messageType; a null or empty type gives the
		/// same request as Inbox().
		/// </summary>
		public CloudRequest<List<IReceivedMessage>, MessageErrors?> Inbox(string messageType)
		{
			return new CloudRequest<List<IReceivedMessage>, MessageErrors?>(CoAccountInbox(messageType));
		}

		public CloudRequest<MessageErrors?> MarkAsRead(IReceivedMessage message)
		{
			return new CloudRequest<MessageErrors?>(CoMarkAsRead(message));
		}

		public CloudRequest<MessageErrors?> SendMessage(Message message)
		{
			return new CloudRequest<MessageErrors?>(CoSendMessage(message));
		}

		/// <summary>
		/// The message's Version travels with the new data, and a server error code of 807 comes
		/// back as ConcurrencyError.
		/// </summary>
		public CloudRequest<MessageErrors?> UpdateMessage(IReceivedMessage message, IDictionary<string, object> updatedData)
		{
			return new CloudRequest<MessageErrors?>(CoUpdateMessage(message, updatedData));
		}

		/// <summary>
		/// Fetches the server's current copy of a message, found by its MessageUuid.
		/// </summary>
		public CloudRequest<IReceivedMessage, MessageErrors?> GetMessage(IReceivedMessage message)
		{
			return new CloudRequest<IReceivedMessage, MessageErrors?>(CoGetMessage(message));
		}

		public List<IReceivedMessage> AccountMessages
		{
			get
			{
				Debug.LogWarning("TODO. MessageController.AccountMessages not yet done!");
				return new List<IReceivedMessage>();
			}

			private set
			{
			}
		}

		/// <summary>
		/// Refreshes the token if needed, checks that updatedData can be encoded as JSON, then
		/// posts version, data and a random hash; success yields nothing, and only failures yield a
		/// YieldError.
		/// </summary>
		private IEnumerator CoUpdateMessage(IReceivedMessage message, IDictionary<string, object> updatedData)
		{
			if (_playerAccessToken.HasExpired)
			{
				var getToken = _playernames.RequestPlayerAccessToken(MessageResourceName);
				// Yielding the token request pauses the coroutine until it finishes, so Result and
				// Error are read only after the call is complete.
				yield return getToken;

				if (getToken.Result != null)
				{
					_playerAccessToken = getToken.Result;
				}
				else
				{
					// Token failures map the same way in every coroutine: NoInternet stays
					// NoInternet, LostValidRefreshToken becomes PlayernamesNotLoggedIn, and any
					// other error becomes GeneralError.
					switch (getToken.Error.Value)
					{
						case PlayernameErrors.NoInternet:
							yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
							break;
						case PlayernameErrors.LostValidRefreshToken:
							yield return new YieldError<MessageErrors?>(MessageErrors.PlayernamesNotLoggedIn);
							break;
						default:
							yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
							break;
					}
				}
			}

			var endPoint = string.Format(UpdateMessageCall, ServerUrl, _playernames.PlayerUuid, _playernames.InstallUuid, message.MessageUuid, _playerAccessToken.Token);
			// A null result from Json.Encode is taken to mean the data cannot be sent as JSON.
			if (Json.Encode(updatedData) == null)
			{
				Debug.LogError("IMessageController.UpdateMessage was called with invalid json!");
				yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
			}

			// hash is eight letters or digits made fresh by randomChars on each call.
			var newBody = new Dictionary<string, object>
			{
				{"version", message.Version},
				{"data", updatedData},
				{"hash", randomChars()}
			};

			var request = ApiRequest.Post(endPoint, newBody, _buildVersion, _quanoTroGameId);

			yield return request;

			// Errors are tested in order: no connection, server-side failure, then the API's own
			// error code, where only 807 gets its own MessageErrors value.
			if (request.Error != null)
			{
				if (request.Error.NoInternet)
				{
					yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
				}
				else if (request.Error.ServerError)
				{
					Debug.LogError("Server error in MessageController: " + request.Error.Error);
					yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
				}
				else if (request.Error.ErrorCode == 807)
				{
					yield return new YieldError<MessageErrors?>(MessageErrors.ConcurrencyError);
				}
				else
				{
					Debug.LogWarning("Api call failed in FriendsController: " + request.Error.Error);
					yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
				}
			}
		}

		/// <summary>
		/// Unlike the other coroutines this one is public; on success it yields a YieldResult
		/// holding the decoded ReceivedMessage, and an undecodable body or one that FromJson
		/// rejects yields GeneralError.
		/// </summary>
		public IEnumerator CoGetMessage(IReceivedMessage message)
		{
			if (_playerAccessToken.HasExpired)
			{
				var getToken = _playernames.RequestPlayerAccessToken(MessageResourceName);
				yield return getToken;

				if (getToken.Result != null)
				{
					_playerAccessToken = getToken.Result;
				}
				else
				{
					switch (getToken.Error.Value)
					{
						case PlayernameErrors.NoInternet:
							yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
							break;
						case PlayernameErrors.LostValidRefreshToken:
							yield return new YieldError<MessageErrors?>(MessageErrors.PlayernamesNotLoggedIn);
							break;
						default:
							yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
							break;
					}
				}
			}

			var endPoint = string.Format(GetMessageCall, ServerUrl, _playernames.PlayerUuid, _playernames.InstallUuid, message.MessageUuid, _playerAccessToken.Token);
			var request = ApiRequest.Get(endPoint, _buildVersion, _quanoTroGameId);

			yield return request;

			if (request.Result != null)
			{
				var success = false;
				// The result data is turned back into text and decoded again; success reports
				// whether that text was valid JSON.
				var response = Json.Decode(request.Result.Data.ToString(), ref success);
				if (success)
				{
					var receivedMessage = ReceivedMessage.FromJson(response);
					if (receivedMessage != null)
					{
						yield return new YieldResult<IReceivedMessage>(receivedMessage);
					}
					else
					{
						Debug.LogError(string.Format("Api call {0} return unexpected json!", GetMessageCall));
						yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
					}
				}
				else
				{
					Debug.LogError(string.Format("Api call {0} return unexpected json!", GetMessageCall));
					yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
				}
			}
			else if (request.Error.NoInternet)
			{
				yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
			}
			else if (request.Error.ServerError)
			{
				Debug.LogError("Server error in MessageController: " + request.Error.Error);
				yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
			}
			else
			{
				Debug.LogWarning("Api call failed in FriendsController: " + request.Error.Error);
				yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
			}
		}

		/// <summary>
		/// Loads the inbox, tagged when messageType is given, and yields the list built from the
		/// reply's playerMessages key.
		/// </summary>
		private IEnumerator CoAccountInbox(string messageType = "")
		{
			if (_playerAccessToken.HasExpired)
			{
				var getToken = _playernames.RequestPlayerAccessToken(MessageResourceName);
				yield return getToken;

				if (getToken.Result != null)
				{
					_playerAccessToken = getToken.Result;
				}
				else
				{
					switch (getToken.Error.Value)
					{
						case PlayernameErrors.NoInternet:
							yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
							break;
						case PlayernameErrors.LostValidRefreshToken:
							yield return new YieldError<MessageErrors?>(MessageErrors.PlayernamesNotLoggedIn);
							break;
						default:
							yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
							break;
					}
				}
			}

			var endPoint = string.Format(AccountInboxCall, ServerUrl, _playernames.InstallUuid, _playernames.PlayerUuid, _playerAccessToken.Token);
			// A non-empty type switches to the tag path, e.g. messageType "gift" adds /tag/gift
			// before the query string.
			if (!string.IsNullOrEmpty(messageType))
			{
				endPoint = string.Format(AccountInboxCallWithTag, ServerUrl, _playernames.InstallUuid, _playernames.PlayerUuid, messageType, _playerAccessToken.Token);
			}
			var request = ApiRequest.Get(endPoint, _buildVersion, _quanoTroGameId);

			yield return request;

			if (request.Result != null)
			{
				var success = false;
				var response = Json.Decode(request.Result.Data.ToString(), ref success);
				if (success)
				{
					// The reply must be a JSON object holding a playerMessages list; anything else
					// reaches the GeneralError below.
					var dictResponse = response as Dictionary<string, object>;
					if (dictResponse != null && dictResponse.ContainsKey("playerMessages"))
					{
						// Entries that ReceivedMessage.FromJson rejects are dropped, so the list
						// can be shorter than the reply's array.
						var messages = MessagesFromJson(dictResponse["playerMessages"]);
						if (messages != null)
						{
							yield return new YieldResult<List<IReceivedMessage>>(messages);
						}
					}
				}
				Debug.LogError(string.Format("Api call {0} return unexpected json!", GetMessageCall));
				yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
			}
			else if (request.Error.NoInternet)
			{
				yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
			}
			else
			{
				// Server-side and other failures differ only in log level; both are reported as
				// GeneralError.
				if (request.Error.ServerError)
				{
					Debug.LogError("Server error in MessageController: " + request.Error.Error);
				}
				else
				{
					Debug.LogWarning("Api call failed in FriendsController: " + request.Error.Error);
				}
				yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
			}
		}

		/// <summary>
		/// Posts the message uuid to this player's read endpoint; only failures yield anything.
		/// </summary>
		private IEnumerator CoMarkAsRead(IReceivedMessage message)
		{
			if (_playerAccessToken.HasExpired)
			{
				var getToken = _playernames.RequestPlayerAccessToken(MessageResourceName);
				yield return getToken;

				if (getToken.Result != null)
				{
					_playerAccessToken = getToken.Result;
				}
				else
				{
					switch (getToken.Error.Value)
					{
						case PlayernameErrors.NoInternet:
							yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
							break;
						case PlayernameErrors.LostValidRefreshToken:
							yield return new YieldError<MessageErrors?>(MessageErrors.PlayernamesNotLoggedIn);
							break;
						default:
							yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
							break;
					}
				}
			}

			var endPoint = string.Format(MarkAsReadCall, ServerUrl, _playernames.InstallUuid, _playernames.PlayerUuid, _playerAccessToken.Token);
			var body = new Dictionary<string, object>
			{
				{"messageUuid", message.MessageUuid}
			};
			var request = ApiRequest.Post(endPoint, body, _buildVersion, _quanoTroGameId);

			yield return request;

			if (request.Error != null)
			{
				if (request.Error.NoInternet)
				{
					yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
				}
				else
				{
					if (request.Error.ServerError)
					{
						Debug.LogError("Server error in MessageController: " + request.Error.Error);
					}
					else
					{
						Debug.LogWarning("Api call failed in FriendsController: " + request.Error.Error);
					}
					yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
				}
			}
		}

		private IEnumerator CoSendMessage(Message message)
		{
			if (_playerAccessToken.HasExpired)
			{
				var getToken = _playernames.RequestPlayerAccessToken(MessageResourceName);
				yield return getToken;

				if (getToken.Result != null)
				{
					_playerAccessToken = getToken.Result;
				}
				else
				{
					switch (getToken.Error.Value)
					{
						case PlayernameErrors.NoInternet:
							yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
							break;
						case PlayernameErrors.LostValidRefreshToken:
							yield return new YieldError<MessageErrors?>(MessageErrors.PlayernamesNotLoggedIn);
							break;
						default:
							yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
							break;
					}
				}
			}

			// Only the token goes in the query string; the sender's player and install uuids
			// travel in the body next to the message's own fields.
			var endPoint = string.Format(SendMessageCall, ServerUrl, _playerAccessToken.Token);
			var body = new Dictionary<string, object>
			{
				{"data", message.Data},
				{"fromAccountUuid", _playernames.PlayerUuid},
				{"fromInstallUuid", _playernames.InstallUuid},
				{"toAccountUuid", message.ToAccountUuid},
				{"messageType", message.MessageType},
			};
			var request = ApiRequest.Post(endPoint, body, _buildVersion, _quanoTroGameId);

			yield return request;

			if (request.Error != null)
			{
				if (request.Error.NoInternet)
				{
					yield return new YieldError<MessageErrors?>(MessageErrors.NoInternet);
				}
				else
				{
					if (request.Error.ServerError)
					{
						Debug.LogError("Server error in MessageController: " + request.Error.Error);
					}
					else
					{
						Debug.LogWarning("Api call failed in MessageController: " + request.Error.Error);
					}
					yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
				}
			}
		}

		/// <summary>
		/// Builds an 8-character string from the 62 letters and digits, each character picked on
		/// its own with a new System.Random, giving 62^8 possible values.
		/// </summary>
		private static string randomChars()
		{
			var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var result = new char[8];
			var random = new System.Random();

			for (var i = 0; i < result.Length; i++)
			{
				result[i] = chars[random.Next(chars.Length)];
			}

			return new string(result);
		}

		/// <summary>
		/// Returns null when json is not a List&lt;object&gt;, which CoAccountInbox then reports as
		/// unexpected json; otherwise keeps each entry FromJson accepts, e.g. three entries where
		/// one lacks messageUuid give two messages.
		/// </summary>
		private List<IReceivedMessage> MessagesFromJson(object json)
		{
			var listJson = json as List<object>;
			if (listJson != null)
			{
				var messages = new List<IReceivedMessage>();
				foreach (var obj in listJson)
				{
					var message = ReceivedMessage.FromJson(obj);
					if (message != null) { messages.Add(message); }
				}
				return messages;
			}
			return null;
		}
	}
}
