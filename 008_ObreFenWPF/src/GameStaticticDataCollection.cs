/*
 * Plain data records for one player's game statistics and that player's weapons, mapped to JSON
 * with Newtonsoft. Opt-in serialization means only members marked JsonProperty are written or
 * read, each under its own property name. Every statistic, numbers included, is kept as a string
 * exactly as passed in, so no parsing or range check happens here.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObreFen.WPF
{
	[JsonObject(MemberSerialization.OptIn)]
    public class GameStaticticPlayerData
    {
		/// <summary>
		/// With no parameterless constructor, Json.NET deserializes through this one, matching
		/// parameters to JSON keys by name.
		/// </summary>
		public GameStaticticPlayerData(string name,
									   string nickName, 
									   string phoneNumber, 
									   string role, 
									   List<GameStaticticWeaponData> weapons,
									   string ratePoints,
									   string deathsCount,
									   string fragsCount,
									   string teammateKillsCount,
									   string hitsCount,
									   string revivalsCount,
									   string deviceCapturingsCount,
									   string accuracy,
									   string shotsCount,
									   string woundsCount,
									   string treatmentsCount,
									   string maxFragSeries)
		{
			Name = name;
			NickName = nickName;
			PhoneNumber = phoneNumber;
			Role = role;
			// The list is stored as given, not copied, so later changes to the caller's list show
			// here.
			Weapons = weapons;
			RatePoints = ratePoints;
			DeathsCount = deathsCount;
			FragsCount = fragsCount;
			TeammateKillsCount = teammateKillsCount;
			HitsCount = hitsCount;
			RevivalsCount = revivalsCount;
			DeviceCapturingsCount = deviceCapturingsCount;
			Accuracy = accuracy;
			ShotsCount = shotsCount;
			WoundsCount = woundsCount;
			TreatmentsCount = treatmentsCount;
			MaxFragSeries = maxFragSeries;
		}

		/// <summary>
		/// Keys equal the property names, so renaming a property keeps the JSON format only while
		/// this string stays the same.
		/// </summary>
		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("NickName")]
		public string NickName { get; set; }

		[JsonProperty("PhoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("Role")]
		public string Role { get; set; }

		[JsonProperty("Weapons")]
		public List<GameStaticticWeaponData> Weapons { get; set; }

		[JsonProperty("RatePoints")]
		public string RatePoints { get; set; }

		[JsonProperty("DeathsCount")]
		public string DeathsCount { get; set; }

		[JsonProperty("FragsCount")]
		public string FragsCount { get; set; }

		[JsonProperty("TeammateKillsCount")]
		public string TeammateKillsCount { get; set; }

		[JsonProperty("HitsCount")]
		public string HitsCount { get; set; }

		[JsonProperty("RevivalsCount")]
		public string RevivalsCount { get; set; }

		[JsonProperty("DeviceCapturingsCount")]
		public string DeviceCapturingsCount { get; set; }

		[JsonProperty("Accuracy")]
		public string Accuracy { get; set; }

		[JsonProperty("ShotsCount")]
		public string ShotsCount { get; set; }

		[JsonProperty("WoundsCount")]
		public string WoundsCount { get; set; }

		[JsonProperty("TreatmentsCount")]
		public string TreatmentsCount { get; set; }

		[JsonProperty("MaxFragSeries")]
		public string MaxFragSeries { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class GameStaticticWeaponData
	{
		/// <summary>
		/// Each weapon entry holds just its type name, stored as passed.
		/// </summary>
		public GameStaticticWeaponData(string type)
		{
			Type = type;
		}

		[JsonProperty("Type")]
		public string Type { get; set; }
	}
}
