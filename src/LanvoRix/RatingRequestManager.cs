/*
 * Decides when to ask the player to rate the app and records the outcome in Player-lifecycle
 * storage. A server event token sets UserInterestingForReview. NotifyInterestingEvent then starts
 * one coroutine, if the popup is allowed, which waits a random few seconds and polls the
 * subclass's IsRatingRequestPopupConvenient each second before calling ShowRatingRequestPopup. The
 * answer either opens the store page and stores the build version as reviewed, or clears the
 * interest flag until a new token arrives.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using IXBERO.Storage;
using CIG;
using IXBERO.Core;

namespace LanvoRix
{
	public abstract class RatingRequestManager : IRatingRequestManager
	{
		#region vars

		private const int MinimalUserSessionLengthForPopupMinutes = 1;
		private const int MinimumWaitTimeForPopupAfterInteresingEventSeconds = 2;
		private const int MaximumWaitTimeForPopupAfterInteresingEventSeconds = 8;
		private const int TryShowPopupDurationSeconds = 30;
		private const int DaysAfterRatingDismissalToShowNewPopup = 7;

		private const string LastShownKey = "LastShown_persistentkey";
		private const string UserInterestingForReviewKey = "UserInterestingForReview_persistentkey";
		private const string LastVersionReviewedKey = "LastVersionReviewed_persistentkey";
		private const string NewAdjustEventAfterLastReviewRequestKey = "NewAdjustEventAfterLastReviewRequestKey_persistentkey";


		private const StorageLifecycle LocalStorageLifecycle = StorageLifecycle.Player;

		/// <summary>
		/// Non-null while a rating attempt is running; NotifyInterestingEvent starts nothing else
		/// until it is cleared.
		/// </summary>
		private IEnumerator _getRatedCoroutine;

		private MonoBehaviour _anyMB;
		private INativeBindings _nativeBindings;
		protected Messenger _messenger;

		private string _appID;
		private int _buildVersion;

		#endregion




		#region PersistantStorageVars

		/// <summary>
		/// Stored as DateTime text of the invariant culture. When absent, DateTime(0) stands for
		/// never shown, so the seven-day wait has already passed.
		/// </summary>
		private DateTime LastShown
		{
			get
			{
				var storageRoot = Storage.Get(StorageLifecycle.Player).Root;
				return storageRoot.ContainsKey(LastShownKey) ?
					DateTime.Parse((string)storageRoot[LastShownKey], CultureInfo.InvariantCulture) :
					new DateTime(0);
			}
			set
			{
				Storage.Get(StorageLifecycle.Player).Root[LastShownKey] = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Each persisted property reads and writes Storage.Get(Player).Root on every access, with
		/// nothing cached in the instance; a missing key reads as false, or 0 for the version.
		/// </summary>
		public bool UserInterestingForReview
		{
			get
			{
				var storageRoot = Storage.Get(StorageLifecycle.Player).Root;
				return storageRoot.ContainsKey(UserInterestingForReviewKey) && (bool)storageRoot[UserInterestingForReviewKey];
			}
			set
			{
				Storage.Get(StorageLifecycle.Player).Root[UserInterestingForReviewKey] = value;
			}
		}


		private bool NewAdjustEventAfterLastReviewRequest
		{
			get
			{
				var storageRoot = Storage.Get(StorageLifecycle.Player).Root;
				return storageRoot.ContainsKey(NewAdjustEventAfterLastReviewRequestKey) && (bool)storageRoot[NewAdjustEventAfterLastReviewRequestKey];
			}
			set
			{
				Storage.Get(StorageLifecycle.Player).Root[NewAdjustEventAfterLastReviewRequestKey] = value;
			}
		}

		private int LastVersionReviewed
		{
			get
			{
				var storageRoot = Storage.Get(StorageLifecycle.Player).Root;
				return storageRoot.ContainsKey(LastVersionReviewedKey) ? (int)storageRoot[LastVersionReviewedKey] : 0;
			}
			set
			{
				Storage.Get(StorageLifecycle.Player).Root[LastVersionReviewedKey] = value;
			}
		}
		#endregion


		/// <summary>
		/// All four must hold: marked interesting, no popup in the last seven days, at least 60
		/// seconds of real time since startup, and no recorded review.
		/// </summary>
		private bool MayShowReviewPopup
		{
			get
			{
				return UserInterestingForReview
					&& !ReviewPopupHasBeenShownLately
					&& UserSessionLongEnough
					&& !UserHasReviewed;
			}
		}
		private bool UserSessionLongEnough
		{
			get
			{
				return Time.realtimeSinceStartup >= MinimalUserSessionLengthForPopupMinutes * 60;
			}
		}

		private bool ReviewPopupHasBeenShownLately
		{
			get
			{
				return DateTime.UtcNow < LastShown + TimeSpan.FromDays(DaysAfterRatingDismissalToShowNewPopup);
			}
		}

		/// <summary>
		/// Any nonzero stored build version counts as reviewed for every later version too.
		/// </summary>
		public bool UserHasReviewed 
		{ 
			get
			{
				return LastVersionReviewed != 0;
			}
		}



		#region init

		public RatingRequestManager(MonoBehaviour anyMonoBehaviour, INativeBindings nativeBindings,Messenger messenger, string appID, int buildVersion)
		{
			InitializeInternalVariables();

			_anyMB = anyMonoBehaviour;
			_nativeBindings = nativeBindings;

			_appID = appID;
			_buildVersion = buildVersion;

	        _messenger = messenger;
		}


		private void InitializeInternalVariables()
		{
			_getRatedCoroutine = null;

			// Subscribes to a static event; the finalizer removes the handler.
			EdwinServerEventHandler.RecievedNewNonRegisteredEventToken += HandleRecievedNewEventToken;
		}

		~RatingRequestManager()
		{
			EdwinServerEventHandler.RecievedNewNonRegisteredEventToken -= HandleRecievedNewEventToken;
		}

		#endregion


		public void NotifyInterestingEvent()
		{
			// An event arriving while an attempt is already waiting is ignored rather than queued.
			if (_getRatedCoroutine == null && MayShowReviewPopup)
			{
				_getRatedCoroutine = TryGetRatedCoroutine();
				// Unity's overloaded null comparison treats a destroyed MonoBehaviour as null.
				if (_anyMB != null)
				{
					_anyMB.StartCoroutine(_getRatedCoroutine);
				}
				else
				{
					UnityEngine.Debug.LogError("MonoBehaviour has been destroyed, cannot start RatedCoroutine");
				}
			}
		}

		private IEnumerator TryGetRatedCoroutine()
		{
			// Unity's integer Random.Range excludes the maximum, so the wait is 2 to 7 seconds.
			// Example: with 4, the convenience check runs at 4, 5, and so on up to 33 seconds, 30
			// checks in all, after which the attempt ends with no popup.
			int waitTime = UnityEngine.Random.Range(MinimumWaitTimeForPopupAfterInteresingEventSeconds, MaximumWaitTimeForPopupAfterInteresingEventSeconds);
			yield return new WaitForSeconds(waitTime);

	        UnityEngine.Debug.Log("Trying to show get rated popup.");
			int count = TryShowPopupDurationSeconds;
			while (count > 0)
			{
				if (IsRatingRequestPopupConvenient)
				{
					ShowRatingRequestPopupWrapper(HandleRatingRequestAnswer);
					// Cleared right after showing, before the answer arrives.
					_getRatedCoroutine = null;
					yield break;
				}

				count--;
				yield return new WaitForSeconds(1);
			}

			_getRatedCoroutine = null;
		}

		private void HandleRatingRequestAnswer(bool userWantsToRate)
		{
			if (userWantsToRate)
			{
				OpenRatingScreen();
				HandleRated();
			}
			else
			{
				// Declining keeps MayShowReviewPopup false until HandleRecievedNewEventToken sets
				// the flag again.
				UserInterestingForReview = false;
			}
		}

		private void OpenRatingScreen()
		{
			Analytics.ScreenView("rating_rate_game");
			_nativeBindings.RateThisApp(_appID, "", "");
		}

		private void HandleRated()
		{
			LastVersionReviewed = _buildVersion;
		}

		/// <summary>
		/// LastShown is stamped whatever the answer, which starts the seven-day wait.
		/// </summary>
		private void ShowRatingRequestPopupWrapper(Action<bool> answerCallback)
		{
			ShowRatingRequestPopup(answerCallback);
			LastShown = DateTime.UtcNow;
		}

		private void HandleRecievedNewEventToken(string token)
		{
			Debug.Log("Recieved new event token! Token: " + token);
			UserInterestingForReview = true;
		}

		protected abstract bool IsRatingRequestPopupConvenient { get; }
		protected abstract void ShowRatingRequestPopup(System.Action<bool> answerCallback);

	}
}
