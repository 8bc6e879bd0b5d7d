/*
 * Exception subclass whose only content is the message it passes to Exception.
 */
using System;

namespace DorreTor.Module
{
    public class ChineseCalendarException : Exception
    {
        public ChineseCalendarException(string msg): base(msg)
        {

        }
    }
}
