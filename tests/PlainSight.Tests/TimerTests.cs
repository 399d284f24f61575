/*
 * Checks Timer and the shared TimerManager singleton that advances it: a timer counts only while
 * started, reports its progress as Delta from 0 to 1 for lerps, and calls its expiry handler once,
 * while Add schedules a one-off callback. Each Advance updates the manager by the given elapsed
 * milliseconds.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace PlainSight.Tests
{
    public class TimerTests
    {
        /// <summary>
        /// Only elapsed time is set; the total game time stays zero.
        /// </summary>
        static void Advance(float milliseconds)
        {
            TimerManager.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
        }

        [Fact]
        public void StartedTimerLerpsAndExpiresOnce()
        {
            int expired = 0;
            Timer t = new Timer();
            t.MillisecondsUntilExpire = 200;
            t.OnTimerExpired += x => expired++;

            // Time passing before Start does not move the timer.
            Advance(100);
            Assert.False(t.Running);
            Assert.Equal(0f, t.Delta);

            t.Start();
            Advance(50);
            Assert.True(t.Running);
            // 50 of 200 ms gives Delta 0.25; lerping from 10 to 0 gives 10 - 10 * 0.25 = 7.5, and
            // black to white gives 63 of 255 per channel.
            Assert.Equal(0.25f, t.Delta, 3);
            Assert.Equal(7.5f, t.FloatLerp(10f, 0f), 3);
            Assert.Equal(new Color(63, 63, 63, 255), t.ColorLerp(Color.Black, Color.White));

            Advance(150);
            Assert.True(t.Expired);
            Assert.False(t.Running);
            Assert.Equal(1, expired);
            Assert.Equal(Color.White, t.ColorLerp(Color.Black, Color.White));

            // Time after expiry calls the handler no more.
            Advance(500);
            Assert.Equal(1, expired);
        }

        [Fact]
        public void StopPausesAndStartOnAnExpiredTimerBeginsAgain()
        {
            int expired = 0;
            Timer t = new Timer();
            t.MillisecondsUntilExpire = 100;
            t.OnTimerExpired += x => expired++;
            t.Start();
            Advance(60);
            t.Stop();
            // Stop keeps the 60 ms already run, so the 40 ms after the restart make up the 100 ms
            // and expire it.
            Advance(100);
            Assert.False(t.Expired);
            t.Start();
            Advance(40);
            Assert.Equal(1, expired);

            // Starting an expired timer sets Delta back to 0 and runs the full 100 ms again.
            t.Start();
            Assert.Equal(0f, t.Delta);
            Advance(100);
            Assert.Equal(2, expired);
        }

        [Fact]
        public void AddCallsTheHandlerAfterTheTime()
        {
            bool called = false;
            // The handler waits for 30 ms: after 20 it has not run, after 40 it has.
            TimerManager.Instance.Add(30, x => called = true);
            Advance(20);
            Assert.False(called);
            Advance(20);
            Assert.True(called);
        }
    }
}
