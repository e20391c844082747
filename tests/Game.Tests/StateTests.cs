/*
 * Exercises the game through its test base, where Start brings the game up and Restart reloads it,
 * so any value checked after Restart must have been saved. Currency earnings and the audio
 * manager's settings and mute switches are checked first. The rating tests subclass the request
 * manager and the event flagging. The manager keeps the answer callback instead of showing a
 * popup, and the flagging gives two moments timeouts and sends a delayed notice for the third.
 * Game time moves by a time jump plus one frame, while the popup's own wait is run as plain
 * frames.
 */
using System;
using System.Collections.Generic;
using CIGEnums;
using IXBERO.Scheduling;
using LanvoRix;
using LanvoRix.Tracking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StateTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so clearing here empties the static logs of
        /// opened store pages and logged screens that the rating assertions compare exactly.
        /// </summary>
        public StateTests()
        {
            NativeDevice.OpenedStorePages.Clear();
            GoogleAnalytics.ScreensLogged.Clear();
        }

        [Fact]
        public void EarnedCashAndXpAddToTheBalanceFireTheChangeAndSurviveARestart()
        {
            Start();
            List<string> changes = new List<string>();
            // Each change is formatted as its key and the Cash amount of the old and new values,
            // so the cast expects every value on this event to be a Currencies.
            CIGGameState.Instance.ValueChangedEvent += (key, oldValue, newValue) =>
                changes.Add(key + ":" + ((Currencies)oldValue).GetValue("Cash") + "->" + ((Currencies)newValue).GetValue("Cash"));

            CIGGameState.Instance.EarnCurrencies(new Currencies("Cash", 40));
            CIGGameState.Instance.EarnCurrencies(new Currencies("Cash", 15));
            // Earning only XP still fires a Balance change; it shows as 55->55 because the
            // formatter prints Cash alone.
            CIGGameState.Instance.EarnCurrencies(new Currencies("XP", 20));
            Restart();

            // Three earnings give three events, and the Cash totals run 0, then 40, then 55.
            Assert.Equal(new[] { "Balance:0->40", "Balance:40->55", "Balance:55->55" }, changes);
            Assert.Equal(55m, Balance("Cash"));
            Assert.Equal(20m, Balance("XP"));
        }

        // Audio

        [Fact]
        public void MusicPlaysFromTheStartAndAClickPlaysItsClip()
        {
            Start();
            AudioSource source = CIGAudioManager.Instance.GetComponent<AudioSource>();

            // With default settings music is already playing after Start, so isPlaying holds
            // before any clip; the click goes out as a one-shot whose clip name is checked.
            CIGAudioManager.Instance.PlayAudioClip(AudioClipType.Click);

            Assert.True(source.isPlaying);
            Assert.Equal("Click", source.lastOneShot.name);
        }

        [Fact]
        public void MusicAndEffectsSwitchedOffInTheSettingsStaySilentUntilEnabled()
        {
            // Both settings are written before Start so that the manager comes up with music and
            // effects switched off.
            PlayerPrefs.SetInt(CIGAudioManager.MusicSettingKey, 0);
            PlayerPrefs.SetInt(CIGAudioManager.SoundEffectsSettingKey, 0);
            Start();
            AudioSource source = CIGAudioManager.Instance.GetComponent<AudioSource>();

            CIGAudioManager.Instance.PlayAudioClip(AudioClipType.Applause);
            Assert.False(source.isPlaying);
            Assert.Null(source.lastOneShot);

            // Switching both on at runtime restarts the music and lets the next one-shot through.
            CIGAudioManager.Instance.EnableMusic(true);
            CIGAudioManager.Instance.EnableSFX(true);
            CIGAudioManager.Instance.PlayAudioClip(AudioClipType.Applause);
            Assert.True(source.isPlaying);
            Assert.Equal("Applause", source.lastOneShot.name);
        }

        [Fact]
        public void MuteSilencesMusicAndEffectsAndUnmuteRestoresThem()
        {
            Start();
            CIGAudioManager audio = CIGAudioManager.Instance;
            AudioSource source = audio.GetComponent<AudioSource>();

            // While muted, music stops and one-shots are swallowed; Unmute brings both back.
            audio.Mute();
            audio.PlayAudioClip(AudioClipType.Applause);
            Assert.False(source.isPlaying);
            Assert.Null(source.lastOneShot);

            audio.Unmute();
            audio.PlayAudioClip(AudioClipType.Applause);
            Assert.True(source.isPlaying);
            Assert.Equal("Applause", source.lastOneShot.name);
        }

        // Rating request, through a caller's subclasses

        private enum Moment { Built, LevelUp, Reward }

        /// <summary>
        /// Lets a test play the user: the popup is never drawn, its callback is kept in Answer for
        /// a yes or no, and Convenient decides whether the moment suits. A non-null Answer is the
        /// sign that a popup was shown.
        /// </summary>
        private class RatingManager : RatingRequestManager
        {
            public bool Convenient = true;
            public Action<bool> Answer;

            /// <summary>
            /// The package id here is the one the store page is opened for. The behaviour is what
            /// the base runs its coroutine on, as the destroyed-behaviour test shows.
            /// </summary>
            public RatingManager(MonoBehaviour behaviour, Messenger messenger)
                : base(behaviour, MultiplatformManager.Instance.NativeBindings, messenger, "com.example.city", 7)
            {
            }

            protected override bool IsRatingRequestPopupConvenient { get { return Convenient; } }

            protected override void ShowRatingRequestPopup(Action<bool> answerCallback)
            {
                Answer = answerCallback;
            }
        }

        private class Flagging : InterestingEventFlagging<Moment>
        {
            public Flagging(Messenger messenger, IRatingRequestManager manager)
                : base(messenger, Scheduler.Instance, manager)
            {
                // LevelUp flags time out after 60 seconds one at a time (Decrement) and Reward
                // flags all at once (FullReset); Built gets no timeout and stays raised.
                _timeOutInfo[Moment.LevelUp] = new TimeOutInfo(60, TimeOutStyle.Decrement);
                _timeOutInfo[Moment.Reward] = new TimeOutInfo(60, TimeOutStyle.FullReset);
            }

            public int Raised(Moment moment) { return FlagsRaised(moment); }

            /// <summary>
            /// Each Built flag asks for a notice to the manager 5 seconds later, and a later
            /// request replaces one still pending.
            /// </summary>
            protected override void HandleFlagAdd(Moment moment)
            {
                if (moment == Moment.Built)
                {
                    DelayedNotice(5);
                }
            }
        }

        /// <summary>
        /// Counts notices with none of the real manager's gates, so the flagging's timing can be
        /// checked alone.
        /// </summary>
        private class CountingManager : IRatingRequestManager
        {
            public int Notices;
            public void NotifyInterestingEvent() { Notices++; }
        }

        /// <summary>
        /// Jumps the game clock and runs one frame so that scheduled timeouts and delayed notices
        /// get a chance to fire.
        /// </summary>
        private static void PassGameTime(double seconds)
        {
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(seconds));
            EngineLoop.RunFrame();
        }

        /// <summary>Runs the frames of the popup's random wait (at most 7 s) and a little more.</summary>
        private static void RunPopupWait()
        {
            EngineLoop.RunFrames(8 * 30);
        }

        /// <summary>
        /// Opens both gates a fresh manager needs before it may show a popup: an event token makes
        /// the player interesting, and 60 seconds of real time make the session long enough.
        /// </summary>
        private RatingManager InterestedPlayer()
        {
            RatingManager manager = new RatingManager(Start(), new Messenger());
            EdwinServerEventHandler.ReceiveEventToken(Guid.NewGuid().ToString());
            EngineLoop.PassRealTime(60);
            return manager;
        }

        [Fact]
        public void ATriggerLeadsToThePopupAndItsYesRatesTheAppAndStoresTheVersion()
        {
            CIGGameStart game = Start();
            Messenger messenger = new Messenger();
            RatingManager manager = new RatingManager(game, messenger);
            new Flagging(messenger, manager);
            EdwinServerEventHandler.ReceiveEventToken(Guid.NewGuid().ToString());
            EngineLoop.PassRealTime(60);

            // Built raises a flag whose 5-second delayed notice reaches the manager after the time
            // jump; the popup then appears once its wait has run.
            messenger.Send(new InterestingRatingTriggerEvent<Moment>(Moment.Built));
            PassGameTime(5);
            RunPopupWait();
            // Yes opens the store page for the package id, logs one screen and marks the user as
            // reviewed.
            manager.Answer(true);

            Assert.Equal(new[] { "market://details?id=com.example.city" }, NativeDevice.OpenedStorePages);
            Assert.Equal(new[] { "rating_rate_game" }, GoogleAnalytics.ScreensLogged);
            Assert.True(manager.UserHasReviewed);
            Restart();
            // A new manager after Restart still reports reviewed, so the answer is kept in storage
            // and not only on the instance.
            Assert.True(new RatingManager(game, new Messenger()).UserHasReviewed);
        }

        [Fact]
        public void NoClearsTheInterestAndThePopupWaitsAWeek()
        {
            RatingManager manager = InterestedPlayer();
            manager.NotifyInterestingEvent();
            RunPopupWait();
            Action<bool> answer = manager.Answer;
            // Answer is cleared before the kept callback is called, so a non-null Answer later can
            // only come from a new popup.
            manager.Answer = null;
            answer(false);
            Assert.False(manager.UserInterestingForReview);

            // A new token makes the player interesting again, yet no popup follows because one was
            // shown less than a week ago.
            EdwinServerEventHandler.ReceiveEventToken(Guid.NewGuid().ToString());
            manager.NotifyInterestingEvent();
            RunPopupWait();
            Assert.Null(manager.Answer);

            // Backdating the stored last-shown time by eight days lets the next attempt show.
            IXBERO.Storage.Storage.Get(IXBERO.Storage.StorageLifecycle.Player).Root["LastShown_persistentkey"] = DateTime.UtcNow.AddDays(-8).ToString();
            manager.NotifyInterestingEvent();
            RunPopupWait();
            Assert.NotNull(manager.Answer);
        }

        [Theory]
        [InlineData("not interesting")]
        [InlineData("short session")]
        [InlineData("reviewed")]
        public void NoPopupWhenAGateIsClosed(string gate)
        {
            RatingManager manager = new RatingManager(Start(), new Messenger());
            // Each case opens every gate but the one named: no token, no 60 seconds, or an earlier
            // yes. In the reviewed case the last-shown time is backdated so that only the review
            // gate stays shut.
            if (gate != "not interesting")
            {
                EdwinServerEventHandler.ReceiveEventToken(Guid.NewGuid().ToString());
            }
            if (gate != "short session")
            {
                EngineLoop.PassRealTime(60);
            }
            if (gate == "reviewed")
            {
                manager.NotifyInterestingEvent();
                RunPopupWait();
                manager.Answer(true);
                manager.Answer = null;
                IXBERO.Storage.Storage.Get(IXBERO.Storage.StorageLifecycle.Player).Root["LastShown_persistentkey"] = DateTime.UtcNow.AddDays(-8).ToString();
            }

            manager.NotifyInterestingEvent();
            RunPopupWait();

            Assert.Null(manager.Answer);
        }

        [Fact]
        public void AnAttemptThatFindsNoConvenientMomentEndsAndALaterOneCanShow()
        {
            RatingManager manager = InterestedPlayer();
            // While no moment is convenient, the attempt ends within the frames run here without a
            // popup, and a later attempt starts afresh.
            manager.Convenient = false;
            manager.NotifyInterestingEvent();
            EngineLoop.RunFrames(38 * 30);
            Assert.Null(manager.Answer);

            manager.Convenient = true;
            manager.NotifyInterestingEvent();
            RunPopupWait();
            Assert.NotNull(manager.Answer);
        }

        [Fact]
        public void WithTheBehaviourGoneTheAttemptIsReported()
        {
            CIGGameStart game = Start();
            EdwinServerEventHandler.ReceiveEventToken(Guid.NewGuid().ToString());
            EngineLoop.PassRealTime(60);
            RatingManager manager = new RatingManager(game, new Messenger());
            // The behaviour is destroyed after the manager is built, so the attempt cannot start
            // its coroutine and logs the error checked below instead of throwing.
            UnityEngine.Object.DestroyImmediate(game.gameObject);

            manager.NotifyInterestingEvent();

            Assert.Contains("MonoBehaviour has been destroyed, cannot start RatedCoroutine", Errors);
        }

        [Fact]
        public void FlagsTimeOutByTheirStyleAndOthersStayRaised()
        {
            Start();
            Messenger messenger = new Messenger();
            Flagging flagging = new Flagging(messenger, new CountingManager());
            // Trace: each moment is flagged at 0 s and again at 30 s, so LevelUp holds 2. At 61 s
            // the first LevelUp flag's 60 s is up and Decrement drops one, leaving 1. Reward's
            // FullReset drops both, leaving 0, and Built has no timeout and keeps 2.
            foreach (Moment moment in new[] { Moment.LevelUp, Moment.Reward, Moment.Built })
            {
                messenger.Send(new InterestingRatingTriggerEvent<Moment>(moment));
            }
            PassGameTime(30);
            foreach (Moment moment in new[] { Moment.LevelUp, Moment.Reward, Moment.Built })
            {
                messenger.Send(new InterestingRatingTriggerEvent<Moment>(moment));
            }
            Assert.Equal(2, flagging.Raised(Moment.LevelUp));

            PassGameTime(31);

            Assert.Equal(1, flagging.Raised(Moment.LevelUp));
            Assert.Equal(0, flagging.Raised(Moment.Reward));
            Assert.Equal(2, flagging.Raised(Moment.Built));
        }

        [Fact]
        public void ALaterNoticeReplacesThePendingOne()
        {
            Start();
            Messenger messenger = new Messenger();
            CountingManager manager = new CountingManager();
            new Flagging(messenger, manager);

            // Trace: a notice is due at 5 s, then replaced by one due at 8 s. At 6 s none has
            // arrived, so the first was dropped; at 9 s exactly one has.
            messenger.Send(new InterestingRatingTriggerEvent<Moment>(Moment.Built));
            PassGameTime(3);
            messenger.Send(new InterestingRatingTriggerEvent<Moment>(Moment.Built));
            PassGameTime(3);
            Assert.Equal(0, manager.Notices);
            PassGameTime(3);
            Assert.Equal(1, manager.Notices);
        }
    }
}
