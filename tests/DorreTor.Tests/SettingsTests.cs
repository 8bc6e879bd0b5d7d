/*
 * Checks when Common schedules the next automatic change, and how ApiWeather and ApiCity read the
 * weather feed's answers. The timer test overwrites RegistryHelper.LastAutoChangedTime and
 * restores it at the end.
 */
using System;
using DorreTor.Api;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The auto-change timing, the sources the settings page saves and uploads, and the weather feed's answers.
    /// </summary>
    // Mono keeps a registry key in one file that each open handle rewrites: tests that write
    // HKCU\Software\DorreTor run one at a time.
    [Collection("Registry")]
    public class SettingsTests
    {
        [Fact]
        public void NextChangeIsTheFirstSlotFromMidnightNotBeforeNow()
        {
            var day = new DateTime(2024, 5, 6);
            // Slots are counted from midnight in steps of the interval: with 900 s, 10:07:30 goes
            // to the 10:15 slot and 10:00 exactly stays 10:00, while with 7200 s, 23:30 rolls over
            // to the next midnight.
            Assert.Equal(day.AddHours(10).AddMinutes(15), Common.CalculateNextTime(day.AddHours(10).AddMinutes(7).AddSeconds(30), 900));
            Assert.Equal(day.AddHours(10), Common.CalculateNextTime(day.AddHours(10), 900));
            Assert.Equal(day.AddDays(1), Common.CalculateNextTime(day.AddHours(23).AddMinutes(30), 7200));
        }

        [Fact]
        public void TimerCountsHourlyIntervalsFromTheLastChangeAndWaitsFiveSecondsWhenOverdue()
        {
            long saved = RegistryHelper.LastAutoChangedTime;
            try
            {
                // A last change two days back is overdue, so a one-hour interval gives the fixed
                // 5-second wait, while a 900 s interval is only held between 0 and 900.
                RegistryHelper.LastAutoChangedTime = DateTime.Now.AddDays(-2).Ticks;
                Assert.Equal(5, Common.CalculateNextTimeTotalSeconds(3600));
                var wait = Common.CalculateNextTimeTotalSeconds(900);
                Assert.InRange(wait, 0.001, 900);

                // With the last change just now, the wait stays within one interval.
                RegistryHelper.LastAutoChangedTime = DateTime.Now.Ticks;
                Assert.InRange(Common.CalculateNextTimeTotalSeconds(3600), 0.001, 3600);
            }
            finally
            {
                // Restoring the saved ticks puts the real last-change time back in the registry.
                RegistryHelper.LastAutoChangedTime = saved;
            }
        }

        [Fact]
        public void WeatherAnswersParseWithAndWithoutAirQuality()
        {
            const string condition = @"""condition"":{""image"":""http://w/1.png"",""temp"":""25"",""low"":""18"",""high"":""28"",""text"":""晴"",""wind"":""北风3级"",""humidity"":""40%""}";
            var weather = JsonParser.Parse<ApiWeather>(@"{""city"":""北京""," + condition + @",""aqi"":{""aqi"":""80"",""info"":""良"",""pm2_5"":""55""}}");
            Assert.Equal("北京", weather.city);
            Assert.Equal("http://w/1.png", weather.condition.image);
            Assert.Equal("18", weather.condition.low);
            Assert.Equal("55", weather.aqi.pm2_5);
            // WeatherWindow leaves the air-quality lines out when there is no aqi.
            Assert.Null(JsonParser.Parse<ApiWeather>(@"{""city"":""北京""," + condition + "}").aqi);

            // Cities nest three levels through childs, and the innermost level, having no childs,
            // must read as null rather than an empty array.
            var cities = JsonParser.Parse<ApiCity[]>(@"[{""id"":""101"",""name"":""北京"",""childs"":[{""id"":""10101"",""name"":""北京"",""childs"":[{""id"":""1010101"",""name"":""海淀""}]}]}]");
            Assert.Equal("1010101", cities[0].childs[0].childs[0].id);
            Assert.Equal("海淀", cities[0].childs[0].childs[0].name);
            Assert.Null(cities[0].childs[0].childs[0].childs);
        }
    }
}
