/*
 * Small helpers the parts call with only ObreFen.Common imported: hex dumps of byte arrays, an
 * enum value's attribute, and rounding times down to a whole number of ticks.
 */
using System;
using System.Linq;
using System.Reflection;

namespace ObreFen.Common
{
    public static class CommonExtension
    {
        public static string ToHexString(this byte[] bytes, string separator = "")
        {
            return bytes == null ? string.Empty : string.Join(separator, bytes.Select(x => x.ToString("X2")));
        }

        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttribute<T>(false);
        }

        public static DateTime Truncate(this DateTime value, long ticks) => value.AddTicks(-(value.Ticks % ticks));

        public static TimeSpan Truncate(this TimeSpan value, long ticks) => TimeSpan.FromTicks(value.Ticks - value.Ticks % ticks);
    }
}
