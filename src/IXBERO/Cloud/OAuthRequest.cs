/*
 * Requests OAuth tokens with a form-encoded POST and exposes the outcome once the web request
 * finishes. LoginPassword and LoginRefreshToken build the form and call the private constructor,
 * which starts a UnityWebRequest or attaches to one already running for the same URL and form
 * bytes. keepWaiting lets a coroutine yield on the object until the request is done. The first
 * read of IsDone, Result or Error after that parses the reply once into an OAuthResponse holding
 * an AccessToken, or into an ApiError, and later reads return the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace IXBERO.Cloud
{
	/**
	 * Yieldable OAuth token request built on UnityWebRequest.
	 * 
	 * Supports the password grant and the refresh token grant.
	 * Concurrent requests to the same end point with the same form share one UnityWebRequest.
	 */
	public class OAuthRequest : CustomYieldInstruction
	{
		public class OAuthResponse
		{
			public AccessToken AccessToken { get; set; }
			public string RefreshToken { get; set; }
			public string Scope { get; set; }
		}

		private const string ScopeKey = "scope";
		private const string GrantTypeKey = "grant_type";
		private const string PasswordKey = "password";
		private const string UsernameKey = "username";
		private const string RefreshTokenKey = "refresh_token";

		/// <summary>
		/// The running request per endpoint URL. A request to a busy endpoint reuses the running
		/// response only when its form is the same. Entries are overwritten but never removed.
		/// </summary>
		private static readonly Dictionary<string, UnityWebRequest> _busy = new Dictionary<string, UnityWebRequest>();
		private readonly UnityWebRequest _request;
		private ApiError _error;
		private OAuthResponse _result;
		/// <summary>
		/// Set once the finished reply is parsed, so ProcessResults does its work only one time per
		/// instance.
		/// </summary>
		private bool _resultsProcessed = false;

		public static OAuthRequest LoginPassword(string endPoint, string username, string password, string scope)
		{
			var form = new WWWForm();
			form.AddField(ScopeKey, scope);
			form.AddField(GrantTypeKey, PasswordKey);
			form.AddField(PasswordKey, password);
			form.AddField(UsernameKey, username);

			return new OAuthRequest(endPoint, form);
		}

		public static OAuthRequest LoginRefreshToken(string endPoint, string refreshToken, string scope)
		{
			var form = new WWWForm();
			form.AddField(ScopeKey, scope);
			form.AddField(GrantTypeKey, RefreshTokenKey);
			form.AddField(RefreshTokenKey, refreshToken);

			return new OAuthRequest(endPoint, form);
		}

		/// <summary>
		/// Each accessor runs ProcessResults first; before the request finishes, IsDone is false
		/// and Result and Error are null.
		/// </summary>
		public bool IsDone { get { ProcessResults(); return _resultsProcessed; } }
		public OAuthResponse Result { get { ProcessResults(); return _result; } }
		public ApiError Error { get { ProcessResults(); return _error; } }

		public override bool keepWaiting
		{
			get { return !_request.isDone; }
		}

		/// <summary>
		/// An endpoint is locked only while its stored request is unfinished; a finished entry
		/// stays in _busy but no longer blocks.
		/// </summary>
		private bool IsLocked(string endPoint)
		{
			return _busy.ContainsKey(endPoint) && !_busy[endPoint].isDone;
		}

		private OAuthRequest(string endPoint, WWWForm form)
		{
			// While another request to this URL with the same form is still running, this one
			// attaches to it.
			if (IsLocked(endPoint) && _busy[endPoint].uploadHandler.data.SequenceEqual(form.data))
			{
				_request = _busy[endPoint];
				return;
			}

			// A new request replaces any earlier entry for this URL in _busy, including a running
			// one with a different form.
			_request = UnityWebRequest.Post(endPoint, form);
			_request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

			_request.SendWebRequest();
			_busy[endPoint] = _request;
		}

		private void ProcessResults()
		{
			if (_request.isDone && !_resultsProcessed)
			{
				var status = _request.responseCode;

				// A responseCode of 0 or less means no HTTP status was received, and is reported
				// as a NoInternet error.
				if (status <= 0)
				{
					_error = new ApiError
					{
						Status = 0,
						Error = _request.error ?? "unknown error",
						ErrorCode = 0,
						ServerError = false,
						NoInternet = true,
					};
				}
				// Success
				else if (200 <= status && status < 300 && !string.IsNullOrEmpty(_request.downloadHandler.text))
				{
					var success = false;
					var response = Json.Decode(_request.downloadHandler.text, ref success);

					if (!success)
					{
						_error = new ApiError
						{
							Status = 0,
							Error = "server returned invalid json",
							ErrorCode = 0,
							ServerError = true,
							NoInternet = false,
						};
					}
					else if (string.Equals(GetJsonString(response, "token_type", ""), "bearer", StringComparison.OrdinalIgnoreCase))
					{
						// A token_type of "bearer" in any case is accepted. A missing expires_in
						// gives 0 seconds, which HasExpired's 30-second margin already treats as
						// expired.
						var accessT = GetJsonString(response, "access_token", "");
						var refreshT = GetJsonString(response, RefreshTokenKey, "");
						var scope = GetJsonString(response, ScopeKey, "");
						// expires_in counts seconds from the moment of parsing, in UTC, e.g. 3600
						// gives an expiry one hour after the reply is first read.
						var expires = DateTime.UtcNow.AddSeconds(GetJsonInt(response, "expires_in", 0));

						_result = new OAuthResponse
						{
							AccessToken = new AccessToken(accessT, scope, expires),
							RefreshToken = refreshT,
							Scope = scope
						};
					}
					else
					{
						_error = new ApiError
						{
							Status = status,
							Error = "server returned unknown token type.",
							ErrorCode = 0,
							ServerError = true,
							NoInternet = false,
						};
					}
				}
				else
				{
					// Non-2xx replies and 2xx replies with an empty body land here; a JSON object
					// with code, message and error keys becomes a non-server ApiError whose Status
					// comes from code.
					var success = false;
					var response = Json.Decode(_request.downloadHandler.text, ref success);
					if (success)
					{
						var dictResponse = response as Dictionary<string, object>;
						if (dictResponse != null && dictResponse.ContainsKey("code") && dictResponse.ContainsKey("message") && dictResponse.ContainsKey("error"))
						{
							_error = new ApiError
							{
								Status = GetJsonInt(response, "code", 0),
								Error = GetJsonString(response, "message", ""),
								ErrorCode = GetJsonInt(response, "error", 0),
								ServerError = false,
								NoInternet = false,
							};
						}
						else
						{
							success = false;
						}
					}
					// Any other body is kept as a server error with the HTTP status and the raw
					// text, or "server returned nothing" when the body is empty.
					if (!success)
					{
						_error = new ApiError
						{
							Status = status,
							Error = !string.IsNullOrEmpty(_request.downloadHandler.text) ? _request.downloadHandler.text : "server returned nothing",
							ErrorCode = 0,
							ServerError = true,
							NoInternet = false,
						};
					}
				}

				_resultsProcessed = true;
			}
		}

		private string GetJsonString(object json, string key, string defaultValue)
		{
			var dictJson = json as Dictionary<string, object>;
			if (dictJson != null &&
				dictJson.ContainsKey(key) &&
				dictJson[key] is string)
			{
				return (string)dictJson[key];
			}
			return defaultValue;
		}

		/// <summary>
		/// Only a double value is accepted, truncated toward zero, e.g. 3599.9 becomes 3599; a
		/// missing key or another type gives defaultValue.
		/// </summary>
		private int GetJsonInt(object json, string key, int defaultValue)
		{
			var dictJson = json as Dictionary<string, object>;
			if (dictJson != null &&
				dictJson.ContainsKey(key) &&
				dictJson[key] is double)
			{
				return (int)((double)dictJson[key]);
			}
			return defaultValue;
		}
	}
}
