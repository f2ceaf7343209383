/*
 * Gives read-only access to one stored record of a session's client, cost, duration and counts.
 * Every property reads the wrapped record on each access.
 */
using System;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class FiscalStatisticDataContract : IFiscalStatisticDataContract
	{
		readonly FiscalStatisticData _statistic;

		public FiscalStatisticDataContract(FiscalStatisticData statistic)
		{
			_statistic = statistic;
		}

		public int Id => _statistic.Id;
		/// <summary>
		/// Reaches through the linked session, so that session must be loaded and non-null.
		/// </summary>
		public int GameSessionId => _statistic.GameSession.Id;
		public string ClientName => _statistic.ClientName;
		public string ClientPhone => _statistic.ClientPhone;
		public decimal Cost => _statistic.Cost;
		public TimeSpan Duration => _statistic.Duration;
		public int EquipmentCount => _statistic.EquipmentCount;
		public int GamesCount => _statistic.GamesCount;
		public string Notes => _statistic.Notes;
		public int PlayersCount => _statistic.PlayersCount;
		public DateTime SessionStartDate => _statistic.SessionStartDate;
	}
}
