/*
 * Turns device events from a running or recorded game into per-player statistic updates.
 * SubmitEvent looks up the stats of the device that sent an event and routes it to one of two
 * switches: one for complex (player) devices and one for field devices. Each handler returns a
 * list of DeviceStatisticUpdate records for the affected device and, when it is known, for the
 * opponent that caused the event, with rate points taken from an event-points table. Stats come
 * either from lookup delegates passed to Create or from a fixed device list passed to
 * CreateOffline. Capturing a field device starts a per-player timer that pays keeping points
 * through KeepDeviceUpdate; recapture or disconnection stops it with a prorated final reward, and
 * SetEndGame cancels every timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Server.Statistic;

namespace ObreFen.Server
{
    /// <summary>
    /// Holds no per-event state of its own besides the last-wounder map and the keeping timers.
    /// Every other counter lives in the IDeviceGameStatistic objects it reads and occasionally
    /// mutates (team color, capturing data, capturing points).
    /// </summary>
    internal class GameStatisticProcessor
    {
        /// <summary>
        /// Index by player id used only in offline mode. After the offline constructor runs, each
        /// key is unique, because duplicate ids are replaced with free ones.
        /// </summary>
        private readonly Dictionary<ushort, IDeviceGameStatistic> _deviceStatsByPlayerId = new Dictionary<ushort, IDeviceGameStatistic>();
        /// <summary>
        /// Points credited per game event type. Lookups use the indexer, so an event type missing
        /// from the table throws KeyNotFoundException at the point where points are added.
        /// </summary>
        private readonly Dictionary<GameEventType, int> _eventPoints;
        /// <summary>
        /// Only the offline constructor assigns this list; it backs DeviceStats and the offline
        /// captured-device search.
        /// </summary>
        private readonly IList<IDeviceGameStatistic> _deviceStats;
        private readonly bool _isOfflineStats;

        /// <summary>
        /// Maps a field device's player id to the player id of the last known shooter that hit it,
        /// or 0 if it was hit only by unknown shooters. Read on revive to decide who captured the
        /// device; guarded by _hitsLock.
        /// </summary>
        private readonly Dictionary<ushort, ushort> _deviceLastWoundingBy = new Dictionary<ushort, ushort>();

        /// <summary>
        /// Online lookup from player id to stats; may return null, which SubmitEvent treats as an
        /// unknown player.
        /// </summary>
        private readonly Func<ushort, IDeviceGameStatistic> _getDeviceStats;
        /// <summary>
        /// Online lookup used by the explosion handler to find the player that currently holds a
        /// given device.
        /// </summary>
        private readonly Func<ushort, IDeviceGameStatistic> _getCapturedDeviceStats;
        /// <summary>
        /// Serializes access to _deviceLastWoundingBy between wounding and revive handling.
        /// </summary>
        private readonly object _hitsLock = new object();
        private readonly ILog _log;

        /// <summary>
        /// Length of one keeping-reward interval: a player holding a captured device earns the
        /// DeviceCaptured points once per interval.
        /// </summary>
        private const int KEEPING_REWARD_DELAY_SEC = 60;
        private const int KEEPING_REWARD_DELAY_MS = KEEPING_REWARD_DELAY_SEC * 1000;

        /// <summary>
        /// Guards _keepingTimers and the reward paths that depend on a timer still being
        /// registered. In the revive path this lock is taken while _hitsLock is already held.
        /// </summary>
        private object _timerLock = new object();
        /// <summary>
        /// One timer per keeping player id; an entry means that player is currently accruing
        /// keeping rewards.
        /// </summary>
        private Dictionary<ushort, TimerEx> _keepingTimers = new Dictionary<ushort, TimerEx>();
        private readonly StartGameParameters _gameParameters;
        /// <summary>
        /// Base moment that event offsets are added to. The offline constructor leaves it at
        /// DateTime's default value, so offline event times are offsets from DateTime.MinValue.
        /// </summary>
        private readonly DateTime _gameStartTime;

        /// <summary>
        /// Carries keeping-reward updates, which are produced by timers and timer stops rather than
        /// returned to the SubmitEvent caller. Subscribers may therefore be called from the timer's
        /// callback.
        /// </summary>
        public event Action<DeviceStatisticUpdate> KeepDeviceUpdate;
        
        public IEnumerable<IDeviceGameStatistic> DeviceStats
        {
            // Returns the list given to CreateOffline; a processor built by Create never assigns
            // it.
            get { return _deviceStats; }
        }

        /// <summary>
        /// Online mode: stats are fetched live through the delegates, and the event-points table
        /// comes from the scenario in the start parameters.
        /// </summary>
        private GameStatisticProcessor(StartGameParameters parameters, 
            DateTime startTime,
            Func<ushort, IDeviceGameStatistic> getDeviceStats, 
            Func<ushort, IDeviceGameStatistic> getCapturedDeviceStats, 
            ILog log)
        {
            _getDeviceStats = getDeviceStats;
            _getCapturedDeviceStats = getCapturedDeviceStats;
            _eventPoints = parameters.Scenario.GetScenarioEventPoint();
            _gameParameters = parameters;
            _gameStartTime = startTime;
            _isOfflineStats = false;
            // The log may be null; every use goes through the null-conditional operator. The
            // offline constructor never sets it.
            _log = log;
        }

        /// <summary>
        /// Offline mode: the device list is fixed and indexed here once, so later lookups never
        /// call a delegate.
        /// </summary>
        private GameStatisticProcessor(
            IList<IDeviceGameStatistic> devices,
            Dictionary<GameEventType, int> eventPoints)
        {
            _deviceStats = devices;
            _eventPoints = eventPoints;
            _isOfflineStats = true;
            // Ids already taken by any device, collected before re-keying so that replacement ids
            // cannot collide with an existing one.
            ushort[] usedIds = devices.Select(x => x.PlayerId).Distinct().ToArray();

            // Candidate replacement ids in ascending order. Range(0, 0xFFFF) yields 0 through
            // 65534, with the used ids removed.
            List<ushort> freeIds = Enumerable.Range(0, 0xFFFF).Select(x => (ushort)x).Except(usedIds).ToList();

            // The first device seen with a given id keeps it; each later device with the same id
            // is moved to the lowest remaining free id. Example: two devices share id 5 and ids 0
            // and 1 are used, so the second becomes id 2.
            foreach (IDeviceGameStatistic dev in devices)
            {
                if (_deviceStatsByPlayerId.ContainsKey(dev.PlayerId))
                {
                    ushort freeId = freeIds.FirstOrDefault();
                    // Removing the id means the next duplicate receives a different one.
                    freeIds.Remove(freeId);
                    (dev as OfflineDeviceStatistic).SetPlayerId(freeId);
                }

                // Uses dev.PlayerId after any reassignment, so the device is indexed under its new
                // id.
                _deviceStatsByPlayerId.Add(dev.PlayerId, dev);
            }
        }

        /// <summary>
        /// Entry point for one event. The returned list may be empty, and when an opponent is
        /// involved it usually holds the opponent's update before the sender's own update.
        /// </summary>
        public IList<DeviceStatisticUpdate> SubmitEvent(IDeviceEvent deviceEvent, ushort playerId, TeamValue playerTeamColor)
        {
            IDeviceGameStatistic deviceStats = GetDeviceStats(playerId);
            IList<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();
            // Unknown senders produce an empty list instead of an exception, and only a debug log
            // line records the drop.
            if (deviceStats == null)
            {
                _log?.Debug($"!!!!!!       Event ignored, player not found: {playerId}; {deviceEvent.GetDebugData()}");
                return updates;
            }

            // Complex physical devices go through the player rules; every other device type goes
            // through the field-device rules.
            if (deviceStats.DeviceType.IsOfPhysicalType(DeviceType.Complex))
            {
                updates = ProcessComplexEvent(deviceEvent, deviceStats, playerTeamColor);
            }
            else
            {
                updates = ProcessFieldDeviceEvent(deviceEvent, deviceStats, playerTeamColor);
            }

            return updates;
        }

        /// <summary>
        /// Online mode defers to the delegate; offline mode answers from the re-keyed index and
        /// returns null for ids not in it.
        /// </summary>
        private IDeviceGameStatistic GetDeviceStats(ushort playerId)
        {
            if (!_isOfflineStats)
            {
                return _getDeviceStats.Invoke(playerId);
            }

            if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                return null;

            return _deviceStatsByPlayerId[playerId];
        }

        /// <summary>
        /// Offline mode searches the device list for the entry whose CapturedDevicePlayerId equals
        /// the id, but only after checking that the id itself is a known device.
        /// </summary>
        private IDeviceGameStatistic GetCapturedDeviceStats(ushort playerId)
        {
            if (!_isOfflineStats)
            {
                return _getCapturedDeviceStats.Invoke(playerId);
            }

            if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                return null;

            return _deviceStats.FirstOrDefault(x => x.CapturedDevicePlayerId == playerId);
        }

        /// <summary>
        /// Dispatches player-device events. Kinds without a dedicated handler produce a single
        /// pass-through update whose type is the event type cast to GameEventType.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessComplexEvent(
            IDeviceEvent deviceEvent,
            IDeviceGameStatistic playerStats,
            TeamValue playerTeamColor)
        {
            switch (deviceEvent.EventType)
            {
                case DeviceEventType.LogicalOpponentWounding:
                    return ProcessingWoundingEvent(deviceEvent, playerStats, playerTeamColor);
                case DeviceEventType.LogicalShooting:
                    return ProcessingShootingEvent(deviceEvent, playerStats);
                case DeviceEventType.LogicalPlayerDeath:
                    return ProcessingDeathEvent(deviceEvent, playerStats, playerTeamColor);
                case DeviceEventType.LogicalPlayerRevive:
                    return ProcessingReviveEvent(deviceEvent, playerStats, playerTeamColor);
                case DeviceEventType.LogicalHealing:
                    return ProcessingHealingEvent(deviceEvent, playerStats);
                case DeviceEventType.LogicalDeviceStateUpdate:
                    return ProcessingDeviceStateUpdateEvent(deviceEvent, playerStats);
                default:
                    // A disconnecting player stops their own keeping timer, which settles the
                    // prorated reward up to the disconnection time.
                    if (deviceEvent.EventType == DeviceEventType.LogicalDisconnection)
                    {
                        StopDeviceKeepingEventTimer(playerStats, GetEventTime(deviceEvent.Time));
                    }
                    // Pass-through update: event type cast straight to GameEventType, with no
                    // counters or points changed.
                    DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                            playerStats.DeviceId,
                            playerStats.DeviceType,
                            (GameEventType)deviceEvent.EventType,
                            GetEventTime(deviceEvent.Time),
                            playerStats.PlayerId,
                            playerTeamColor,
                            playerStats.PlayerGameNickName,
                            playerStats.AmmunitionCount,
                            deviceEvent);
                    return new List<DeviceStatisticUpdate> { updateLocal };
            }
        }

        /// <summary>
        /// Dispatches field-device events. Field devices have no ammunition count, so pass-through
        /// updates are built with the field-device factory.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessFieldDeviceEvent(
            IDeviceEvent deviceEvent,
            IDeviceGameStatistic deviceStats,
            TeamValue playerTeamColor)
        {
            switch (deviceEvent.EventType)
            {
                case DeviceEventType.LogicalOpponentWounding:
                    return ProcessingFieldDeviceWoundingEvent(deviceEvent, deviceStats, playerTeamColor);
                case DeviceEventType.LogicalPlayerDeath:
                    return ProcessingFieldDeviceDeathEvent(deviceEvent, deviceStats, playerTeamColor);
                case DeviceEventType.LogicalPlayerRevive:
                    return ProcessingFieldDeviceReviveEvent(deviceEvent, deviceStats, playerTeamColor);
                case DeviceEventType.LogicalHealing:
                    return ProcessingFieldDeviceHealingEvent(deviceEvent, deviceStats);
                case DeviceEventType.LogicalDeviceStateUpdate:
                    return ProcessingFieldDeviceStateUpdateEvent(deviceEvent, deviceStats);
                case DeviceEventType.LogicalDeviceAdditional:
                    return ProcessingFieldDeviceAdditionalDeviceEvent(deviceEvent, deviceStats);
                case DeviceEventType.LogicalDeviceExplosion:
                    return ProcessingFieldDeviceExplosionEvent(deviceEvent, deviceStats);
                default:
                    // When a field device disconnects, the keeping timer of the player recorded as
                    // holding it is stopped, not a timer for the device itself.
                    if (deviceEvent.EventType == DeviceEventType.LogicalDisconnection)
                    {
                        if (deviceStats.CapturedDevicePlayerId != null)
                        {
                            IDeviceGameStatistic capturedPlayerStats =
                                GetDeviceStats(deviceStats.CapturedDevicePlayerId.Value);
                            StopDeviceKeepingEventTimer(capturedPlayerStats, GetEventTime(deviceEvent.Time));
                        }
                    }

                    DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                            deviceStats.DeviceId,
                            deviceStats.DeviceType,
                            (GameEventType)deviceEvent.EventType,
                            GetEventTime(deviceEvent.Time),
                            deviceStats.PlayerId,
                            playerTeamColor,
                            deviceStats.PlayerGameNickName,
                            deviceEvent: deviceEvent);
                    return new List<DeviceStatisticUpdate> { updateLocal };
            }
        }

        /// <summary>
        /// Produces up to two updates: a hit credit for the shooter, if known, and the wound record
        /// for the victim, in that order.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingWoundingEvent(IDeviceEvent deviceEvent,
            IDeviceGameStatistic playerStats,
            TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> result = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                playerStats.DeviceId,
                playerStats.DeviceType,
                (GameEventType)deviceEvent.EventType,
                GetEventTime(deviceEvent.Time),
                playerStats.PlayerId,
                playerTeamColor,
                playerStats.PlayerGameNickName,
                playerStats.AmmunitionCount,
                deviceEvent);

            WoundingDeviceEvent woundingDeviceEvent = (WoundingDeviceEvent)deviceEvent;
            // One wound per event, with the damage value reported as the health change.
            updateLocal.WoundsCount++;
            updateLocal.HealthPointsChanged = woundingDeviceEvent.Damage;

            // EnemyPlayerID names the shooter; if it is unknown, only the victim's update is
            // returned.
            IDeviceGameStatistic opponentStats = GetDeviceStats(woundingDeviceEvent.EnemyPlayerID);
            if (opponentStats != null)
            {
                updateLocal.SetOpponent(opponentStats);
                
                DeviceStatisticUpdate updateWeapon = DeviceStatisticUpdate.CreateComplexUpdate(
                    opponentStats.DeviceId,
                    opponentStats.DeviceType,
                    GameEventType.HitsCountChanged,
                    GetEventTime(deviceEvent.Time),
                    opponentStats.PlayerId,
                    opponentStats.TeamColor,
                    opponentStats.PlayerGameNickName,
                    opponentStats.AmmunitionCount,
                    deviceEvent);
                // The shooter earns HitsCountChanged points and one hit, and is linked back to the
                // victim as its opponent.
                updateWeapon.RatePoints += _eventPoints[GameEventType.HitsCountChanged];
                updateWeapon.HitsCount++;

                updateWeapon.SetOpponent(playerStats);
                result.Add(updateWeapon);
            }

            result.Add(updateLocal);
            return result;
        }

        /// <summary>
        /// A hit on a field device becomes a capturing update for the device, a credit for the
        /// shooter and, for capture points, an extra opponent-hit update. The shooter is also
        /// remembered so that a later revive can name the capturer.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceWoundingEvent(IDeviceEvent deviceEvent,
            IDeviceGameStatistic deviceStats, TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(deviceStats.DeviceId,
                deviceStats.DeviceType,
                GameEventType.DeviceCapturing,
                GetEventTime(deviceEvent.Time),
                deviceStats.PlayerId,
                playerTeamColor,
                deviceStats.PlayerGameNickName,
                FieldDeviceState.DefaultDeviceState,
                deviceEvent);

            WoundingDeviceEvent woundingDeviceEvent = (WoundingDeviceEvent)deviceEvent;

            IDeviceGameStatistic opponentStats = GetDeviceStats(woundingDeviceEvent.EnemyPlayerID);
            // The map entry is created with 0 on the first hit. It is only overwritten when the
            // shooter is known, so an unknown shooter leaves the previous known shooter in place.
            lock (_hitsLock)
            {
                if (!_deviceLastWoundingBy.ContainsKey(deviceStats.PlayerId))
                {
                    _deviceLastWoundingBy.Add(deviceStats.PlayerId, 0);
                }
                if (opponentStats != null)
                {
                    _deviceLastWoundingBy[deviceStats.PlayerId] = opponentStats.PlayerId;
                }
            }

            updateLocal.HealthPointsChanged = woundingDeviceEvent.Damage;
            updateLocal.OpponentTeamColor = woundingDeviceEvent.EnemyTeam;
            // The device state sent with the update depends on the logical type: battle bases use
            // their own state, and other devices are treated as capturable.
            FieldDeviceState fieldState = FieldDeviceState.CapturableDeviceState;
            if (deviceStats.DeviceType.IsOfLogicalType(DeviceType.BattleBase))
            {
                fieldState = FieldDeviceState.BattleBaseDeviceState;
            }
            
            updateLocal.SetFieldState(fieldState);
            if (opponentStats != null)
            {
                updateLocal.SetOpponent(opponentStats);
                
                DeviceStatisticUpdate updateWeapon;

                // A battle base hit is recorded as a plain hit for the shooter, with no points or
                // hit count added here. A capture point hit earns DeviceCapturing points and one
                // capturing count.
                if (deviceStats.DeviceType.IsOfLogicalType(DeviceType.BattleBase))
                {
                    // BattleBase hit
                    updateWeapon = DeviceStatisticUpdate.CreateComplexUpdate(
                        opponentStats.DeviceId,
                        opponentStats.DeviceType,
                        GameEventType.HitsCountChanged,
                        GetEventTime(deviceEvent.Time),
                        opponentStats.PlayerId,
                        opponentStats.TeamColor,
                        opponentStats.PlayerGameNickName,
                        opponentStats.AmmunitionCount,
                        deviceEvent);
                }
                else
                {
                    // CapturePoint hit
                    updateWeapon = DeviceStatisticUpdate.CreateComplexUpdate(
                        opponentStats.DeviceId,
                        opponentStats.DeviceType,
                        GameEventType.DeviceCapturing,
                        GetEventTime(deviceEvent.Time),
                        opponentStats.PlayerId,
                        opponentStats.TeamColor,
                        opponentStats.PlayerGameNickName,
                        opponentStats.AmmunitionCount,
                        deviceEvent);
                    updateWeapon.RatePoints += _eventPoints[GameEventType.DeviceCapturing];
                    updateWeapon.DeviceCapturingCount++;
                }

                updateWeapon.SetOpponent(deviceStats);
                updates.Add(updateWeapon);

                // Capture points also get an opponent-hit update tagged with the shooter's team
                // color, so listeners can see which team is attacking the point.
                if (deviceStats.DeviceType.IsOfLogicalType(DeviceType.CapturePoint))
                {
                    DeviceStatisticUpdate hitDeviceUpdate = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                        deviceStats.DeviceId,
                        deviceStats.DeviceType,
                        GameEventType.DeviceOpponentHit,
                        GetEventTime(deviceEvent.Time),
                        updateLocal.PlayerId,
                        opponentStats.TeamColor,
                        deviceStats.PlayerGameNickName,
                        deviceEvent: deviceEvent);
                    
                    updates.Add(hitDeviceUpdate);
                }
            }

            // The device's own update is always last, even when no shooter was found.
            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// The victim always gets one death and the Deaths points. The killer gets an update only
        /// when the kill reason is Opponent and the killer's stats are found.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingDeathEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats,
            TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
            playerStats.DeviceId,
            playerStats.DeviceType,
            (GameEventType)deviceEvent.EventType,
            GetEventTime(deviceEvent.Time),
            playerStats.PlayerId,
            playerTeamColor,
            playerStats.PlayerGameNickName,
            playerStats.AmmunitionCount,
            deviceEvent);

            updateLocal.DeathsCount++;
            updateLocal.RatePoints += _eventPoints[GameEventType.Deaths];

            KillingDeviceEvent killingDeviceEvent = (KillingDeviceEvent)deviceEvent;
            // Deaths from any reason other than an opponent are charged to the victim alone.
            if (killingDeviceEvent.KillReason != KillReasonType.Opponent)
            {
                updates.Add(updateLocal);
                return updates;
            }

            IDeviceGameStatistic killerStats = GetDeviceStats(killingDeviceEvent.EnemyPlayerID);

            // An unknown killer is handled the same way whether or not the event names an enemy
            // team: only the victim's update is returned.
            if (killerStats == null && killingDeviceEvent.EnemyTeam == TeamValue.None)
            {
                updates.Add(updateLocal);
                return updates;
            }

            if (killerStats != null)
            {
                updateLocal.SetOpponent(killerStats);

                // Equal team colors select FragsCountChanged points; different colors select
                // EnemiesCountChanged points. Both branches add one to FragsCount.
                if (killerStats.TeamColor == playerTeamColor)
                {
                    DeviceStatisticUpdate updateFrag = DeviceStatisticUpdate.CreateComplexUpdate(
                        killerStats.DeviceId,
                        killerStats.DeviceType,
                        GameEventType.FragsCountChanged,
                        GetEventTime(deviceEvent.Time),
                        killerStats.PlayerId,
                        killerStats.TeamColor,
                        killerStats.PlayerGameNickName,
                        killerStats.AmmunitionCount,
                        deviceEvent);
                    updateFrag.FragsCount++;
                    updateFrag.RatePoints += _eventPoints[GameEventType.FragsCountChanged];

                    updateFrag.SetOpponent(playerStats);
                    updates.Add(updateFrag);
                }
                else
                {
                    DeviceStatisticUpdate updateEnemyFrag = DeviceStatisticUpdate.CreateComplexUpdate(
                        killerStats.DeviceId,
                        killerStats.DeviceType,
                        GameEventType.EnemiesCountChanged,
                        GetEventTime(deviceEvent.Time),
                        killerStats.PlayerId,
                        killerStats.TeamColor,
                        killerStats.PlayerGameNickName,
                        killerStats.AmmunitionCount,
                        deviceEvent);
                    updateEnemyFrag.FragsCount++;
                    updateEnemyFrag.RatePoints += _eventPoints[GameEventType.EnemiesCountChanged];

                    updateEnemyFrag.SetOpponent(playerStats);
                    updates.Add(updateEnemyFrag);
                }
            }

            // Killer update first, victim update last.
            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// The destroyed device is always reported with the destructed state. Its destroyer earns
        /// DeviceDestructed points and one capturing count only if known and the kill reason is
        /// Opponent.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceDeathEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats,
            TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                playerStats.DeviceId,
                playerStats.DeviceType,
                GameEventType.DeviceDestructed,
                GetEventTime(deviceEvent.Time),
                playerStats.PlayerId,
                playerTeamColor,
                playerStats.PlayerGameNickName,
                FieldDeviceState.DestructedDeviceState,
                deviceEvent);

            KillingDeviceEvent killingDeviceEvent = (KillingDeviceEvent)deviceEvent;

            IDeviceGameStatistic killerStats = GetDeviceStats(killingDeviceEvent.EnemyPlayerID);

            // The opponent is set from the lookup result before the kill reason is checked.
            updateLocal.SetOpponent(killerStats);
            
            if (killerStats != null && killingDeviceEvent.KillReason == KillReasonType.Opponent)
            {
                DeviceStatisticUpdate updateDestroyingPoint = DeviceStatisticUpdate.CreateComplexUpdate(
                    killerStats.DeviceId,
                    killerStats.DeviceType,
                    GameEventType.DeviceDestructed,
                    GetEventTime(deviceEvent.Time),
                    killerStats.PlayerId,
                    killerStats.TeamColor,
                    killerStats.PlayerGameNickName,
                    killerStats.AmmunitionCount,
                    deviceEvent);
                updateDestroyingPoint.DeviceCapturingCount++;
                updateDestroyingPoint.RatePoints += _eventPoints[GameEventType.DeviceDestructed];

                updateDestroyingPoint.SetOpponent(playerStats);
                updates.Add(updateDestroyingPoint);
            }

            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// Each revive adds one revival and the RevivalsCountChanged points to the player's update.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingReviveEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats,
            TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                playerStats.DeviceId, 
                playerStats.DeviceType,
                (GameEventType)deviceEvent.EventType,
                GetEventTime(deviceEvent.Time),
                playerStats.PlayerId,
                playerTeamColor,
                playerStats.PlayerGameNickName, 
                playerStats.AmmunitionCount,
                deviceEvent);

            RevivingDeviceEvent revivingDeviceEvent = (RevivingDeviceEvent)deviceEvent;
            // With vampire mode on, a revive can switch the player's team. The shared stats are
            // updated, while the update built above still carries the team color passed in.
            if (playerStats.IsVampireEnabled)
            {
                if(playerStats.TeamColor!=revivingDeviceEvent.PlayerTeam)
                    playerStats.TeamColor = revivingDeviceEvent.PlayerTeam;
            }

            updateLocal.RevivalsCount++;
            updateLocal.RatePoints += _eventPoints[GameEventType.RevivalsCountChanged];

            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// Only field-device and battle-base revive reasons produce output; any other reason
        /// returns an empty list. For a capture device, a revive means the team that last hit it
        /// has taken it.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceReviveEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic deviceStats,
            TeamValue playerTeamColor)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            RevivingDeviceEvent revivingDeviceEvent = (RevivingDeviceEvent)deviceEvent;
            
            if ((revivingDeviceEvent.ReviveReason == RevivalReasonType.FieldDevice || 
                revivingDeviceEvent.ReviveReason == RevivalReasonType.BattleBase))
            {
                // Battle bases report a revival and return to the default state; other devices
                // report DeviceCaptured and enter the destructing state.
                GameEventType logicalEventType = deviceStats.DeviceType.IsOfLogicalType(DeviceType.BattleBase) ?
                    GameEventType.RevivalsCountChanged : GameEventType.DeviceCaptured;

                FieldDeviceState newState = deviceStats.DeviceType.IsOfLogicalType(DeviceType.BattleBase) ?
                    FieldDeviceState.DefaultDeviceState : FieldDeviceState.DestructingDeviceState;

                DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                    deviceStats.DeviceId,
                    deviceStats.DeviceType,
                    logicalEventType,
                    GetEventTime(deviceEvent.Time),
                    deviceStats.PlayerId,
                    revivingDeviceEvent.PlayerTeam,
                    deviceStats.PlayerGameNickName, 
                    newState,
                    deviceEvent);

                // The device's team color changes to the reviving team before the capture is
                // credited below.
                deviceStats.TeamColor = revivingDeviceEvent.PlayerTeam;

                // The opponent-hit update is emitted only when the new team differs from the team
                // color given to SubmitEvent, so a revive to the same team adds none.
                if (revivingDeviceEvent.PlayerTeam != playerTeamColor)
                {
                    DeviceStatisticUpdate hitUpdate = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                        deviceStats.DeviceId,
                        deviceStats.DeviceType,
                        GameEventType.DeviceOpponentHit,
                        GetEventTime(deviceEvent.Time),
                        updateLocal.PlayerId,
                        revivingDeviceEvent.PlayerTeam,
                        deviceStats.PlayerGameNickName,
                        deviceEvent: deviceEvent);
                    updates.Add(hitUpdate);
                }

                // The capture is credited to the last known shooter from the wounding map, and
                // only for non-battle-base devices that have been hit at least once.
                lock (_hitsLock)
                {
                    if (newState == FieldDeviceState.DestructingDeviceState
                        && _deviceLastWoundingBy.ContainsKey(deviceStats.PlayerId))
                    {
                        // A value of 0 means no known shooter; if no player has id 0 the lookup
                        // returns null and nothing is credited.
                        ushort keepingPlayerId = _deviceLastWoundingBy[deviceStats.PlayerId];

                        IDeviceGameStatistic keepingPlayer = GetDeviceStats(keepingPlayerId);

                        if (keepingPlayer != null)
                        {
                            updateLocal.SetOpponent(keepingPlayer);
                            // When a debugger is attached and the opponent's team differs from the
                            // new device team, execution pauses here; otherwise the check has no
                            // effect.
                            if (updateLocal.OpponentTeamColor != revivingDeviceEvent.PlayerTeam && System.Diagnostics.Debugger.IsAttached)
                            {
                                System.Diagnostics.Debugger.Break();
                            }
                            // Records on the player which device they hold and since when. The
                            // explosion lookup and the keeping-reward proration later read this
                            // data.
                            keepingPlayer.SetDeviceCapturing(deviceStats.PlayerId,
                                _gameStartTime + revivingDeviceEvent.Time);

                            DeviceStatisticUpdate keepingEventUpdate =
                                DeviceStatisticUpdate.CreateComplexUpdate(
                                    keepingPlayer.DeviceId,
                                    keepingPlayer.DeviceType, 
                                    GameEventType.DeviceCaptured,
                                    GetEventTime(deviceEvent.Time),
                                    keepingPlayer.PlayerId, 
                                    keepingPlayer.TeamColor, 
                                    keepingPlayer.PlayerGameNickName,
                                    keepingPlayer.AmmunitionCount,
                                    deviceEvent);
                            // The capture adds one capturing count with no points; points for
                            // holding the device come from the keeping timer.
                            keepingEventUpdate.DeviceCapturingCount++;

                            updates.Add(keepingEventUpdate);

                            // Any earlier holder of this device is settled first. The device's
                            // previous captor id must be read before the SetDeviceCapturing call
                            // below overwrites it.
                            if (deviceStats.CapturedDevicePlayerId.HasValue)
                            {
                                IDeviceGameStatistic prevCapturedPlayerStats =
                                    GetDeviceStats(deviceStats.CapturedDevicePlayerId.Value);
                                StopDeviceKeepingEventTimer(prevCapturedPlayerStats, GetEventTime(revivingDeviceEvent.Time));
                            }

                            deviceStats.SetDeviceCapturing(keepingPlayerId, _gameStartTime + revivingDeviceEvent.Time);
                            // The timer start uses the event time, so a capture reported late is
                            // immediately paid for the whole intervals already elapsed.
                            StartDeviceKeepingEventTimer(keepingPlayer, GetEventTime(revivingDeviceEvent.Time));
                        }
                    }
                }
                updates.Add(updateLocal);
            }

            return updates;
        }

        /// <summary>
        /// Reports the healed amount as the health change, narrowed to short, with no counters or
        /// points added.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingHealingEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                playerStats.DeviceId,
                playerStats.DeviceType,
                (GameEventType)deviceEvent.EventType,
                GetEventTime(deviceEvent.Time),
                playerStats.PlayerId,
                playerStats.TeamColor,
                playerStats.PlayerGameNickName,
                playerStats.AmmunitionCount,
                deviceEvent);

            HealingDeviceEvent healingDeviceEvent = (HealingDeviceEvent)deviceEvent;
            updateLocal.HealthPointsChanged = (short)healingDeviceEvent.HealthPoints;

            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// Only battle bases report healing; healing events on any other field device return an
        /// empty list.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceHealingEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            HealingDeviceEvent healingDeviceEvent = (HealingDeviceEvent)deviceEvent;
            if (playerStats.DeviceType.IsOfLogicalType(DeviceType.BattleBase))
            {
                DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                    playerStats.DeviceId,
                    playerStats.DeviceType,
                    GameEventType.LogicalHealing,
                    GetEventTime(deviceEvent.Time),
                    playerStats.PlayerId,
                    playerStats.TeamColor,
                    playerStats.PlayerGameNickName,
                    FieldDeviceState.DefaultDeviceState,
                    deviceEvent);
                updateLocal.HealthPointsChanged = (short)healingDeviceEvent.HealthPoints;

                updates.Add(updateLocal);
            }
            return updates;
        }

        /// <summary>
        /// Adds the number of shots carried by the event, so one event can count several shots.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingShootingEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic playerStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                playerStats.DeviceId,
                playerStats.DeviceType,
                (GameEventType)deviceEvent.EventType, 
                GetEventTime(deviceEvent.Time),
                playerStats.PlayerId,
                playerStats.TeamColor,
                playerStats.PlayerGameNickName,
                playerStats.AmmunitionCount,
                deviceEvent);

            ShootingDeviceEvent shootingDeviceEvent = (ShootingDeviceEvent)deviceEvent;
            updateLocal.ShotsCount += shootingDeviceEvent.ShotCount;

            updates.Add(updateLocal);
            return updates;
        }

        /// <summary>
        /// Handles a player acting on a field device. ActionType 0 is a capture; any other value is
        /// a defuse for nuclear cases or a flag action for other devices.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceAdditionalDeviceEvent(IDeviceEvent deviceEvent,
            IDeviceGameStatistic deviceStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            FieldDeviceFieldEvent fieldDeviceFieldEvent = (FieldDeviceFieldEvent)deviceEvent;

            FieldDeviceState newState = FieldDeviceState.DefaultDeviceState;
            DeviceStatisticUpdate capturingDeviceEventUpdate = null;
            GameEventType eventType;

            // The acting player can be unknown. Every use below is null-tolerant until the credit
            // block, which runs only for a known player.
            IDeviceGameStatistic capturingPlayer = GetDeviceStats(fieldDeviceFieldEvent.PlayerId);

            // Nuclear cases always announce an opponent hit, tagged with the acting player's team
            // or, if that player is unknown, the team carried by the event.
            if (deviceStats.DeviceType.IsOfLogicalType(DeviceType.NuclearCase))
            {
                DeviceStatisticUpdate hitUpdate = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                    deviceStats.DeviceId, 
                    deviceStats.DeviceType,
                    GameEventType.DeviceOpponentHit,
                    GetEventTime(deviceEvent.Time),
                    deviceStats.PlayerId,
                    capturingPlayer?.TeamColor ?? fieldDeviceFieldEvent.Team,
                    deviceStats.PlayerGameNickName, deviceEvent: deviceEvent);
                
                updates.Add(hitUpdate);

                eventType = fieldDeviceFieldEvent.ActionType == 0 ? GameEventType.DeviceCapturing : GameEventType.LogicalDiffuseDevice;

                if (eventType == GameEventType.DeviceCapturing)
                {
                    newState = FieldDeviceState.NuclearCapturedDeviceState;
                    capturingDeviceEventUpdate =
                        DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                            deviceStats.DeviceId, 
                            deviceStats.DeviceType,
                            eventType,
                            GetEventTime(deviceEvent.Time), 
                            deviceStats.PlayerId, 
                            deviceStats.TeamColor, 
                            deviceStats.PlayerGameNickName,
                            newState,
                            deviceEvent);

                    // Capturing records the case on the player so that a later explosion or defuse
                    // can find who holds it.
                    capturingPlayer?.SetDeviceCapturing(deviceStats.PlayerId,
                        _gameStartTime + fieldDeviceFieldEvent.Time);
                }
                else if (eventType == GameEventType.LogicalDiffuseDevice)
                {
                    newState = FieldDeviceState.NuclearDeviceState;
                    // For a defuse, the update is built for the device the acting player holds,
                    // through their CapturedDevicePlayerId, or for this case when there is none.
                    ushort? capturedPlayerId = capturingPlayer?.CapturedDevicePlayerId;
                    IDeviceGameStatistic lastCapturingPlayer =
                        GetDeviceStats(capturedPlayerId ?? deviceStats.PlayerId);

                    capturingDeviceEventUpdate =
                        DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                            lastCapturingPlayer.DeviceId,
                            lastCapturingPlayer.DeviceType, 
                            eventType,
                            GetEventTime(deviceEvent.Time), 
                            lastCapturingPlayer.PlayerId,
                            lastCapturingPlayer.TeamColor, 
                            lastCapturingPlayer.PlayerGameNickName,
                            newState,
                            deviceEvent);
                }
            }
            else
            {
                // Non-nuclear devices follow the same pattern with the plain captured state and
                // flag actions in place of defusing.
                eventType = fieldDeviceFieldEvent.ActionType == 0 ? GameEventType.DeviceCapturing : GameEventType.FlagAction;

                if (eventType == GameEventType.DeviceCapturing)
                {
                    newState = FieldDeviceState.CapturedDeviceState;
                    capturingDeviceEventUpdate =
                        DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                            deviceStats.DeviceId, 
                            deviceStats.DeviceType,
                            eventType,
                            GetEventTime(deviceEvent.Time), 
                            deviceStats.PlayerId, 
                            deviceStats.TeamColor, 
                            deviceStats.PlayerGameNickName,
                            newState,
                            deviceEvent);

                    capturingPlayer?.SetDeviceCapturing(deviceStats.PlayerId,
                        _gameStartTime + fieldDeviceFieldEvent.Time);
                }
                else if (eventType == GameEventType.FlagAction)
                {
                    newState = FieldDeviceState.FlagDeviceState;
                    ushort? capturedPlayerId = capturingPlayer?.CapturedDevicePlayerId;
                    // The flag update targets the device the acting player holds, through their
                    // CapturedDevicePlayerId, or this device when the player holds none or is
                    // unknown.
                    IDeviceGameStatistic capturedCapturingPlayer = GetDeviceStats(capturedPlayerId ?? deviceStats.PlayerId);

                    capturingDeviceEventUpdate =
                        DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                            capturedCapturingPlayer.DeviceId,
                            capturedCapturingPlayer.DeviceType, 
                            eventType,
                            GetEventTime(deviceEvent.Time), 
                            capturedCapturingPlayer.PlayerId,
                            capturedCapturingPlayer.TeamColor, 
                            capturedCapturingPlayer.PlayerGameNickName,
                            newState,
                            deviceEvent);
                }
            }

            // Points and a capturing count are paid only for flag actions and defuses, identified
            // by the resulting state; the capture action itself earns no points here.
            if (capturingPlayer != null)
            {
                capturingDeviceEventUpdate.SetOpponent(capturingPlayer);
                
                DeviceStatisticUpdate capturingPlayerEventUpdate =
                    DeviceStatisticUpdate.CreateComplexUpdate(
                        capturingPlayer.DeviceId,
                        capturingPlayer.DeviceType,
                        eventType, 
                        GetEventTime(deviceEvent.Time),
                        capturingPlayer.PlayerId, 
                        capturingPlayer.TeamColor, 
                        capturingPlayer.PlayerGameNickName,
                        capturingPlayer.AmmunitionCount,
                        deviceEvent);

                if (newState == FieldDeviceState.FlagDeviceState)
                {
                    capturingPlayerEventUpdate.RatePoints += _eventPoints[eventType];
                    capturingPlayerEventUpdate.DeviceCapturingCount++;
                }

                if (newState == FieldDeviceState.NuclearDeviceState)
                {
                    capturingPlayerEventUpdate.RatePoints += _eventPoints[eventType];
                    capturingPlayerEventUpdate.DeviceCapturingCount++;
                }

                updates.Add(capturingPlayerEventUpdate);
            }

            // The device-side update is always last, after the optional hit and player updates.
            updates.Add(capturingDeviceEventUpdate);
            return updates;
        }

        /// <summary>
        /// Only nuclear cases react to an explosion; other device types return an empty list.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceExplosionEvent(IDeviceEvent deviceEvent,
            IDeviceGameStatistic deviceStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();
            ExplosionDeviceEvent explosionDeviceEvent = (ExplosionDeviceEvent)deviceEvent;
            if (deviceStats.DeviceType.IsOfLogicalType(DeviceType.NuclearCase))
            {
                DeviceStatisticUpdate explosionEventUpdate =
                    DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                        deviceStats.DeviceId,
                        deviceStats.DeviceType,
                        GameEventType.DeviceExploded,
                        GetEventTime(deviceEvent.Time), deviceStats.PlayerId,
                        deviceStats.TeamColor, deviceStats.PlayerGameNickName,
                        FieldDeviceState.DestructedDeviceState,
                        deviceEvent);
                updates.Add(explosionEventUpdate);

                // The player credited is the one whose recorded captured device is this case, as
                // set when the case was captured.
                IDeviceGameStatistic opponentStats = GetCapturedDeviceStats(deviceStats.PlayerId);
                if (opponentStats != null)
                {
                    DeviceStatisticUpdate capturingPlayerEventUpdate =
                        DeviceStatisticUpdate.CreateComplexUpdate(
                            opponentStats.DeviceId, 
                            opponentStats.DeviceType,
                            GameEventType.DeviceExploded,
                            GetEventTime(deviceEvent.Time), 
                            opponentStats.PlayerId,
                            opponentStats.TeamColor, 
                            opponentStats.PlayerGameNickName,
                            opponentStats.AmmunitionCount,
                            deviceEvent);
                    // The holder earns DeviceExploded points and one capturing count. The
                    // explosion update then names the holder as opponent, and an opponent-hit
                    // update carries the holder's team.
                    capturingPlayerEventUpdate.RatePoints += _eventPoints[GameEventType.DeviceExploded];
                    capturingPlayerEventUpdate.DeviceCapturingCount++;
                    
                    updates.Add(capturingPlayerEventUpdate);
                    explosionEventUpdate.SetOpponent(opponentStats);
                    
                    DeviceStatisticUpdate hitUpdate = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                        deviceStats.DeviceId, 
                        deviceStats.DeviceType,
                        GameEventType.DeviceOpponentHit,
                        GetEventTime(deviceEvent.Time),
                        explosionEventUpdate.PlayerId,
                        opponentStats.TeamColor,
                        deviceStats.PlayerGameNickName, deviceEvent: deviceEvent);
                    
                    updates.Add(hitUpdate);
                }
            }

            return updates;
        }

        /// <summary>
        /// Reports the player's new state. With vampire mode on and a changed team in that state,
        /// it also emits an opponent-hit update with the new team and stores that team in the
        /// shared stats.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingDeviceStateUpdateEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic deviceStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            StateChangedEvent stateChangedEvent = (StateChangedEvent)deviceEvent;
            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateComplexUpdate(
                deviceStats.DeviceId,
                deviceStats.DeviceType,
                GameEventType.StateChanged,
                GetEventTime(deviceEvent.Time),
                deviceStats.PlayerId,
                deviceStats.TeamColor,
                deviceStats.PlayerGameNickName,
                deviceStats.AmmunitionCount,
                deviceEvent);
            updateLocal.SetCurrentState(stateChangedEvent.CurrentState);
            updates.Add(updateLocal);

            // The comparison runs before the assignment below, so the extra update appears only on
            // the event that actually changes the team.
            if (stateChangedEvent.CurrentState.CurrentTeam != deviceStats.TeamColor && deviceStats.IsVampireEnabled)
            {
                DeviceStatisticUpdate updateColorChanged = DeviceStatisticUpdate.CreateComplexUpdate(
                    deviceStats.DeviceId,
                    deviceStats.DeviceType,
                    GameEventType.DeviceOpponentHit,
                    GetEventTime(deviceEvent.Time),
                    updateLocal.PlayerId,
                    stateChangedEvent.CurrentState.CurrentTeam,
                    deviceStats.PlayerGameNickName,
                    deviceStats.AmmunitionCount,
                    deviceEvent);

                deviceStats.TeamColor = stateChangedEvent.CurrentState.CurrentTeam;
                updates.Add(updateColorChanged);
            }

            return updates;
        }

        /// <summary>
        /// Field devices only forward their new state, and team changes are not tracked here.
        /// </summary>
        private IList<DeviceStatisticUpdate> ProcessingFieldDeviceStateUpdateEvent(IDeviceEvent deviceEvent, IDeviceGameStatistic deviceStats)
        {
            List<DeviceStatisticUpdate> updates = new List<DeviceStatisticUpdate>();

            StateChangedEvent stateChangedEvent = (StateChangedEvent)deviceEvent;
            DeviceStatisticUpdate updateLocal = DeviceStatisticUpdate.CreateFieldDeviceUpdate(
                deviceStats.DeviceId,
                deviceStats.DeviceType,
                GameEventType.StateChanged,
                GetEventTime(deviceEvent.Time),
                deviceStats.PlayerId,
                deviceStats.TeamColor,
                deviceStats.PlayerGameNickName,
                deviceEvent: deviceEvent);
            updateLocal.SetCurrentState(stateChangedEvent.CurrentState);
            updates.Add(updateLocal);

            return updates;
        }

        /// <summary>
        /// Starts accruing keeping rewards for a player, doing nothing if a timer already exists
        /// for them. Whole intervals already elapsed since startTime, measured against the current
        /// UTC clock, are paid at once.
        /// </summary>
        private void StartDeviceKeepingEventTimer(IDeviceGameStatistic keepingPlayer,DateTime startTime)
        {            
            lock (_timerLock)
            {
                if (!_keepingTimers.ContainsKey(keepingPlayer.PlayerId))
                {
                    TimerEx timer = new TimerEx(KEEPING_REWARD_DELAY_MS, RaiseDeviceKeepingRewardEventOnTimerElapsed, keepingPlayer.PlayerId);
                    _keepingTimers[keepingPlayer.PlayerId] = timer;

                    // Example: 150 seconds since the capture gives 2 elapsed rewards and 60 - 30 =
                    // 30 seconds passed to Start for the next one. A prorated catch-up for 120
                    // seconds is then raised.
                    double elapsedTotalSeconds = (DateTime.UtcNow - startTime).TotalSeconds;
                    int elapsedKeepingRewards = (int)Math.Floor(elapsedTotalSeconds / KEEPING_REWARD_DELAY_SEC);
                    double secondsTillNextReward = KEEPING_REWARD_DELAY_SEC - elapsedTotalSeconds % KEEPING_REWARD_DELAY_SEC;
                    timer.Start(secondsTillNextReward);

                    if (elapsedKeepingRewards > 0)
                    {
                        RaiseDeviceKeepingRewardForKeepingSeconds(keepingPlayer, elapsedKeepingRewards * KEEPING_REWARD_DELAY_SEC);
                    }
                }
            }
        }

        /// <summary>
        /// Removes and disposes the player's timer, then pays the prorated reward for the whole
        /// holding time. It does nothing when no timer is registered, so repeated stops pay only
        /// once.
        /// </summary>
        private void StopDeviceKeepingEventTimer(IDeviceGameStatistic keepingDevice, DateTime stopEventTime)
        {
            lock (_timerLock)
            {
                if (!_keepingTimers.ContainsKey(keepingDevice.PlayerId))
                    return;

                TimerEx timer = _keepingTimers[keepingDevice.PlayerId];
                timer.Stop();
                _keepingTimers.Remove(keepingDevice.PlayerId);
                timer.Dispose();

                // Holding time runs from the CapturingStartTime stored on the player to the stop
                // event's time.
                double fullKeepingSeconds = (stopEventTime - keepingDevice.CapturingStartTime).TotalSeconds;
                RaiseDeviceKeepingRewardForKeepingSeconds(keepingDevice, fullKeepingSeconds);
            }
        }

        /// <summary>
        /// Converts seconds held into points at the DeviceCaptured rate per interval, rounds up,
        /// and subtracts what was already paid. Example: 10 points per 60 seconds held for 150
        /// seconds gives 25, minus 20 already paid, so 5 more.
        /// </summary>
        private void RaiseDeviceKeepingRewardForKeepingSeconds(IDeviceGameStatistic keepingDevice, double fullKeepingSeconds)
        {
            double points = _eventPoints[GameEventType.DeviceCaptured] / (double)KEEPING_REWARD_DELAY_SEC * fullKeepingSeconds;
            int rewardPoints = (int) Math.Ceiling(points) - keepingDevice.CapturingPoints;
            RaiseDeviceKeepingRewardEventInternal(keepingDevice, rewardPoints);
        }

        /// <summary>
        /// Timer callback: pays one full interval of DeviceCaptured points. The state argument is
        /// the player id given when the timer was created.
        /// </summary>
        private void RaiseDeviceKeepingRewardEventOnTimerElapsed(object id)
        {
            ushort playerId = (ushort)id;
            IDeviceGameStatistic keepingPlayer = GetDeviceStats(playerId);

            // No reward is paid for an unknown player or for a player whose device is in the
            // Synchronized state.
            if (keepingPlayer == null || keepingPlayer.DeviceState == DeviceStateEnum.Synchronized)
            {
                return;
            }

            lock (_timerLock)
            {
                // The timer may have been stopped and removed between firing and taking the lock;
                // re-checking the map prevents a payment after settlement.
                if (!_keepingTimers.ContainsKey(playerId))
                    return;

                RaiseDeviceKeepingRewardEventInternal(keepingPlayer, _eventPoints[GameEventType.DeviceCaptured]);
            }
        }

        /// <summary>
        /// Sends one keeping-reward update and adds the points to the player's CapturingPoints,
        /// which later proration subtracts. Offline processors never pay keeping rewards.
        /// </summary>
        private void RaiseDeviceKeepingRewardEventInternal(IDeviceGameStatistic keepingPlayerStats, int points)
        {
            if (_isOfflineStats)
                return;

            // The update is stamped with local DateTime.Now rather than a game-offset time,
            // because it is not tied to a device event.
            DeviceStatisticUpdate eventUpdate =
                DeviceStatisticUpdate.CreateComplexUpdate(keepingPlayerStats.DeviceId,
                    keepingPlayerStats.DeviceType,
                    GameEventType.DeviceCaptured,
                    DateTime.Now,
                    keepingPlayerStats.PlayerId,
                    keepingPlayerStats.TeamColor,
                    keepingPlayerStats.PlayerGameNickName,
                    keepingPlayerStats.AmmunitionCount
                    );
            eventUpdate.RatePoints += points;
            // The running total must grow with every payment, or the final prorated settlement
            // would pay the same interval twice.
            keepingPlayerStats.CapturingPoints += points;

            KeepDeviceUpdate?.Invoke(eventUpdate);
        }

        /// <summary>
        /// Stops and disposes every keeping timer without paying any final prorated reward, then
        /// clears the map so later stops find nothing.
        /// </summary>
        public void SetEndGame()
        {
            lock (_timerLock)
            {
                foreach (TimerEx timer in _keepingTimers.Values)
                {
                    timer.Stop();
                    timer.Dispose();
                }
                _keepingTimers.Clear();
            }
        }

        /// <summary>
        /// Event times are offsets from the game start; adding them gives the absolute time stored
        /// on updates.
        /// </summary>
        private DateTime GetEventTime(TimeSpan eventTime)
        {
            return _gameStartTime + eventTime;
        }

        /// <summary>
        /// Builds an online processor that reads live stats through the supplied delegates.
        /// </summary>
        public static GameStatisticProcessor Create(StartGameParameters parameters, 
            DateTime startTime,
            Func<ushort, IDeviceGameStatistic> getDeviceStats, 
            Func<ushort, IDeviceGameStatistic> getCapturedDeviceStats,
            ILog log)
        {
            return new GameStatisticProcessor(parameters, startTime,
                getDeviceStats, 
                getCapturedDeviceStats,
                log);
        }

        /// <summary>
        /// Builds an offline processor over a fixed device list and points table. Duplicate player
        /// ids in that list are re-keyed during construction.
        /// </summary>
        public static GameStatisticProcessor CreateOffline(IList<IDeviceGameStatistic> devices, Dictionary<GameEventType,int> eventPoints)
        {
            return new GameStatisticProcessor(devices, eventPoints);
        }
    }
}
