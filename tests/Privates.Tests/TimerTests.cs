/*
 * Drives the shared TimerManager with fixed-length frames. It checks how plain, manual and
 * stopwatch timers and a staged TimerArray turn elapsed milliseconds into Delta, Running, Started
 * and Expired.
 */
using System;
using System.Collections.Generic;
using IxvaZa.Utility;
using Microsoft.Xna.Framework;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// Timers count the frames TimerManager advances; manual timers count their own Update calls;
    /// a TimerArray moves through its stages as the manager ticks.
    /// </summary>
    public class TimerTests
    {
        static GameTime Frame(double milliseconds)
        {
            // Both elapsed values carry the frame length while the totals stay zero, so only the
            // per-frame step matters.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds), TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        static void Tick(int frames, double milliseconds)
        {
            for (int i = 0; i < frames; i++)
                TimerManager.Instance.Update(Frame(milliseconds));
        }

        [Fact]
        public void StartedTimerCountsManagerFramesAndExpires()
        {
            Timer timer = new Timer();
            timer.MillisecondsUntilExpire = 100;
            timer.Start();

            // Five 10 ms frames are 50 of the 100 ms, so Delta reads 0.5.
            Tick(5, 10);
            // An Update call on a timer the manager advances counts nothing more.
            timer.Update(Frame(10));
            Assert.True(timer.Running);
            Assert.False(timer.Expired);
            Assert.Equal(0.5f, timer.Delta, 3);

            // Five more frames bring it to 100 ms, so the timer stops and Delta holds at 1.
            Tick(5, 10);
            Assert.False(timer.Running);
            Assert.True(timer.Expired);
            Assert.Equal(1f, timer.Delta);
        }

        [Fact]
        public void ManualTimerCountsOnlyItsOwnUpdates()
        {
            Timer timer = new Timer();
            timer.MillisecondsUntilExpire = 40;
            timer.StartManual();

            // The manager's 100 ms leave a manual timer untouched; only its own two 20 ms updates
            // reach the 40 ms span.
            Tick(10, 10);
            Assert.Equal(0f, timer.Delta);

            timer.Update(Frame(20));
            Assert.Equal(0.5f, timer.Delta, 3);
            timer.Update(Frame(20));
            Assert.True(timer.Expired);
        }

        [Fact]
        public void StopwatchWaitsBeforeItsSpan()
        {
            StopwatchTimer timer = new StopwatchTimer();
            timer.MillisecondsUntilStart = 50;
            timer.MillisecondsUntilExpire = 100;
            timer.Start();

            // At 40 ms the 50 ms wait is not over, so the timer runs but has not started. At 100
            // ms it is 50 ms into its 100 ms span, giving Delta 0.5. At 150 ms it expires with
            // Started still true.
            Tick(4, 10);
            Assert.True(timer.Running);
            Assert.False(timer.Started);
            Assert.Equal(0f, timer.Delta);

            Tick(6, 10);
            Assert.True(timer.Started);
            Assert.Equal(0.5f, timer.Delta, 3);

            Tick(5, 10);
            Assert.True(timer.Expired);
            Assert.True(timer.Started);
        }

        class RecordingArray : TimerArray
        {
            /// <summary>
            /// Records the stage hooks in the order the base class calls them.
            /// </summary>
            public readonly List<string> Log = new List<string>();

            public RecordingArray() : base(DeltaStyle.Linear) { }

            public override void OnStageStart(string stage) { Log.Add("start " + stage); }
            public override void OnStageEnd(string stage) { Log.Add("end " + stage); }
        }

        [Fact]
        public void TimerArrayRunsItsStagesAsTheManagerTicks()
        {
            RecordingArray array = new RecordingArray();
            array.AddStage("first", 30);
            array.AddStage("second", 30);
            array.Start();

            // There are two 30 ms stages. After 40 ms the array is 10 ms into the second, and by
            // 80 ms both stages' 60 ms are done.
            Tick(4, 10);
            Assert.Equal("second", array.Stage);
            Assert.False(array.Expired);

            Tick(4, 10);
            Assert.True(array.Expired);
            Assert.Equal(new[] { "start first", "end first", "start second", "end second" }, array.Log);
        }
    }
}
