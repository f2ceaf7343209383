/*
 * Random values for generated players, teams and devices (test data and the debug service).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using ObreFen.Common.Extensions;

namespace ObreFen.Common
{
    /// <summary>
    /// Produces random sample data from Random.Shared: numbers, dates, names, addresses, e-mails,
    /// phone numbers, teams and MAC addresses. Text values are drawn from small fixed arrays
    /// through the GetRandomItemFromList extensions. Nicknames come from RandomPlayerNameProvider,
    /// which calls back into those same extensions, so the two classes rely on each other.
    /// </summary>
    public static class RandomProvider
    {
        private static readonly string[] Names = { "Ivan Petrov", "Anna Smirnova", "John Smith", "Maria Garcia", "Oleg Ivanov", "Emma Brown" };
        private static readonly string[] Cities = { "Moscow", "Smolensk", "London", "Berlin", "Riga", "Kazan" };
        private static readonly string[] Streets = { "Lenina", "Main", "Park", "Sadovaya", "Station" };
        public static readonly string[] Teams = { "Wolves", "Eagles", "Bears", "Foxes", "Sharks", "Hawks", "Tigers", "Cobras", "Falcons", "Rhinos", "Panthers", "Vipers" };

        public static int GetInt() => Random.Shared.Next();

        public static int GetInt(int min, int max) => Random.Shared.Next(min, max);

        /// <summary>
        /// The result lies in 0 to max-1, so the cast keeps every value only while max is at most
        /// 65536.
        /// </summary>
        public static ushort GetUshort(int max) => (ushort)GetInt(0, max);

        /// <summary>
        /// The upper bound is exclusive, so this gives 0 to 100 inclusive.
        /// </summary>
        public static byte GetPercentByte() => (byte)GetInt(0, 101);

        /// <summary>
        /// An empty list makes Next(0, 0) return 0, and list[0] then throws. Arrays bind to this
        /// IList overload rather than the IEnumerable one, which returns the default instead.
        /// </summary>
        public static T GetRandomItemFromList<T>(this IList<T> list) => list[GetInt(0, list.Count)];

        /// <summary>A random item, or the default when there is none.</summary>
        public static T GetRandomItemFromList<T>(this IEnumerable<T> items) => items.ToList() is var list && list.Count > 0 ? list.GetRandomItemFromList() : default;

        public static T GetEnum<T>() where T : struct, Enum => GetRandomItemFromList(Enum.GetValues<T>());

        public static WeaponType GetNextWeapon() => GetEnum<WeaponType>();

        /// <summary>
        /// NextDouble is in [0, 1), so the result is in [from, to). With a 10-day span and a draw
        /// of 0.5, it lands 5 days after from.
        /// </summary>
        public static DateTime GetDateTime(DateTime from, DateTime to) => from.AddTicks((long)(Random.Shared.NextDouble() * (to - from).Ticks));

        public static string GetNickName() => RandomPlayerNameProvider.Instance.GetPlayerName();

        public static string GetNameAndLastName() => GetRandomItemFromList(Names);

        public static string GetCity() => GetRandomItemFromList(Cities);

        public static string GetAddress() => $"{GetCity()}, {GetRandomItemFromList(Streets)} st. {GetInt(1, 100)}";

        public static string GetEmail(string name) => $"{new string((name ?? "player").Where(char.IsLetterOrDigit).ToArray()).ToLower()}{GetInt(1, 1000)}@example.com";

        public static string GetPhoneNumberDigitsOnly() => "79" + GetInt(0, 1000000000).ToString("D9");

        public static string GetPhoneNumber()
        {
            var digits = GetPhoneNumberDigitsOnly();
            // For example, "79123456789" becomes "+7 (912) 345-67-89".
            return $"+{digits[0]} ({digits.Substring(1, 3)}) {digits.Substring(4, 3)}-{digits.Substring(7, 2)}-{digits.Substring(9, 2)}";
        }

        public static string GetTeam() => GetRandomItemFromList(Teams);

        public static int GetTeamAvatarIndex() => GetInt(0, Teams.Length);

        public static string GetAvatar() => PlayerAvatarHelper.Instance.GetRandomAvatar();

        public static PhysicalAddress GetRandomWifiMacAddress() => RandomMACAddressGenerator.GenerateMACAddress();
    }

    /// <summary>
    /// Joins one of 8 adjectives with one of 8 nouns and no space, giving 64 names such as
    /// "SwiftFox".
    /// </summary>
    public class RandomPlayerNameProvider
    {
        private static readonly string[] Adjectives = { "Silent", "Swift", "Iron", "Red", "Lucky", "Wild", "Dark", "Brave" };
        private static readonly string[] Nouns = { "Fox", "Wolf", "Hawk", "Bear", "Ghost", "Tiger", "Viper", "Raven" };

        public static RandomPlayerNameProvider Instance { get; } = new RandomPlayerNameProvider();

        public string GetPlayerName() => RandomProvider.GetRandomItemFromList(Adjectives) + RandomProvider.GetRandomItemFromList(Nouns);
    }
}
