/*
 * Small helpers the WPF app calls on plain types: empty text, an enum's or device type's display
 * name, running an action on each item, the item with the largest key, a total of durations, the
 * first day of a week or month and the week of the month (weeks start on Monday), a whole number,
 * a secure password's text and the points a scenario gives for an event (0 when it gives none).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace ObreFen.Common
{
    public static class WpfExtensions
    {
        public static bool Empty(this string value) => string.IsNullOrEmpty(value);

        public static string GetEnumDescription(this Enum value) => LocalizationHelper.GetEnumDescription(value);

        public static string GetEnumDescription<T>(this T? value) where T : struct, Enum => value.HasValue ? LocalizationHelper.GetEnumDescription(value.Value) : string.Empty;

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        public static T MaxObject<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) => items.OrderByDescending(key).FirstOrDefault();

        public static DateTime StartOfWeek(this DateTime value, DayOfWeek firstDay) => value.Date.AddDays(-((7 + (value.DayOfWeek - firstDay)) % 7));

        public static DateTime StartOfMonth(this DateTime value) => new DateTime(value.Year, value.Month, 1);

        public static int WeekNumberOfMonth(this DateTime value) => (value.Day - 1 + ((int)value.StartOfMonth().DayOfWeek + 6) % 7) / 7 + 1;

        public static TimeSpan Sum<T>(this IEnumerable<T> items, Func<T, TimeSpan> selector) => TimeSpan.FromTicks(items.Sum(x => selector(x).Ticks));

        public static string GetLocalizedName(this DeviceType type)
        {
            var name = LocalizationHelper.GetByKey("Enum.DeviceType." + type.Name);
            return name.Empty() ? type.Name : name;
        }

        public static int ToInt(this double value) => (int)value;

        public static int PointsFor(this Dictionary<GameEventType, int> points, GameEventType eventType) => points != null && points.TryGetValue(eventType, out var value) ? value : 0;

        public static string SecureStringToString(this SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
