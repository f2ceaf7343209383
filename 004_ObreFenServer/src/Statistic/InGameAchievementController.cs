/*
 * Awards in-game achievements by watching the stream of per-player statistic updates.
 * ProcessAchievements keeps per-player state in DeviceAchievementData and a game-wide count of
 * each event type. Together these decide awards for first-of-game events, kill streaks, revenge,
 * wiping out a team, ammo use, long stretches without being wounded, and end-of-game timing. Each
 * award is added to the update through its SubmitAchievement and also stored in the player's data.
 * AddTeamDevice must have registered a team's players before kills of that team are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
	class InGameAchievementController
	{
		private object _lock = new object();
		private Dictionary<TeamValue, int> _teamPlayersCount = new Dictionary<TeamValue, int>();
		/// <summary>
		/// Counts events of each type across all players, so a count of 1 means the first such
		/// event in the game.
		/// </summary>
		private Dictionary<GameEventType, int> _eventsCounter = new Dictionary<GameEventType, int>();
		private Dictionary<int, DeviceAchievementData> _deviceAchievements = new Dictionary<int, DeviceAchievementData>();
		/// <summary>
		/// Kill-streak lengths that earn an award. Streaks of other lengths, such as 4, earn
		/// nothing.
		/// </summary>
		private Dictionary<int, AchievementType> _continiousFragsAchievements = new Dictionary<int, AchievementType>
		{
			{2, AchievementType.DOUBLEKILL },
			{3, AchievementType.TRIPLEKILL },
			{5, AchievementType.QUAKEKILL },
			{10, AchievementType.HOTWHEELS }
		};
		/// <summary>
		/// Seconds without being wounded: 900, 600 and 300.
		/// </summary>
		private Dictionary<int, AchievementType> _unbreakableDurationSecAchievements = new Dictionary<int, AchievementType>
		{
			{15*60, AchievementType.IRON_MAN },
			{10*60, AchievementType.SOLDIER },
			{5*60, AchievementType.NEVERBREAK }
		};

		public void ProcessAchievements(DeviceStatisticUpdate deviceUpdate)
		{
			DeviceAchievementData deviceData;
			int eventCount;
			// Only the lookup and the counter update are locked. The award logic below works on
			// the copied count and the player's data.
			lock (_lock)
			{
				if (!_deviceAchievements.ContainsKey(deviceUpdate.PlayerId))
				{
					_deviceAchievements.Add(deviceUpdate.PlayerId, new DeviceAchievementData());
				}
				deviceData = _deviceAchievements[deviceUpdate.PlayerId];
				IncEventCounter(deviceUpdate.EventType);
				eventCount = _eventsCounter[deviceUpdate.EventType];
			}
			switch (deviceUpdate.EventType)
			{
				case GameEventType.HIT:
					{
						CheckAndSubmitUnbreakable(deviceUpdate, deviceData);
						deviceData.LastWoundingTime = DateTime.Now;
						break;
					}
				case GameEventType.SHOT:
					{
						deviceData.ShotsCount += deviceUpdate.ShotsCount;
						// The award comes when the player's accumulated shots reach five times the
						// ammunition count, after which the count starts over. With 30 rounds this
						// is at 150 shots.
						if (deviceUpdate.AmmunitionCount > 0 && deviceData.ShotsCount >= deviceUpdate.AmmunitionCount * 5)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.NEED_RELOAD);
							deviceData.ShotsCount = 0;
						}
						CheckAndSubmitUnbreakable(deviceUpdate, deviceData);
						break;
					}
				case GameEventType.DEATH:
					{
						if (eventCount == 1)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.BROKEN_LEG);
						}
						deviceData.ContiniousFragsCount = 0;
						deviceData.LastKilledByPlayerId = deviceUpdate.OpponentId;
						deviceData.LastDeathTime = DateTime.Now;
						break;
					}
				case GameEventType.KILL:
					{
						if (eventCount == 1)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.SHARK_EAT_BLOOD);
						}
						deviceData.ContiniousFragsCount++;
						deviceData.LastFragTime = DateTime.Now;
						if (_continiousFragsAchievements.ContainsKey(deviceData.ContiniousFragsCount))
						{
							SubmitAchievement(deviceUpdate, deviceData, _continiousFragsAchievements[deviceData.ContiniousFragsCount]);
						}
						// The last-killer id is cleared either way, so revenge is only possible on
						// the kill that directly follows the death.
						if (deviceUpdate.OpponentId == deviceData.LastKilledByPlayerId)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.REVENGE);
							deviceData.LastKilledByPlayerId = null;
						}
						else
						{
							deviceData.LastKilledByPlayerId = null;
						}
						// Checks whether the player has killed every registered member of an
						// opposing team. Counting distinct opponent ids means killing the same
						// player twice counts once. The team lookup throws if AddTeamDevice was
						// never called for that team.
						if (!deviceData.Achievements.Contains(AchievementType.FLAWLESS_VICTORY)
							&& deviceUpdate.OpponentTeamColor != deviceUpdate.PlayerTeamColor)
						{
							if (!deviceData.KilledPlayersIdsByTeams.ContainsKey(deviceUpdate.OpponentTeamColor))
							{
								deviceData.KilledPlayersIdsByTeams.Add(deviceUpdate.OpponentTeamColor, new List<int>());
							}
							if (!deviceData.KilledPlayersIdsByTeams[deviceUpdate.OpponentTeamColor].Contains(deviceUpdate.OpponentId))
							{
								deviceData.KilledPlayersIdsByTeams[deviceUpdate.OpponentTeamColor].Add(deviceUpdate.OpponentId);
							}
							var teamKilledPlayersCount = deviceData.KilledPlayersIdsByTeams[deviceUpdate.OpponentTeamColor].Count();
							var teamPlayersCount = _teamPlayersCount[deviceUpdate.OpponentTeamColor];
							if (teamKilledPlayersCount >= teamPlayersCount)
							{
								SubmitAchievement(deviceUpdate, deviceData, AchievementType.FLAWLESS_VICTORY);
							}
						}
						CheckAndSubmitUnbreakable(deviceUpdate, deviceData);
						break;
					}
				case GameEventType.RELOAD:
					{
						if (eventCount == 1)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.TOPPER_OF_JUMPERS);
						}
						// The reload time is stored in LastHitTime, which FINISH compares to
						// decide MAN_MACHINE.
						deviceData.LastHitTime = DateTime.Now;
						CheckAndSubmitUnbreakable(deviceUpdate, deviceData);
						break;
					}
				case GameEventType.START:
					{
						// Game start begins the first unwounded stretch, since LastWoundingTime is
						// MaxValue until then.
						deviceData.LastWoundingTime = DateTime.Now;
						break;
					}
				case GameEventType.FINISH:
					{
						// MaxValue means the time was never set. The award goes to each player
						// whose time equals the latest among players with a set time.
						if (deviceData.LastHitTime != DateTime.MaxValue && deviceData.LastHitTime == _deviceAchievements.Values.Where(x => x.LastHitTime != DateTime.MaxValue).Max(x => x.LastHitTime))
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.MAN_MACHINE);
						}
						if (deviceData.LastFragTime != DateTime.MaxValue && deviceData.LastFragTime == _deviceAchievements.Values.Where(x => x.LastFragTime != DateTime.MaxValue).Max(x => x.LastFragTime))
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.LION);
						}
						if (deviceData.LastDeathTime != DateTime.MaxValue && deviceData.LastDeathTime == _deviceAchievements.Values.Where(x => x.LastDeathTime != DateTime.MaxValue).Max(x => x.LastDeathTime))
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.NOOB);
						}
						// Awarded when exactly one distinct opponent id was recorded across all
						// opposing teams.
						if (deviceData.KilledPlayersIdsByTeams.SelectMany(x => x.Value).Distinct().Count() == 1)
						{
							SubmitAchievement(deviceUpdate, deviceData, AchievementType.FRIENDSHIP);
						}
						break;
					}
				default:
					{
						CheckAndSubmitUnbreakable(deviceUpdate, deviceData);
						break;
					}
			}
		}

		/// <summary>
		/// This method has no lock, so teams are expected to be registered before updates arrive.
		/// </summary>
		public void AddTeamDevice(TeamValue team)
		{
			if (!_teamPlayersCount.ContainsKey(team))
			{
				_teamPlayersCount.Add(team, 0);
			}
			_teamPlayersCount[team]++;
		}

		public void IncEventCounter(GameEventType eventType)
		{
			lock (_lock)
			{
				if (!_eventsCounter.ContainsKey(eventType))
				{
					_eventsCounter.Add(eventType, 0);
				}
				_eventsCounter[eventType]++;
			}
		}

		private void SubmitAchievement(DeviceStatisticUpdate deviceUpdate, DeviceAchievementData deviceData, AchievementType achievement)
		{
			deviceUpdate.SubmitAchievement(achievement);
			deviceData.Achievements.Add(achievement);
		}

		private void CheckAndSubmitUnbreakable(DeviceStatisticUpdate deviceUpdate, DeviceAchievementData data)
		{
			// While LastWoundingTime is still MaxValue the difference is negative, so nothing is
			// awarded before START or a HIT.
			var unbreakableSec = (DateTime.Now - data.LastWoundingTime).TotalSeconds;
			if (!_unbreakableDurationSecAchievements.Keys.Any(x => unbreakableSec >= x))
			{
				return;
			}
			AchievementType? achievement = null;
			// Takes the first entry, in the listed order, that the elapsed time strictly exceeds.
			// At 400 s: 900 no, 600 no, 300 yes, giving NEVERBREAK. At exactly 300 s the check
			// above passes but this loop finds nothing.
			for (int i = 0; i < _unbreakableDurationSecAchievements.Keys.Count; i++)
			{
				var duration = _unbreakableDurationSecAchievements.Keys.ElementAt(i);
				if (unbreakableSec > duration)
				{
					// Only the longest tier restarts the timer. The shorter tiers are each awarded
					// at most once because of the Contains check below.
					if (i == 0)
					{
						data.LastWoundingTime = DateTime.Now;
					}
					achievement = _unbreakableDurationSecAchievements[duration];
					break;
				}
			}
			if (achievement.HasValue && !data.Achievements.Contains(achievement.Value))
			{
				SubmitAchievement(deviceUpdate, data, achievement.Value);
			}
		}

		/// <summary>
		/// Per-player achievement state. Every time field starts at MaxValue to mean "not yet
		/// happened".
		/// </summary>
		private class DeviceAchievementData
		{
			public int ShotsCount { get; set; }
			public int ContiniousFragsCount { get; set; }
			public Dictionary<TeamValue, List<int>> KilledPlayersIdsByTeams { get; set; } = new Dictionary<TeamValue, List<int>>();
			public List<AchievementType> Achievements { get; set; } = new List<AchievementType>();
			public DateTime LastFragTime { get; set; } = DateTime.MaxValue;
			public DateTime LastDeathTime { get; set; } = DateTime.MaxValue;
			public DateTime LastHitTime { get; set; } = DateTime.MaxValue;
			public DateTime LastWoundingTime { get; set; } = DateTime.MaxValue;
			public int? LastKilledByPlayerId { get; set; }
		}
	}
}
