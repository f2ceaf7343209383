/*
 * Turns statistics gathered from devices without a live connection into stored records inside one
 * database transaction. It creates an offline session, one game and one White team. It then groups
 * the raw events by game id across devices and sums each device's processed results into one
 * stored row. Any exception rolls back the transaction and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using ObreFen.Server;

namespace ObreFen.Service
{
	class OfflineStatisticBuilder
	{
		public GameStatisticData BuildAndSaveStats(IList<LocalGameStatisticResult> rawData, Dictionary<GameEventType, int> eventPoints)
		{
			try
			{
				// Every insert and update below belongs to this transaction, so a failure leaves
				// no partial records.
				DbManager.Instance.Database.BeginTrans();

				// Создаем фиктивную сессию
				var session = new GameSessionStatisticData { SessionStartTime = DateTime.UtcNow, SessionFinishTime = DateTime.UtcNow, IsOffline = true };
				// The offline session gets the same instant for its start and finish.
				session.Insert();

				// Reading eventPoints by index throws if any of these five event types is missing;
				// that lands in the catch block. Frag points come from DeviceHit and hit points
				// from DeviceShoted.
				var gameStatistic = new GameStatisticData
				{
					GameSession = session,
					GameStartTime = DateTime.UtcNow,
					GameId = Guid.NewGuid(),
					IsOffline = true,
					DeathPoints = eventPoints[GameEventType.PlayerDied],
					FragPoints = eventPoints[GameEventType.DeviceHit],
					HitPoints = eventPoints[GameEventType.DeviceShoted],
					KillTeammatePoints = eventPoints[GameEventType.TeammateHit],
					RevivePoints = eventPoints[GameEventType.PlayerRevived],
					TeamsCount = 1,
					TeamsColors = new[] { TeamValue.White.ToString() },
					PlayersCount = rawData.Count,
				};
				gameStatistic.Insert();

				// All offline device rows are attached to this single team.
				var teamDataSource = new TeamStatisticData { GameStatistic = gameStatistic, Color = TeamValue.White };
				teamDataSource.Insert();

				#region Compress raw data

				// Merges the events of all devices that belong to the same game id, so each game
				// is processed once with every device's events.
				var offlineStats = new Dictionary<Guid, OfflineGameStatistic>();
				foreach (var gameStats in rawData)
				{
					foreach (var gameEvents in gameStats.GamesStatistic)
					{
						if (!offlineStats.ContainsKey(gameEvents.GameId))
						{
							offlineStats.Add(gameEvents.GameId, new OfflineGameStatistic(gameEvents.GameId));
						}
						offlineStats[gameEvents.GameId].SubmitDeviceEvents(gameStats.DeviceId, gameStats.DeviceName, gameEvents.Events);
					}
				}

				#endregion Compress raw data

				// Подготовка статистики для записи в базу
				var deviceStatistic = new Dictionary<PhysicalAddress, DeviceGameStatisticData>();
				foreach (var offlineStat in offlineStats.Values)
				{
					// Each processed game gives per-device results. The results for one device
					// across games are added into a single row keyed by its device id.
					foreach (var stat in offlineStat.ProcessStats(eventPoints))
					{
						if (!deviceStatistic.ContainsKey(stat.DeviceId))
						{
							// The row is inserted with zero totals and only the first nickname
							// seen; the sums below are saved later by Update.
							var dbStat = new DeviceGameStatisticData { TeamStatistic = teamDataSource, PlayerGameNickName = stat.PlayerGameNickName };
							deviceStatistic.Add(stat.DeviceId, dbStat);
							dbStat.Insert();
						}

						var db = deviceStatistic[stat.DeviceId];
						// For example, a device with 3 frags in one game and 2 in another ends
						// with FragsCount 5.
						db.DeathsCount += stat.DeathsCount;
						db.FragsCount += stat.FragsCount;
						db.HitsCount += stat.HitsCount;
						db.RatePoints += stat.RatePoints;
						db.RevivalsCount += stat.RevivalsCount;
						db.ShotsCount += stat.ShotsCount;
						db.TeammateKillsCount += stat.TeammateKillsCount;
						db.TreatmentsCount += stat.TreatmentsCount;
						db.WoundsCount += stat.WoundsCount;
					}
				}

				// Saves the summed totals, because each row was inserted before any counts were
				// added.
				foreach (var data in deviceStatistic.Values)
				{
					data.Update();
				}

				DbManager.Instance.Database.Commit();

				return gameStatistic;
			}
			catch (Exception ex)
			{
				// The exception is logged before the rollback, and callers receive null instead of
				// a game record.
				LogManager.ServerLog.Exception(ex);
				DbManager.Instance.Database.Rollback();
				return null;
			}
		}
	}
}
