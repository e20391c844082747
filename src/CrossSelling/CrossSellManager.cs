/*
 * Schedules a cross-selling list popup, shown at most once per instance, for items fetched by a
 * loader, and spaces popups by whole UTC days kept in game-lifecycle storage. Start launches the
 * loader's coroutine and a polling routine on the scheduler. The routine checks every five seconds
 * whether the list is allowed, then calls the subclass's StartCrossSellingList and records the
 * day. Subclasses decide how the list and promo are presented.
 */
#define BYPASS_DONTDESTROY

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using IXBERO;
using IXBERO.Core;
using IXBERO.Platform;
using IXBERO.Storage;
using LanvoRix.Tracking;
using LanvoRix;

namespace CrossSelling{
	[Obsolete]
	public abstract class CrossSellManager {
		const int DefaultDaysBetweenPromoPopup = 4;
		const int DefaultDaysBetweenListPopup = 2;
		const string NewGameDayKey = "dayOfNewGame";
		const string LastOtherGamesPopupKey = "LastOtherGamesPopup";
		const string LastPromoPopupKey = "LastPromoPopup";
		const string StorageKey = "xSellingStorage";
		const string SettingsKey = "xSellingSettings";

		CrossSellLoader _loader;
		IXBERO.Scheduling.Scheduler _scheduler;

		public List<CrossSellItem> Items{ get {return _loader.Items;}}

		public int DaysBetweenPromoPopup { get; set; }
		public int DaysBetweenListPopup { get; set; }

		/// <summary>
		/// Counts whole days since 0001-01-01 UTC: ticks are 100 ns, so ticks*1e-7 is seconds and
		/// 86400 is seconds per day.
		/// </summary>
		int Today {get{return Mathf.FloorToInt((float)(DateTime.UtcNow.Ticks*1e-7/86400d));}}
		/// <summary>
		/// Lazily stores today's day number on first read, so the first access fixes the new-game
		/// day.
		/// </summary>
		int NewGameDay { 
			get {
				if (!_storage.ContainsKey(NewGameDayKey))
				{_storage[NewGameDayKey] = Today;}
				return (int)_storage[NewGameDayKey];}
			 set{_storage[NewGameDayKey] = value;}
		}

		/// <summary>
		/// A missing entry defaults to day 0, so Today minus 0 far exceeds any interval and the
		/// first promo check passes on timing.
		/// </summary>
		int LastPromoPopupDay {get{
				if (!_storage.ContainsKey(LastPromoPopupKey))
				{_storage[LastPromoPopupKey] = 0;}
				return (int)_storage[LastPromoPopupKey];}
			set{_storage[LastPromoPopupKey] = value;}}

		int LastListPopupDay {get{
				if (!_storage.ContainsKey(LastOtherGamesPopupKey))
				{_storage[LastOtherGamesPopupKey] = 0;}
				return (int)_storage[LastOtherGamesPopupKey];}
			set{_storage[LastOtherGamesPopupKey] = value;}}

		string Settings {get{
				if (!_storage.ContainsKey(SettingsKey))
				{_storage[SettingsKey] = string.Empty;}
				return (string)_storage[SettingsKey];}
			set{_storage[SettingsKey] = value;}}

	  /// <summary>
	  /// Looked up again on every access, so all day values read and write the current
	  /// game-lifecycle dictionary.
	  /// </summary>
	  Dictionary<string, object> _storage { get{ return IXBERO.Storage.Storage.Get(StorageLifecycle.Game).GetDictionary(StorageKey); } }

		public CrossSellManager(CrossSellLoader loader, IXBERO.Scheduling.Scheduler scheduler){
			_loader = loader;
			_scheduler = scheduler;
			SetDefaultValues();
		}

		void SetDefaultValues(){
			DaysBetweenListPopup = DefaultDaysBetweenListPopup;
			DaysBetweenPromoPopup = DefaultDaysBetweenPromoPopup;
		}

		/// <summary>
		/// The loader runs alongside the list routine, so Items may still be empty at first and
		/// IsListAllowed keeps returning false until items arrive.
		/// </summary>
		public void Start(){
			_scheduler.StartRoutine(_loader.Load());
			_scheduler.StartRoutine(listRoutine = InGameCrossSellingListRoutine());
		}

		/// <summary>
		/// Stops the polling routine when this object is finalized, if Start has run.
		/// </summary>
		~CrossSellManager(){
			if(listRoutine != null){_scheduler.StopRoutine(listRoutine);}
		}

		public abstract void StartCrossSellingList();

		IEnumerator listRoutine;
		bool listShown = false;
		public IEnumerator InGameCrossSellingListRoutine(){
			while(!listShown){
				// Waits five seconds of scheduler time before each check, including the first.
				yield return IXBERO.Scheduling.Timing.time+5d;
				if(!IsListAllowed()){continue;}
				StartCrossSellingList();
				// Recording the day makes EnoughTimeSinceLastListPopup hold the next list back for
				// DaysBetweenListPopup days.
				LastListPopupDay = Today;
				listShown = true;
			}
		}

		public virtual bool IsListAllowed(){
			return EnoughTimeSinceLastListPopup() && Items.Count>0 && listShown == false;
		}

		public virtual bool IsPromoAllowed(){
			return EnoughTimeSinceLastPromoPopup() && Items.Count>0 && promoShown == false;
		}

		bool EnoughTimeSinceLastListPopup(){
			// With a last day of 738000 and an interval of 2, day 738001 gives 1 and false, and
			// day 738002 gives 2 and true.
			return Today-LastListPopupDay>=DaysBetweenListPopup;
		}

		bool EnoughTimeSinceLastPromoPopup(){
			return Today-LastPromoPopupDay>=DaysBetweenPromoPopup;
		}

		bool promoShown = false;
		public abstract void StartCrossSellingPromo(CrossSellItem promoItem);
	}

}
