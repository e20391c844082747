using System;
using System.Collections;
using System.Threading;
using IXBERO.Scheduling;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SchedulingTests : GameTest
    {
        [Fact]
        public void GameTimeContinuesAcrossARestart()
        {
            Start();
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(100));
            double before = Timing.time;

            Restart();

            Assert.InRange(Timing.time, before, before + 5);
        }
    }
}
