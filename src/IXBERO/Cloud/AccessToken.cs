using System;
using System.Collections.Generic;
using IXBERO.Storage;

namespace IXBERO.Cloud
{
	/**
	 * Data holder for an access token.
	 * 
	 * These tokens allow the cloud service to authorize an action a user tried to do.
	 * The Expires key makes sure that a token is treated as expired shortly
	 * before it actually expires.
	 */
	public class AccessToken : IAccessToken, IStorable
	{
		private const string ScopeKey = "scope";
		private const string TokenKey = "token";
		private const string ExpiresKey = "expires";

		public string Scope { get; private set; }
		public DateTime Expires { get; private set; }
		public string Token { get; private set; }

		/// <summary>
		/// An empty token always counts as expired. Otherwise the token counts as expired 30
		/// seconds early: one expiring at 12:00:30 UTC reads as expired from 12:00:00. Expires is
		/// compared against UTC.
		/// </summary>
		public bool HasExpired { get { return !string.IsNullOrEmpty(Token) ? Expires <= DateTime.UtcNow.AddSeconds(30) : true; } }
		[Obsolete("Use HasExpired")]
		public bool hasExpired { get { return HasExpired; } }

		public AccessToken()
		{
			Token = "";
			Scope = "";
			Expires = DateTime.MinValue;
		}

		public AccessToken(string token, string scope, DateTime expires)
		{
			Token = token;
			Scope = scope;
			Expires = expires;
		}

		/// <summary>
		/// Clears the token so the next HasExpired check is true.
		/// </summary>
		public void Invalidate()
		{
			Expires = DateTime.MinValue;
			Scope = "";
			Token = "";
		}

		/// <summary>
		/// Expires must be a boxed long of ticks, as ToStorage writes it. The restored DateTime has
		/// Kind Unspecified but still compares by ticks against UtcNow.
		/// </summary>
		void IStorable.FromStorage(IDictionary<string, object> dict)
		{
			if (dict.ContainsKey(ScopeKey)) { Scope = (string)dict[ScopeKey]; }
			if (dict.ContainsKey(TokenKey)) { Token = (string)dict[TokenKey]; }
			if (dict.ContainsKey(ExpiresKey)) { Expires = new DateTime((long)dict[ExpiresKey]); }
		}

		IDictionary<string, object> IStorable.ToStorage()
		{
			return new Dictionary<string, object>
			{
				{ ScopeKey, Scope },
				{ TokenKey, Token },
				{ ExpiresKey, Expires.Ticks },
			};
		}
	}
}
