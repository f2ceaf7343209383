/*
 * Wraps one stored per-device game record for read-only use. Most numeric statistics are read
 * straight from the stored record on each access. The constructor wraps the linked player and
 * role, maps achievement names and fills the weapon list. The kill table is built only when first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class DeviceGameStatisticDataContract : IDeviceGameStatisticDataContract
	{
		readonly DeviceGameStatisticData _deviceStatistic;

		public DeviceGameStatisticDataContract(DeviceGameStatisticData deviceStatistic, string localizationCode, FileLog log)
		{
			_deviceStatistic = deviceStatistic;
			// A missing player or role stays null instead of being wrapped.
			Player = deviceStatistic.Player != null ? new PlayerDataContract(deviceStatistic.Player) : null;
			// The localization code and log are passed on to the role contract unchanged.
			PlayerRole = deviceStatistic.PlayerRole != null ? new PlayerRoleDataContract(deviceStatistic.PlayerRole, localizationCode, log) : null;
			if (deviceStatistic.Achievements != null)
			{
				// Select is deferred, so the names are parsed each time the sequence is
				// enumerated, not here. An unknown name makes Enum.Parse throw at that point. When
				// Achievements is null, the empty default list below stays in place.
				AchievementsList = deviceStatistic.Achievements.Select(x => (AchievementType)Enum.Parse(typeof(AchievementType), x));
			}
			FillWeapons();
		}

		/// <summary>
		/// Unlike achievements, weapon names are parsed with TryParse, so unknown names are
		/// skipped. For example, ["A", "bad"] gives one entry if only "A" is a WeaponType. A null
		/// name list gives an empty array rather than null.
		/// </summary>
		void FillWeapons()
		{
			var list = new List<WeaponType>();
			if (_deviceStatistic.WeaponsName == null)
			{
				Weapons = list.ToArray();
				return;
			}
			foreach (var weapon in _deviceStatistic.WeaponsName)
			{
				if (Enum.TryParse(weapon, out WeaponType result))
				{
					list.Add(result);
				}
			}
			Weapons = list.ToArray();
		}

		public int Id => _deviceStatistic.Id;

		public ushort GamePlayerId => _deviceStatistic.GamePlayerId;
		public short DeviceTypeIndex => _deviceStatistic.DeviceTypeIndex;
		public decimal Accuracy => _deviceStatistic.Accuracy;
		public ushort DeathsCount => _deviceStatistic.DeathsCount;
		public ushort DeviceCapturingsCount => _deviceStatistic.DeviceCapturingsCount;
		public ushort FragsCount => _deviceStatistic.FragsCount;
		public int HitsCount => _deviceStatistic.HitsCount;
		public ushort MaxFragSeries => _deviceStatistic.MaxFragSeries;
		public IPlayerDataContract Player { get; }
		public IPlayerRoleDataContract PlayerRole { get; }
		public string PlayerGameName => _deviceStatistic.PlayerGameName;
		public string PlayerGameNickName => _deviceStatistic.PlayerGameNickName;
		public string PlayerPhoneNumber => _deviceStatistic.PlayerPhoneNumber;
		public string PlayerGameImagePath => _deviceStatistic.PlayerGameImagePath;
		public int RatePoints => _deviceStatistic.RatePoints;
		public ushort RevivalsCount => _deviceStatistic.RevivalsCount;
		public int ShotsCount => _deviceStatistic.ShotsCount;
		public ushort TeammateKillsCount => _deviceStatistic.TeammateKillsCount;
		public ushort TreatmentsCount => _deviceStatistic.TreatmentsCount;
		public int WoundsCount => _deviceStatistic.WoundsCount;
		/// <summary>
		/// Starts as true and can be changed by callers; nothing else in this class reads it.
		/// </summary>
		public bool IsVisibleInAnimatedItemsControl { get; set; } = true;
		public IEnumerable<WeaponType> Weapons { get; private set; }

		Dictionary<ushort, int> _killsStats;
		/// <summary>
		/// Built on the first read and cached afterwards. Keys are game player ids and values are
		/// kill counts; ToDictionary throws if the same GamePlayerId appears twice.
		/// </summary>
		public Dictionary<ushort, int> KillsStats => _killsStats ?? (_killsStats = _deviceStatistic.KillsStats.ToDictionary(k => k.GamePlayerId, v => v.KillsCount));

		public IEnumerable<AchievementType> AchievementsList { get; private set; } = new List<AchievementType>();

		/// <summary>
		/// Always White, whatever team the stored record belongs to.
		/// </summary>
		public TeamValue TeamColor => TeamValue.White;
	}
}
