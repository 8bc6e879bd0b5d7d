/*
 * Measures play time with Environment.TickCount and counts steps. _last is the tick at which
 * timing resumed, with 0 meaning paused, and _time holds the milliseconds banked by earlier Pause
 * calls.
 */
using System;

namespace DorreTor.Game.FlipCard
{
    public class Timing
    {
        private long _last;
        private long _time;
        private int _step;

        public Timing Create()
        {
            _last = 0L;
            _time = 0L;
            _step = 0;
            return this;
        }

        public Timing Start()
        {
            // A call while already running is ignored, so repeated Start calls do not restart the
            // current span.
            if (_last == 0L)
            {
                _last = Environment.TickCount;
            }
            return this;
        }        

        public Timing Pause()
        {
            if (_last != 0L)
            {
                // Banks the running span into _time and marks the clock paused.
                _time += Environment.TickCount - _last;
                _last = 0L;
            }
            return this;
        }

        public Timing Step(int s)
        {
            _step += s;
            return this;
        }

        public long Time()
        {
            if (_last != 0L)
            {
                // While running, the time is the banked total plus the current span.
                return _time + Environment.TickCount - _last;
            }
            return _time;
        }

        public int Step()
        {
            return _step;
        }

        public string Second()
        {            
            // Successive divisors for seconds, minutes, hours, days and months; whatever remains
            // is counted in the sixth unit.
            var sizes = new[] {60, 60, 24, 30, 12};
            var units = new[] {"秒", "分", "小时", "天", "月", "年"};
            var second = Time()/1000L;
            if (second == 0L)
            {
                return $"{second}{units[0]}";
            }
            var text = "";
            for (var i = 0; i < sizes.Length; i++)
            {
                var t = sizes[i];
                // Zero units are omitted, and each new unit is prepended. For 3725 s: 5 s remains,
                // then 62 minutes give 2 min, then 1 hour, producing 1小时2分5秒.
                if ((second%t) != 0L)
                {
                    text = $"{second%t}{units[i]}{text}";
                }
                second /= t;
                if (second == 0L)
                {
                    break;
                }
            }
            if (second > 0L)
            {
                text = $"{second}{units[units.Length - 1]}{text}";
            }
            return text;
        }
    }
}
