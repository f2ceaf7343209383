/*
 * Carries one statistic change for a player's device and can be built only through the two factory
 * methods. Callers then fill it in through the settable counters and the opponent, field-state,
 * current-state and achievement setters. The source device event is kept only for ToString and
 * debug output.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
	class DeviceStatisticUpdate : IDeviceStatisticUpdateContract
	{
		/// <summary>
		/// May be null, since both factories default it to null.
		/// </summary>
		private readonly IDeviceEvent _eventSource;

		/// <summary>
		/// The initial Unknown is always overwritten by the constructor.
		/// </summary>
		public TeamValue PlayerTeamColor { get; } = TeamValue.Unknown;
		public TeamValue OpponentTeamColor { get; set; } = TeamValue.Unknown;

		/// <summary>
		/// Keeps submission order and accepts duplicates.
		/// </summary>
		private List<AchievementType> _achievements = new List<AchievementType>();
		
		/// <summary>
		/// Private, so the two factories decide whether ammunition count or field state is set.
		/// </summary>
		private DeviceStatisticUpdate(PhysicalAddress deviceId, DeviceType deviceType, GameEventType eventType,
			DateTime time, ushort playerId, TeamValue playerTeamColor, string playerName, int ammunitionCount, FieldDeviceState? state, 
			IDeviceEvent eventSource)
		{
			DeviceType = deviceType;
			EventType = eventType;
			EventTime = time;
			PlayerId = playerId;
			PlayerName = playerName;
			PlayerTeamColor = playerTeamColor;
			DeviceId = deviceId;
			AmmunitionCount = ammunitionCount;
			FieldState = state;
			_eventSource = eventSource;
		}

		public PhysicalAddress DeviceId { get; }
		public DeviceType DeviceType { get; }
		public FieldDeviceState? FieldState { get; private set; }
		public GameEventType EventType { get; }
		public DateTime EventTime { get; }
		public int RatePoints { get; set; }
		public ushort PlayerId { get; }
		public string PlayerName { get; }
		public ushort OpponentId { get; private set; }
		public string OpponentName { get; private set; }

		public ushort ShotsCount { get; set; }
		public ushort WoundsCount { get; set; }
		public ushort HitsCount { get; set; }
		public ushort DeathsCount { get; set; }
		public ushort FragsCount { get; set; }
		public ushort RevivalsCount { get; set; }
		public int AmmunitionCount { get; }
		public short HealthPointsChanged { get; set; }
		public ushort DeviceCapturingCount { get; set; }

		public IDeviceCurrentStateData CurrentState { get; private set; }
		public IEnumerable<AchievementType> Achievements => _achievements;

		public void SubmitAchievement(AchievementType achievement)
		{
			_achievements.Add(achievement);
		}

		public void SetOpponent(IDeviceGameStatistic opponentStats)
		{
			// A null opponent leaves OpponentId, OpponentName and OpponentTeamColor at their
			// previous values, which start as 0, null and Unknown.
			if (opponentStats == null)
				return;
			OpponentId = opponentStats.PlayerId;
			OpponentName = opponentStats.PlayerGameNickName;
			OpponentTeamColor = opponentStats.TeamColor;
		}

		public void SetFieldState(FieldDeviceState state)
		{
			FieldState = state;
		}

		public void SetCurrentState(IDeviceCurrentStateData state)
		{
			CurrentState = state;
		}

		public string GetDebugData()
		{
			// Updates without a source event report "n/a".
			if (_eventSource == null)
				return "n/a";

			return _eventSource.GetDebugData();
		}

		public static DeviceStatisticUpdate CreateComplexUpdate(PhysicalAddress deviceId, DeviceType deviceType, GameEventType eventType,
			DateTime time, ushort playerId, TeamValue playerTeamColor, string playerName, int ammunitionCount, IDeviceEvent sourceEvent = null)
		{
			// Complex updates never carry a field state.
			return new DeviceStatisticUpdate(deviceId, deviceType, eventType, time, playerId, playerTeamColor, playerName, ammunitionCount, null, sourceEvent);
		}

		public static DeviceStatisticUpdate CreateFieldDeviceUpdate(PhysicalAddress deviceId, DeviceType deviceType, GameEventType eventType,
			DateTime time, ushort playerId, TeamValue playerTeamColor, string playerName, FieldDeviceState? state = null, IDeviceEvent deviceEvent = null)
		{
			// Field device updates always report zero ammunition.
			return new DeviceStatisticUpdate(deviceId, deviceType, eventType, time, playerId, playerTeamColor, playerName, 0, state, deviceEvent);
		}

		public override string ToString()
		{
			// Reads the source event's description, so the update must have been created with an
			// event.
			return $"{EventType} {RatePoints} {PlayerId} {DeviceId} {_eventSource.Description}";
		}
	}
}
