/*
 * Tracks one player device's statistics for a single game and relays its events.
 * RunReadStatisticTask polls the device on a background task every UPDATE_PERIOD and forwards each
 * new device event and each changed device state to the game event hub. SubmitUpdate folds the
 * resulting per-event deltas into the counters under a lock. ReplaceDevice swaps the hardware
 * mid-game by pausing the poll loop and moving the player-data subscription to the new device. The
 * player-data and mobile-player handlers answer game-stat requests from an assigned mobile player,
 * using the place and team-score callbacks given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
	internal class DeviceGameStatistic : IDeviceGameStatistic, IEquatable<IDeviceGameStatistic>
	{
		/// <summary>
		/// Delay between device polls, and also between checks while reading is paused.
		/// </summary>
		public static readonly TimeSpan UPDATE_PERIOD = TimeSpan.FromSeconds(2);
		/// <summary>
		/// Every event read from the device so far, kept so a FINISH event can be detected across
		/// polls and removed again by ReplaceDevice.
		/// </summary>
		private List<IDeviceEvent> _events = new List<IDeviceEvent>();
		private object _eventLock = new object();
		private IDeviceStatisticProvider _device;
		private PlayerAssignment _assignment;
		private readonly Guid _gameId;
		private readonly DateTime _gameStartTime;
		private readonly IGameEventHub _eventHub;
		private IDeviceCurrentStateData _lastStateData = DeviceCurrentStateData.Empty();
		private bool _isGameFinished;
		private bool _isReadingStatsPaused;
		private readonly DevicePlaceProcessingHandler _placeHandler;
		private readonly TeamsRatePointsProcessingHandler _teamRateHandler;


		public List<AchievementType> Achievements { get; private set; } = new List<AchievementType>();
		public TeamValue TeamColor { get; set; }
		public ushort PlayerId { get; }
		public string PlayerGameNickName => _assignment?.PlayerNickName ?? ((IDeviceContract)_device).DeviceName;
		public DeviceType DeviceType => ((IDeviceContract)_device).Type;
		public int AmmunitionCount { get; }
		public bool IsVampireEnabled { get; }
		public ushort? CapturedDevicePlayerId { get; private set; }
		public DateTime CapturingStartTime { get; private set; }
		public int CapturingPoints { get; set; }
		public PhysicalAddress DeviceId => ((IDeviceContract)_device).MacAddress;
		/// <summary>
		/// A zero shot count is treated as 1 to avoid dividing by zero: 0 hits of 0 shots gives 0,
		/// and 7 hits of 20 shots gives 0.35.
		/// </summary>
		public decimal Accuracy => (decimal)HitsCount / (ShotsCount == 0 ? 1 : ShotsCount);
		public ushort DeathsCount { get; private set; }
		public ushort DeviceCapturingsCount { get; private set; }
		public ushort FragsCount { get; private set; }
		public ushort HitsCount { get; private set; }
		public int RatePoints { get; private set; }
		public ushort RevivalsCount { get; private set; }
		public ushort ShotsCount { get; private set; }
		public ushort TeammateKillsCount { get; private set; }
		public ushort TreatmentsCount { get; private set; }
		public ushort WoundsCount { get; private set; }
		public DeviceStateEnum DeviceState => ((IDeviceContract)_device).DeviceState;

		/// <summary>
		/// Player id, team, bullet count and vampire mode are read once from the device here. The
		/// player-data and mobile stat-request subscriptions are added only when the device
		/// supports player assignment.
		/// </summary>
		public DeviceGameStatistic(IDeviceStatisticProvider device, Guid gameId, DateTime gameStartTime,
			DevicePlaceProcessingHandler placeHandler, TeamsRatePointsProcessingHandler teamRateHandler,
			IGameEventHub eventHub)
		{
			_device = device;
			_gameId = gameId;
			_gameStartTime = gameStartTime;
			_eventHub = eventHub;
			PlayerId = ((IPlayableDeviceContract)_device).GetCurrentPlayerId();
			TeamColor = ((IPlayableDeviceContract)_device).GetCurrentTeam();
			AmmunitionCount = _device.GetWeaponsBulletsCount();
			IsVampireEnabled = device.GetVampireMode();
			_placeHandler = placeHandler;
			_teamRateHandler = teamRateHandler;
			_isReadingStatsPaused = false;
			var assignedDevice = _device as IPlayerAssignedDevice;
			if (assignedDevice != null)
			{
				_assignment = assignedDevice.Player as PlayerAssignment;
				assignedDevice.PlayerDataChanged += PlayerAssignedDevice_PlayerDataChanged;
				if (assignedDevice.HasAssignmentToMobilePlayer)
				{
					_assignment.MobilePlayer.GameStatRequestReceived += MobilePlayerGameStatRequestReceived;
				}
			}
		}

		private void PlayerAssignedDevice_PlayerDataChanged(IPlayerAssignment assignment)
		{
			// The handler is removed from the previous mobile player before the new one is
			// attached, so a re-assignment never leaves two live subscriptions.
			if(_assignment != null && _assignment.AssignedToMobilePlayer)
			{
				_assignment.MobilePlayer.GameStatRequestReceived -= MobilePlayerGameStatRequestReceived;
			}
			_assignment = assignment as PlayerAssignment;
			if (_assignment != null && _assignment.AssignedToMobilePlayer)
			{
				_assignment.MobilePlayer.GameStatRequestReceived += MobilePlayerGameStatRequestReceived;
			}
		}

		private void MobilePlayerGameStatRequestReceived(Guid gameId)
		{
			// A request for another game is still answered, with only a received status and no
			// statistics.
			if (_gameId != gameId)
			{
				((IDeviceContract)_device).Log($"--Got GameStat request from mobile with wrong gameId: {gameId}", Log.LogMessageType.ERROR);
				_assignment.MobilePlayer.SubmitGameStatsToDevice(DatagramStatus.GameStatReceived);
				return;
			}
			// Places for the red and green sides come from the place callback, and team scores
			// from the team-rate callback.
			var place = _placeHandler(TeamColor, DeviceId);
			var (RedPlace, GreenPlace) = place;
			var scores = _teamRateHandler();
			_assignment.MobilePlayer.SubmitGameStatsToDevice(_gameId, RedPlace, GreenPlace, scores, this);
		}

		/// <summary>
		/// Returns right after starting the task. The loop ends when a FINISH event arrives or
		/// cancellation is requested, then stops device reading and removes both subscriptions.
		/// </summary>
		public void RunReadStatisticTask(CancellationToken cancellationToken)
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					_device.StartReadingStatistic(_gameId, _gameStartTime);
					while (!_isGameFinished)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							break;
						}
						// Set by ReplaceDevice while the device is being swapped, so the loop does
						// not poll a device that is being stopped.
						if (_isReadingStatsPaused)
						{
							System.Threading.Thread.Sleep(UPDATE_PERIOD);
							continue;
						}
						var events = _device.GetGameStatistic();
						if (events != null)
						{
							_events.AddRange(events);
							// The check covers the whole accumulated list, not just this batch, so
							// the game counts as finished once any FINISH has arrived.
							_isGameFinished = _events.Any(x => x.EventType == DeviceEventType.FINISH);
							IDeviceEvent currentEvent = null;
							foreach (var deviceEvent in events)
							{
								try
								{
									currentEvent = deviceEvent;
									if (deviceEvent.EventType == DeviceEventType.START)
									{
										((IDeviceContract)_device).Log($"Got start game event", Log.LogMessageType.INFO);
									}
									_eventHub.SubmitEvent(deviceEvent, PlayerId, TeamColor);
								}
								catch (Exception e)
								{
									// An error is handled per event, so one bad event does not
									// stop the rest of the batch from reaching the hub. It does
									// detach the mobile stat-request handler.
									var message = $"Unable to process stats events: {e.Message}; {currentEvent?.GetDebugData()}";
									((IDeviceContract)_device).Log(message, Log.LogMessageType.ERROR);
									System.Console.WriteLine(message);
									UnsubscribeFromMobilePlayer();
								}
							}
						}

						var currentState = _device.GetCurrentState();
						// A StateChangedEvent is sent only when the polled state differs from the
						// last one sent.
						if (!currentState.Equals(_lastStateData))
						{
							_lastStateData = currentState;
							var stateChangedEvent = new StateChangedEvent(PlayerGameNickName, currentState);
							_eventHub.SubmitEvent(stateChangedEvent, PlayerId, TeamColor);
						}

						System.Threading.Thread.Sleep(UPDATE_PERIOD);
					}
					_device.StopReadingStatistic(_gameId);
					UnsubscribeFromMobilePlayer();
					UnsubscribeFromDevicePlayerData();
				}
				catch (Exception e) when (new Func<bool>(() => { return true; }).Invoke())
				{
					UnsubscribeFromMobilePlayer();
					UnsubscribeFromDevicePlayerData();
					((IDeviceContract)_device).Log($"Error GameStat request: " + e.Message, Log.LogMessageType.ERROR);
					_device.StopReadingStatistic(_gameId);
				}
			});
		}

		private void UnsubscribeFromDevicePlayerData()
		{
			var assignedDevice = _device as IPlayerAssignedDevice;
			if (assignedDevice != null)
			{
				assignedDevice.PlayerDataChanged -= PlayerAssignedDevice_PlayerDataChanged;
			}
		}

		private void UnsubscribeFromMobilePlayer()
		{
			if (_assignment != null && _assignment.AssignedToMobilePlayer)
			{
				_assignment.MobilePlayer.GameStatRequestReceived -= MobilePlayerGameStatRequestReceived;
			}
		}

		/// <summary>
		/// Runs under _eventLock so concurrent updates cannot interleave the counter additions.
		/// </summary>
		public void SubmitUpdate(IDeviceStatisticUpdateContract update)
		{
			lock (_eventLock)
			{
				RatePoints += update.RatePoints;
				WoundsCount += update.WoundsCount;
				ShotsCount += update.ShotsCount;
				RevivalsCount += update.RevivalsCount;
				DeathsCount += update.DeathsCount;
				FragsCount += update.FragsCount;
				HitsCount += update.HitsCount;
				// In vampire mode a player can change sides, so the team follows the colour
				// carried by the update.
				if (IsVampireEnabled && TeamColor != update.PlayerTeamColor)
				{
					TeamColor = update.PlayerTeamColor;
				}
				switch (update.EventType)
				{
					case GameEventType.TREATMENT:
						TreatmentsCount++;
						break;
					case GameEventType.DEVICE_CAPTURING:
						DeviceCapturingsCount++;
						break;
					case GameEventType.TEAMMATE_KILL:
						TeammateKillsCount++;
						break;
					// Treating an opponent also counts as a treatment.
					case GameEventType.OPPONENT_TREATMENT:
						TreatmentsCount++;
						break;
				}
				if(update.Achievements?.Count() > 0)
				{
					Achievements.AddRange(update.Achievements);
				}
			}
		}

		public void ReplaceDevice(IPlayableDeviceContract device)
		{
			// Setting the pause flag first makes the poll loop sleep rather than read from the old
			// device while it is being stopped and replaced.
			_isReadingStatsPaused = true;
			_device.StopReadingStatistic(_gameId);
			UnsubscribeFromDevicePlayerData();
			_device = device as IDeviceStatisticProvider;
			if (_device is IPlayerAssignedDevice newAssignedDevice)
			{
				newAssignedDevice.PlayerDataChanged += PlayerAssignedDevice_PlayerDataChanged;
			}
			_device.StartReadingStatistic(_gameId, _gameStartTime);
			if (_isGameFinished) // this mean that no more retries for this device
			{
				// FINISH disconnected device pairs with NEW device, produces inaccurate result
				// So we should remove FINISH and start new catching process
				_isGameFinished = false;
				_events.Remove(_events.First(x => x.EventType == DeviceEventType.FINISH));
			}
			_isReadingStatsPaused = false;
		}

		public void SetDeviceCapturing(ushort devicePlayerId, DateTime startTime)
		{
			CapturedDevicePlayerId = devicePlayerId;
			CapturingStartTime = startTime;
			// Each new capture starts with zero points.
			CapturingPoints = 0;
		}

		public bool Equals(IDeviceGameStatistic other)
		{
			// Two statistics are equal when their devices have the same MAC address.
			return Equals(DeviceId, other.DeviceId);
		}
	}
}
