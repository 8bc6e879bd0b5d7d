/*
 * Checks FormatTime: each reached unit is shown with its remainder, so 3605 seconds gives 1 hour,
 * 0 minutes, 5 seconds, and under a second or a negative span gives 0 seconds.
 */
using System;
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
    }
}
