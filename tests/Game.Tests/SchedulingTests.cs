/*
 * Exercises the game clock, the frame-driven Scheduler, and the CoTask and CoYield wrappers that
 * let one coroutine body run on either the game's scheduler or Unity's. Routines are built from
 * Steps, which writes "name:i" to a shared log each time it resumes, so the log shows how far
 * every routine got. EngineLoop moves the frames forward by hand. The clock tests compare with
 * real time and allow some slack for the time the test itself takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXBERO.Scheduling;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class SchedulingTests : GameTest
    {
        private class Operation : AsyncOperation
        {
            public void Complete()
            {
                // Lets the test decide when a routine waiting on this operation may continue.
                isDone = true;
            }
        }

        private static IEnumerator Steps(List<string> log, string name, params object[] yields)
        {
            // Writes name:0 before the first yield and name:i+1 after yield i returns; Steps(log,
            // "a", null, null) writes a:0, a:1, a:2.
            log.Add(name + ":0");
            for (int i = 0; i < yields.Length; i++)
            {
                yield return yields[i];
                log.Add(name + ":" + (i + 1));
            }
        }

        [Fact]
        public void GameTimeContinuesAcrossARestart()
        {
            Start();
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(100));
            double before = Timing.time;

            Restart();

            // Game time is kept across the restart, including the 100-second jump, allowing up to
            // 5 seconds for the restart itself.
            Assert.InRange(Timing.time, before, before + 5);
        }

        [Fact]
        public void ScaleChangeRebasesWithoutAJumpAndJumpsMoveTheOffset()
        {
            Start();
            Timing.Instance.MakeTimeJump(TimeSpan.FromHours(1));
            double before = Timing.time;
            Timing.scale = 4;
            // Changing the scale rebases the clock, so game time does not jump when the rate
            // changes.
            Assert.InRange(Timing.time, before, before + 1);
            Assert.Equal(4f, Time.timeScale);
            Timing.scale = 10;
            // A game scale of 10 sets the engine's time scale to only 5.
            Assert.Equal(5f, Time.timeScale);

            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(-30));
            // A negative jump moves game time back by about 30 seconds, allowing one second for
            // time passing meanwhile.
            Assert.InRange(Timing.time, before - 31, before - 29 + 1);
        }

        [Fact]
        public void ToUtcAndYmdhmsConversions()
        {
            Start();
            DateTime utc = Timing.ToUtc(Timing.time);
            Assert.InRange((DateTime.UtcNow - utc).TotalSeconds, -1, 1);
            Timing.scale = 4;
            // At scale 4, a point 3600 game seconds ahead is 3600 / 4 = 900 real seconds ahead.
            Assert.InRange((Timing.ToUtc(Timing.time + 3600) - DateTime.UtcNow).TotalSeconds, 899, 901);

            long expected = new DateTime(2024, 3, 5, 6, 7, 8, DateTimeKind.Local).ToUniversalTime().Ticks / TimeSpan.TicksPerSecond;
            // Reads a 14-digit local timestamp and returns UTC seconds; input that is too short or
            // contains non-digits gives 0.
            Assert.Equal(expected, Timing.ConvertYMDhmsToUtc("20240305060708"));
            Assert.Equal(0, Timing.ConvertYMDhmsToUtc("2024-03"));
            Assert.Equal(0, Timing.ConvertYMDhmsToUtc("2024030506xx08"));
        }

        [Fact]
        public void ASpeedUpEndingInThePastIsRefusedAndOneThatEndsIsFoldedIntoTheClockOnRestart()
        {
            Start();
            TimingScaleRestore.Instance.SetScaleUntil(3, DateTime.UtcNow.AddSeconds(-1));
            // An end time already in the past is refused and the scale stays at 1.
            Assert.Equal(1, Timing.Instance.GameScale);
            TimingScaleRestore.Instance.SetScaleUntil(1000, DateTime.UtcNow.AddMilliseconds(200));
            Thread.Sleep(400);
            double scaled = Timing.time;
            // 200 ms at 1000x is about 200 game seconds, so more than 150 must have passed by the
            // time the sleep ends.
            Assert.True(scaled > 150, "scaled clock runs at 1000x: " + scaled);

            Restart();

            Assert.Equal(1, Timing.Instance.GameScale);
            double after = Timing.time;
            // After the restart, the time gained during the speed-up is kept, and the scale is
            // back to 1.
            Assert.InRange(after, 150, scaled + 5);
            Thread.Sleep(50);
            // At scale 1, 50 ms of sleep adds well under one second.
            Assert.InRange(Timing.time - after, 0, 1);
        }

        [Fact]
        public void SchedulerRunsRoutinesOnGameTimeOperationsAndNesting()
        {
            Start();
            var log = new List<string>();
            var op = new Operation();
            Scheduler.Instance.StartRoutine(Steps(log, "timed", Timing.time + 60));
            Scheduler.Instance.StartRoutine(Steps(log, "op", op));
            Scheduler.Instance.StartRoutine(Steps(log, "outer", Steps(log, "inner", null, null)));
            // Starting a routine runs it up to its first yield at once, and the outer routine
            // starts its inner one right away.
            Assert.Equal(new[] { "timed:0", "op:0", "outer:0", "inner:0" }, log);

            EngineLoop.RunFrames(3);
            Assert.Contains("outer:1", log);
            // The outer routine continues only after the inner one has finished both of its steps.
            Assert.True(log.IndexOf("inner:2") < log.IndexOf("outer:1"));
            // Neither the unfinished operation nor the game time 60 seconds ahead has let its
            // routine continue yet.
            Assert.DoesNotContain("op:1", log);
            Assert.DoesNotContain("timed:1", log);

            op.Complete();
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(61));
            EngineLoop.RunFrame();
            Assert.Contains("op:1", log);
            Assert.Contains("timed:1", log);
        }

        [Fact]
        public void StoppedRoutinesEndAndNextFrameActionsRun()
        {
            Start();
            var log = new List<string>();
            IEnumerator routine = Steps(log, "a", null, null);
            Scheduler.Instance.StartRoutine(routine);
            Scheduler.Instance.StopRoutine(routine);
            bool ran = false;
            Scheduler.Instance.ExecuteNextFrame(() => ran = true);
            Assert.False(ran);
            EngineLoop.RunFrames(2);
            Assert.True(ran);
            // The routine stopped right after starting never continues past its first entry.
            Assert.Equal(new[] { "a:0" }, log);
            Assert.Throws<SchedulerException>(() =>
            {
                IEnumerator twice = Steps(log, "b", 1e9);
                Scheduler.Instance.StartRoutine(twice);
                // Starting the same enumerator twice throws; the yield of 1e9 keeps the first run
                // waiting so that it is still running.
                Scheduler.Instance.StartRoutine(twice);
            });
        }

        private static IEnumerator StopsTheOthers(List<string> log, string name, List<IEnumerator> routines)
        {
            yield return null;
            log.Add(name);
            // Stops every routine in the list that is still running.
            routines.FindAll(Scheduler.Instance.IsRunning).ForEach(Scheduler.Instance.StopRoutine);
            yield return null;
            log.Add(name + " again");
        }

        [Fact]
        public void ARoutineStoppedEarlierInTheFrameIsNotAdvanced()
        {
            Start();
            var log = new List<string>();
            var routines = new List<IEnumerator>();
            routines.Add(StopsTheOthers(log, "a", routines));
            routines.Add(StopsTheOthers(log, "b", routines));
            routines.ForEach(Scheduler.Instance.StartRoutine);

            EngineLoop.RunFrames(3);

            // Only the routine that runs first in the frame writes to the log; the other one was
            // stopped before its turn in that frame and never moves on.
            Assert.Equal(2, log.Count);
            Assert.Equal(log[0] + " again", log[1]);
        }

        [Fact]
        public void StoppingTheOnlyWaiterOfAChildResumesItsOwnWaiters()
        {
            Start();
            var log = new List<string>();
            IEnumerator middle = Steps(log, "middle", Steps(log, "leaf", 1e9));
            Scheduler.Instance.StartRoutine(Steps(log, "top", middle));

            // The top routine waits on middle, which waits on leaf, and leaf is held by a very
            // distant time.
            Scheduler.Instance.StopRoutine(middle);
            EngineLoop.RunFrame();

            // Stopping middle lets top continue on the next frame, while leaf stays where it was.
            Assert.Contains("top:1", log);
            Assert.DoesNotContain("middle:1", log);
            Assert.DoesNotContain("leaf:1", log);
        }

        [Fact]
        public void RoutinesOfADestroyedObjectStop()
        {
            Start();
            var log = new List<string>();
            var go = new GameObject("owner");
            Scheduler.Instance.StartRoutine(Steps(log, "a", null, null), go);
            Scheduler.Instance.StartRoutine(Steps(log, "b", null, null), go);
            // Telling the scheduler the owner is gone stops both of its routines before they can
            // continue.
            Scheduler.Instance.DestroyedGameObject(go);
            EngineLoop.RunFrames(3);
            Assert.Equal(new[] { "a:0", "b:0" }, log);

            Scheduler.Instance.StartRoutine(Steps(log, "c", null, null), go);
            // This time the object is destroyed without telling the scheduler; its routine does
            // not continue and an error is logged.
            UnityEngine.Object.DestroyImmediate(go);
            EngineLoop.RunFrame();
            Assert.DoesNotContain("c:1", log);
            Assert.Contains(Errors, e => e.Contains("has been destroyed"));
        }

        private static IEnumerator<IYieldStatement> Task(List<string> log, bool fail)
        {
            log.Add("begin");
            yield return CoYield.NextFrame();
            log.Add("after frame");
            // A CoReturn ends the task with a result or an error, so the line after it never runs.
            yield return fail ? CoReturn.Error("broken") : CoReturn.Result(42);
            log.Add("never");
        }

        [Fact]
        public void CoTaskGivesItsResultOrErrorOnBothSchedulers()
        {
            Start();
            foreach (IScheduler scheduler in new IScheduler[] { new IXBEROScheduler(Scheduler.Instance), new UnityScheduler() })
            {
                var log = new List<string>();
                var ok = CoTask<int, string>.CreateAndStart(Task(log, false), scheduler);
                var bad = CoTask<int, string>.CreateAndStart(Task(log, true), scheduler);
                // The task counts as running straight after it is created.
                Assert.True(ok.Running);
                EngineLoop.RunFrames(3);
                Assert.True(ok.IsDone && bad.IsDone);
                Assert.Equal(42, ok.Result);
                Assert.Null(ok.Error);
                Assert.Equal("broken", bad.Error);
                Assert.DoesNotContain("never", log);
            }
        }

        [Fact]
        public void CoTaskOfTheWrongReturnTypeThrowsAndPausedTasksWait()
        {
            Start();
            var log = new List<string>();
            // The task expects a string result, but Task returns the int 42.
            var task = new CoTask<string>(Task(log, false));
            task.Start(new IXBEROScheduler(Scheduler.Instance));
            task.Pause();
            // While paused, the task does not get past its next-frame wait.
            EngineLoop.RunFrames(2);
            Assert.DoesNotContain("after frame", log);
            task.Unpause();
            EngineLoop.RunFrames(2);
            // Once unpaused, the int result does not match the string type, and an error is
            // logged.
            Assert.Contains(Errors, e => e.Contains("Type missmatch"));
        }

        private static IEnumerator<IYieldStatement> Fetch(UnityWebRequest request, List<string> log)
        {
            yield return CoYield.On(request);
            log.Add("answer in: " + request.isDone);
        }

        [Fact]
        public void ARoutineWaitingOnAWebRequestResumesWhenItIsDoneOnBothSchedulers()
        {
            Start();
            foreach (IScheduler scheduler in new IScheduler[] { new IXBEROScheduler(Scheduler.Instance), new UnityScheduler() })
            {
                var log = new List<string>();
                // Port 0 lets the system pick a free port. The listener accepts the connection but
                // never answers, so the request stays pending.
                var server = new TcpListener(IPAddress.Loopback, 0);
                server.Start();
                UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/");
                request.SendWebRequest();
                scheduler.StartCoroutine(Fetch(request, log));
                EngineLoop.RunFrames(3);
                Assert.Empty(log);

                // Stopping the listener ends the request, and the routine continues with the
                // request marked done.
                server.Stop();
                RunUntil(() => log.Count > 0);
                Assert.Equal(new[] { "answer in: True" }, log);
            }
        }

        [Fact]
        public void CoYieldKindsMapToEachScheduler()
        {
            Start();
            var wait = new WaitForSeconds(1);
            IEnumerator busy = Steps(new List<string>(), "x", null);
            // A Unity wait object is passed to Unity as it is.
            Assert.Same(wait, CoYield.On(wait).UnityYieldable());
            // A number is a point in game time for the game's scheduler, and Unity has no matching
            // yield for it.
            Assert.Equal(12.5, CoYield.On(12.5).IXBEROYieldable());
            Assert.Null(CoYield.On(12.5).UnityYieldable());
            // The game's scheduler treats null as a wait for the next frame.
            Assert.Null(CoYield.NextFrame().IXBEROYieldable());
            Assert.Same(busy, CoYield.On(busy).IXBEROYieldable());
            // On Unity, a nested enumerator has to be started as a Coroutine on the given object;
            // with no object, the call throws.
            Assert.IsType<Coroutine>(CoYield.On(busy).UnityYieldable(Scheduler.Instance));
            Assert.Throws<Exception>(() => CoYield.On(busy).UnityYieldable());
            // A float becomes a WaitForSeconds on the game's scheduler, while the double 12.5
            // above stays a point in game time.
            Assert.IsType<WaitForSeconds>(CoYield.On(2f).IXBEROYieldable());
        }
    }
}
