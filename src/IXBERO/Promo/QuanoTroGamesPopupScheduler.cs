    /*
     * Keeps one persistent scheduler that raises ShowPromoPopup every five seconds once the
     * configured interval has passed since the last shown promo. The time of that promo is stored
     * as UTC ticks in PlayerPrefs, so it survives restarts. DidShowPromo stamps that time; until
     * it is called, the event keeps firing on every check. On a first run, or if the stored value
     * cannot be parsed, the stored time is backdated by one interval so the first check already
     * fires.
     */
    namespace IXBERO.Promo
    {
        using System;
        using System.Collections;
        using System.Globalization;
        using IXBERO.Core;
        using UnityEngine;

        public sealed class QuanoTroGamesPopupScheduler : SingletonMonobehaviour<QuanoTroGamesPopupScheduler>
        {
            private IEnumerator _promoRoutine;

            public event Action ShowPromoPopup;

            private const string LastPromoPopupKey = "QuanoTroGames.LastPromoPopup2";

            public TimeSpan TimeBetweenPromoPopup
            {
                get { return _timeBetweenPromoPopup; }
                set { _timeBetweenPromoPopup = value; }
            }

            public void DidShowPromo()
            {
                LastPromoPopupTime = DateTime.UtcNow;
            }

            protected override void OnDestroy()
            {
                // Only the instance that passed the singleton check runs the base teardown. A
                // rejected duplicate returned from Awake before starting its routine, so its
                // _promoRoutine is null here.
                if (_isValidNewInstance)
                {
                    base.OnDestroy();
                }
                if (_promoRoutine != null)
                {
                    StopCoroutine(_promoRoutine);
                    _promoRoutine = null;
                }
            }

            protected override void Awake()
            {
                base.Awake();
                if (!_isValidNewInstance)
                {
                    return;
                }

                StartCoroutine(_promoRoutine=InGameCrossSellingPromoRoutine());

                // DontDestroyOnLoad works only on root objects, so the object is detached first.
                if (transform.parent != null)
                {
                    transform.parent = null;
                }
                DontDestroyOnLoad(gameObject);
            }

            private IEnumerator InGameCrossSellingPromoRoutine()
            {
                while (true)
                {
                    // Example: with the two-day default and the last promo 47:59:58 ago, 2 seconds
                    // remain and nothing fires. Five seconds later the value is -3 and the event
                    // is raised.
                    if (TimeToNextPopup < 1f)
                    {
                        if (ShowPromoPopup != null)
                        {
                            ShowPromoPopup();
                        }
                    }
                    yield return new WaitForSeconds(5f);
                }
            }

            private float TimeToNextPopup
            {
                get { return (float)(LastPromoPopupTime + TimeBetweenPromoPopup - DateTime.UtcNow).TotalSeconds; }
            }

            private DateTime LastPromoPopupTime
            {
                get
                {
                    if (PlayerPrefs.HasKey(LastPromoPopupKey))
                    {
                        long ticks;
                        if (long.TryParse(PlayerPrefs.GetString(LastPromoPopupKey), out ticks))
                            return new DateTime(ticks, DateTimeKind.Utc);
                    }
                    //Show first promoPopup Immediately.
                    var backdatedTicks = (DateTime.UtcNow - _timeBetweenPromoPopup).Ticks;
                    PlayerPrefs.SetString(LastPromoPopupKey, backdatedTicks.ToString(CultureInfo.InvariantCulture));
                    return new DateTime(backdatedTicks, DateTimeKind.Utc);
                }
                set
                {
                    PlayerPrefs.SetString(LastPromoPopupKey, value.Ticks.ToString(CultureInfo.InvariantCulture));
                }
            }

            private TimeSpan _timeBetweenPromoPopup = TimeSpan.FromDays(2);
        }
    }
