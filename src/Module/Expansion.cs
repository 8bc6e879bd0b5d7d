/*
 * Small helper extensions: running an action over each item of a sequence, formatting a TimeSpan
 * with Chinese unit labels, and a typed resource lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DorreTor.Module
{
    public static class Expansion
    {
        /// <summary>
        /// Items are visited in enumeration order. A null source throws when foreach starts.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T> act)
        {
            foreach (var item in source)
            {
                act.Invoke(item);
            }
        }

        /// <summary>
        /// Each unit is added once the total span reaches it, so lower units appear even when zero.
        /// For example, 90 seconds gives "1分30秒", and 1 day 5 minutes gives "1天0小时5分0秒".
        /// </summary>
        public static string FormatTime(this TimeSpan span)
        {
            var builder = string.Empty;
            if (span.TotalDays >= 1)
            {
                builder += span.Days + "天";
            }
            if (span.TotalHours >= 1)
            {
                builder += span.Hours + "小时";
            }
            if (span.TotalMinutes >= 1)
            {
                builder += span.Minutes + "分";
            }
            if (span.TotalSeconds >= 1)
            {
                builder += span.Seconds + "秒";
            }
            // Spans under one second, including negative ones, reach this point empty.
            if (string.IsNullOrWhiteSpace(builder))
            {
                builder = "0秒";
            }
            return builder;
        }

        /// <summary>
        /// Throws if the key is not found or the resource is not a T.
        /// </summary>
        public static T FindResource<T>(this FrameworkElement root, string key)
        {
            return (T)root.FindResource(key);
        }
    }
}
