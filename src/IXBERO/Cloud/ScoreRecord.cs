/*
 * Holds one leaderboard entry, filled from a JSON object by fromJson or from a storage dictionary
 * through IStorable. fromJson gives each field a default when it is missing, while the storage
 * pair saves and restores only the username, the four scores and Sagid.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Cloud.Boomlagoon.JSON;
using IXBERO.Storage;
using UnityEngine;


namespace IXBERO.Cloud
{
	/**
	 * Holds the data for an individual highscore entry
	 */
	public class ScoreRecord : IStorable, IScoreRecord
	{
		private bool _isCheater;

		private const string UsernameKey = "Username";
		private const string PrimaryScoreKey = "PrimaryScore";
		private const string SecondaryScoreKey = "SecondaryScore";
		private const string TertiaryScoreKey = "TertiaryScore";
		private const string QuaternaryScoreKey = "QuaternaryScore";
		private const string SagidKey = "SagId";

		public string Username { get; set; }
		public string Sauid { get; set; }
		public string Sagid { get; set; }
		public bool IsCheater { get { return _isCheater; } set { _isCheater = value; } }
		public string GameUuid { get; set; }
		public string CountryCode { get; set; }
		public string Signature { get; set; }
		public string Data { get; set; }

		public int PrimaryScore { get; set; }
		public int SecondaryScore { get; set; }
		public int TertiaryScore { get; set; }
		public int QuaternaryScore { get; set; }
		public int RankPage { get; set; }
		public int CountryRankPage { get; set; }
		public int Rank { get; set; }
		public int CountryRank { get; set; }

		public int Votes { get; set; }
		public bool IslandReady { get; set; }


		/// <summary>
		/// Returns null for any JSON value that is not an object; inside an object, absent fields
		/// fall back to defaults such as -1 for ranks and scores.
		/// </summary>
		public static ScoreRecord fromJson(JSONValue json)
		{
			if (json.Type == JSONValueType.Object)
			{
				JSONObject jObj = json.Obj;

				var sc = new ScoreRecord();

				sc.Sagid = JSONParse.StringField(jObj, "sagid", "");
				sc.Rank = JSONParse.IntField(jObj, "gameRank", -1);
				sc.CountryRank = JSONParse.IntField(jObj, "countryRank", -1);
				sc.CountryCode = JSONParse.StringField(jObj, "countryCode", ""); ;
				// An entry with no username is shown as UnknownPlayer.
				sc.Username = JSONParse.StringField(jObj, "username", "UnknownPlayer");

				sc.PrimaryScore = JSONParse.IntField(jObj, "primaryScore", -1);
				sc.SecondaryScore = JSONParse.IntField(jObj, "secondaryScore", -1);
				sc.TertiaryScore = JSONParse.IntField(jObj, "tertiaryScore", -1);
				sc.QuaternaryScore = JSONParse.IntField(jObj, "quaternaryScore", -1);

				sc.Votes = JSONParse.IntField(jObj, "votes", 0);
				// Without an islandReady field the flag follows the vote count, so 3 votes give
				// true and 0 votes give false.
				sc.IslandReady = JSONParse.BoolField(jObj, "islandReady", (sc.Votes > 0));

				sc.GameUuid = JSONParse.StringField(jObj, "gameUuid", "");
				sc.Signature = JSONParse.StringField(jObj, "signature", "");

				// A missing rank page becomes int.MaxValue - 10, a very large page number rather
				// than 0 or -1.
				sc.RankPage = JSONParse.IntField(jObj, "gameRankPage", int.MaxValue - 10);
				sc.CountryRankPage = JSONParse.IntField(jObj, "countryRankPage", int.MaxValue - 10);

				sc.IsCheater = JSONParse.BoolField(jObj, "isCheater", false);

				return sc;
			}
			else
			{
				return null;
			}
		}

		void IStorable.FromStorage(IDictionary<string, object> dict)
		{
			if (dict.ContainsKey(UsernameKey)) { Username = (string)dict[UsernameKey]; }
			// Scores must be stored as boxed int values; unboxing a long or double here throws
			// InvalidCastException.
			if (dict.ContainsKey(PrimaryScoreKey)) { PrimaryScore = (int)dict[PrimaryScoreKey]; }
			if (dict.ContainsKey(SecondaryScoreKey)) { SecondaryScore = (int)dict[SecondaryScoreKey]; }
			if (dict.ContainsKey(TertiaryScoreKey)) { TertiaryScore = (int)dict[TertiaryScoreKey]; }
			if (dict.ContainsKey(QuaternaryScoreKey)) { QuaternaryScore = (int)dict[QuaternaryScoreKey]; }
			if (dict.ContainsKey(SagidKey)) { Sagid = (string)dict[SagidKey]; }
		}

		/// <summary>
		/// Ranks, votes, country data, signature and the cheater flag are left out, so a restored
		/// record has only these six values set.
		/// </summary>
		IDictionary<string, object> IStorable.ToStorage()
		{
			return new Dictionary<string, object>
			{
				{ UsernameKey, Username },
				{ PrimaryScoreKey, PrimaryScore },
				{ SecondaryScoreKey, SecondaryScore },
				{ TertiaryScoreKey, TertiaryScore },
				{ QuaternaryScoreKey, QuaternaryScore },
				{ SagidKey, Sagid }
			};
		}
	}
}
