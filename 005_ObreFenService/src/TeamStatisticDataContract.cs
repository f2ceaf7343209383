/*
 * Exposes one team's game statistics from a TeamStatisticData entity. All counters are read from
 * the entity on each access. Accuracy is derived from hits and shots. Per-device statistics are
 * wrapped on first read and cached, together with the language current at that moment.
 */
namespace ObreFen.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using ObreFen.Common;
	using ObreFen.Data.Database.Enities;

	public class TeamStatisticDataContract : ITeamStatisticDataContract
	{
		private readonly TeamStatisticData _teamStatistic;
		private readonly FileLog _log;

		/// <summary>
		/// Null until DevicesStatistic is first read; holds the cached list after that.
		/// </summary>
		private IEnumerable<IDeviceGameStatisticDataContract> _devicesStatistic;

		public TeamStatisticDataContract(TeamStatisticData teamStatistic, FileLog log)
		{
			_teamStatistic = teamStatistic;
			_log = log;
		}

		#region Implementation of IDbDataContract

		public int Id
		{
			get
			{
				return _teamStatistic.Id;
			}
		}

		#endregion

		#region Implementation of ITeamStatisticDataContract

		public TeamValue Color
		{
			get
			{
				return _teamStatistic.Color;
			}
		}

		public int TeamAvatarIndex
		{
			get
			{
				return _teamStatistic.TeamAvatarIndex;
			}
		}

		public ushort DeathsCount
		{
			get
			{
				return _teamStatistic.DeathsCount;
			}
		}

		public ushort DeviceCapturingsCount
		{
			get
			{
				return _teamStatistic.DeviceCapturingsCount;
			}
		}

		public ushort FragsCount
		{
			get
			{
				return _teamStatistic.FragsCount;
			}
		}

		public int HitsCount
		{
			get
			{
				return _teamStatistic.HitsCount;
			}
		}

		public bool IsWinner
		{
			get
			{
				return _teamStatistic.IsWinner;
			}
		}

		public string Name
		{
			get
			{
				return _teamStatistic.Name;
			}
		}

		public int RatePoints
		{
			get
			{
				return _teamStatistic.RatePoints;
			}
		}

		public ushort RevivalsCount
		{
			get
			{
				return _teamStatistic.RevivalsCount;
			}
		}

		public int ShotsCount
		{
			get
			{
				return _teamStatistic.ShotsCount;
			}
		}

		public ushort TeammateKillsCount
		{
			get
			{
				return _teamStatistic.TeammateKillsCount;
			}
		}

		public ushort TreatmentsCount
		{
			get
			{
				return _teamStatistic.TreatmentsCount;
			}
		}

		public int WoundsCount
		{
			get
			{
				return _teamStatistic.WoundsCount;
			}
		}

		#endregion

		#region Implementation of IGameItemStatisticDataContract

		public decimal Accuracy
		{
			get
			{
				// Zero shots are treated as one shot to avoid dividing by zero, and the result is
				// capped at 1. For example, 30 hits from 40 shots gives 0.75, 50 hits from 40
				// shots gives 1, and 2 hits from 0 shots gives 1.
				return Math.Min((decimal)HitsCount / (ShotsCount == 0 ? 1 : ShotsCount), 1m);
			}
		}

		public IEnumerable<IDeviceGameStatisticDataContract> DevicesStatistic
		{
			get
			{
				if (_devicesStatistic == null)
				{
					// The current language name is taken at first access, so later language
					// changes do not affect the cached entries.
					_devicesStatistic = _teamStatistic.DevicesStatistic.Select(x => new DeviceGameStatisticDataContract(x, LanguageManager.Instance.CurrentLanguage.Name, _log)).ToList();
				}

				return _devicesStatistic;
			}
		}

		#endregion
	}
}
