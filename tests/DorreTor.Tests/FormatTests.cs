using System;
using DorreTor.Game.FlipCard;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class FormatTests
    {
        [Fact]
        public void FormatTimeShowsEachReachedUnitWithItsRemainder()
        {
            Assert.Equal("1分30秒", TimeSpan.FromSeconds(90).FormatTime());
            Assert.Equal("1小时0分5秒", TimeSpan.FromSeconds(3605).FormatTime());
            Assert.Equal("0秒", TimeSpan.FromMilliseconds(500).FormatTime());
            Assert.Equal("0秒", TimeSpan.FromSeconds(-3).FormatTime());
        }

        [Fact]
        public void TimingCountsStepsAndKeepsTimeAcrossPauses()
        {
            var timing = new Timing().Create().Start().Step(2).Step(3);
            System.Threading.Thread.Sleep(20);
            timing.Pause();
            var paused = timing.Time();
            System.Threading.Thread.Sleep(20);
            Assert.Equal(5, timing.Step());
            Assert.True(paused >= 10);
            Assert.Equal(paused, timing.Time());
            Assert.Equal("0秒", timing.Second());
        }
    }
}
