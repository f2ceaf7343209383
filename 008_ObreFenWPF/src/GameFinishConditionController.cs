/*
 * Decides, after each statistics update in a running game, whether the game should finish, which
 * team won and why. GameFinishConditionController reads its finish condition flags and frag
 * thresholds from the scenario. It builds per-game registries lazily: field devices with whether
 * each has reported end of game, Target-role counts per team, and the bomb state. It then runs the
 * enabled checks in a fixed order and returns the first FinishGameResult that finishes the game.
 * Each check reads a CurrentStateSummaryForFinishGame snapshot built once per call. Reset clears
 * the registries but not the per-device finish flags, and GetFinishResultByRoundEnd gives the
 * result when round time runs out.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF {
    /// <summary>
    /// Snapshot of the game state for one CheckGameFinish call, so every check sees the same
    /// alive-player list and update details.
    /// </summary>
    public class CurrentStateSummaryForFinishGame {
        public IList<DeviceGameStatisticViewModel> AlivePlayers { get; }
        public DeviceGameStatisticViewModel FirstAlivePlayer { get; }
        public DeviceType UpdatedDeviceType { get; }
        public PhysicalAddress UpdatedDeviceId { get; }
        /// <summary>
        /// Set only for a device update with a non-null provider, and null when that provider is
        /// not a DeviceGameStatisticViewModel.
        /// </summary>
        public DeviceGameStatisticViewModel CurrentComplexStats { get; }
        public int TeamsCount { get; }
        public bool HasFieldDevices => this.CurrentStats.HasFieldDevices;
        /// <summary>
        /// Keeps the enum default unless the update is a device update with a non-null provider.
        /// </summary>
        public FieldDeviceState CurrentFieldState { get; }
        public TeamValue[] Teams { get; }
        private GameStatisticViewModel CurrentStats { get; }
        private IDeviceStatisticUpdateContract Update { get; }
        private IDeviceStatisticProvider DeviceStats { get; }
        public CurrentStateSummaryForFinishGame(
            GameStatisticViewModel currentStats,
            IDeviceStatisticUpdateContract update,
            IDeviceStatisticProvider deviceStats) {
            this.CurrentStats = currentStats;
            this.Update = update;
            this.DeviceStats = deviceStats;
            this.AlivePlayers = currentStats.GetAlivePlayers();
            // Null when nobody is alive; the scenario check tests the alive count before reading
            // it.
            this.FirstAlivePlayer = AlivePlayers.FirstOrDefault();
            if (update.IsDeviceUpdate && deviceStats != null) {
                this.CurrentComplexStats = deviceStats as DeviceGameStatisticViewModel;
                this.CurrentFieldState = deviceStats.FieldState;
            }
            this.TeamsCount = this.CurrentStats.TeamsStatisticList.Count;
            this.UpdatedDeviceType = update.DeviceType;
            this.UpdatedDeviceId = update.DeviceId;
            this.Teams = currentStats.TeamsColors;
        }

        /// <summary>
        /// Returns the first team statistic with the given color, or null when no team has it.
        /// </summary>
        public TeamStatisticViewModel TeamByColor(TeamValue team) {
            return this.CurrentStats.TeamsStatisticList
                .FirstOrDefault(x => x.Color == team);
        }
    }

    /// <summary>
    /// Immutable outcome of a finish check; the private constructor means instances come only from
    /// the two factory methods.
    /// </summary>
    public class FinishGameResult {
        public bool FinishGame { get; }
        public TeamValue? WinnerTeam { get; }
        public string Reason { get; }
        private FinishGameResult(bool finishGame, string reason, TeamValue? winner = null) {
            this.FinishGame = finishGame;
            this.WinnerTeam = winner;
            this.Reason = reason;
        }

        public static FinishGameResult Finished(string reason, TeamValue? winner = null) {
            return new FinishGameResult(true, reason, winner);
        }

        /// <summary>
        /// A not-finished result carries an empty reason and no winner.
        /// </summary>
        public static FinishGameResult NotFinished() {
            return new FinishGameResult(false, "");
        }
    }

    /// <summary>
    /// Tracks one field device during a game; only its state changes, starting at None.
    /// </summary>
    public class FieldDeviceInGameStateSummary {
        public DeviceType DeviceType { get; }
        public TeamValue DeviceTeam { get; }
        public FieldDeviceState DeviceState { get; set; }

        public FieldDeviceInGameStateSummary(DeviceType deviceType, TeamValue deviceTeam) {
            this.DeviceType = deviceType;
            this.DeviceTeam = deviceTeam;
            this.DeviceState = FieldDeviceState.None;
        }
    }

    /// <summary>
    /// Holds six independent booleans describing a device's finish settings; no logic links them.
    /// </summary>
    public class DeviceFinishGameFlags {
        public bool FinishOnDevice { get; }
        public bool FinishOnDeviceReadOnly { get; }
        public bool ExclusiveFinish { get; }
        public bool ExclusiveFinishReadonly { get; }
        public bool WaitAll { get; }
        public bool WaitAllReadonly { get; }
        public DeviceFinishGameFlags(
            bool finishOnDevice,
            bool finishOnDeviceReadOnly,
            bool exclusiveFinish,
            bool exclusiveFinishReadonly,
            bool waitAll,
            bool waitAllReadonly) {
            this.FinishOnDevice = finishOnDevice;
            this.FinishOnDeviceReadOnly = finishOnDeviceReadOnly;
            this.ExclusiveFinish = exclusiveFinish;
            this.ExclusiveFinishReadonly = exclusiveFinishReadonly;
            this.WaitAll = waitAll;
            this.WaitAllReadonly = waitAllReadonly;
        }
    }

    public class GameFinishConditionController {
        /// <summary>
        /// Ids of devices marked to finish the game; kept across Reset.
        /// </summary>
        private List<PhysicalAddress> _finishGameOnDevices = new List<PhysicalAddress>();
        /// <summary>
        /// Ids whose own end of game finishes the game under FieldDeviceCondition; kept across
        /// Reset.
        /// </summary>
        private List<PhysicalAddress> _exclusivelyFinishGameDevices = new List<PhysicalAddress>();
        /// <summary>
        /// Device types for which FieldDeviceCondition waits until every registered device of that
        /// type has reported end of game.
        /// </summary>
        private List<DeviceType> _waitForAllDevicesOfType = new List<DeviceType>();
        /// <summary>
        /// Per device type and device id, whether that field device has reported EndGame; filled on
        /// the first check or by AddDevice, cleared by Reset.
        /// </summary>
        private Dictionary<DeviceType, Dictionary<PhysicalAddress, bool>> _isFinishedGameByDeviceIdByDeviceType;
        /// <summary>
        /// Players with the Target role per team, counted on the first check after construction or
        /// Reset.
        /// </summary>
        private Dictionary<TeamValue, int> _targetCountByTeam;
        /// <summary>
        /// Dead Target-role players per team, raised by CheckFinishGameByTarget.
        /// </summary>
        private Dictionary<TeamValue, int> _deadTargetCountByTeam;
        private int _playerFragsCondition;
        private int _teamFragsCondition;
        /// <summary>
        /// Null until a NuclearCase field device is found; the CounterStrike check returns
        /// not-finished while it is null.
        /// </summary>
        private FieldDeviceInGameStateSummary _bombState;
        /// <summary>
        /// CheckGameFinish runs its whole evaluation under this lock.
        /// </summary>
        private object _lockList = new object();
        /// <summary>
        /// Only these events are evaluated, except updates from NuclearCase devices, which always
        /// are.
        /// </summary>
        private readonly GameEventType[] _monitoringEvents = new GameEventType[] {
            GameEventType.StartGame,
            GameEventType.Death,
            GameEventType.Frag,
            GameEventType.EndGame
        };
        /// <summary>
        /// Without a scenario the condition stays GameDuration and both frag thresholds stay 0; the
        /// thresholds are read with a byte default.
        /// </summary>
        public GameFinishConditionController(IScenarioDataContract scenario) {
            FinishCondition = GameFinishConditionType.GameDuration;
            if (scenario != null) {
                GameFinishConditionType condition =
                    scenario.GetScenarioParameter(ParameterIdentification.GameFinishConditionType,
                    GameFinishConditionType.GameDuration);
                FinishCondition = condition;
                _teamFragsCondition = scenario.GetScenarioParameter(ParameterIdentification.FragsTeamCount, (byte)0);
                _playerFragsCondition = scenario.GetScenarioParameter(ParameterIdentification.FragsPlayerCount, (byte)0);
            }
            // Creates the per-game registries, which the checks expect to be non-null.
            this.Reset();
        }
        /// <summary>
        /// Starts a new game's bookkeeping: the next CheckGameFinish rebuilds the device and target
        /// registries and looks for the bomb again, while the per-device flag lists are left as
        /// they are.
        /// </summary>
        public void Reset() {
            _isFinishedGameByDeviceIdByDeviceType = new Dictionary<DeviceType, Dictionary<PhysicalAddress, bool>>();
            _targetCountByTeam = new Dictionary<TeamValue, int>();
            _deadTargetCountByTeam = new Dictionary<TeamValue, int>();
            _bombState = null;
        }

        public GameFinishConditionType FinishCondition { get; }

        public FinishGameResult CheckGameFinish(
            GameStatisticViewModel currentStats,
            IDeviceStatisticUpdateContract update,
            IDeviceStatisticProvider deviceStats,
            DeviceType updatedDeviceType) {
            var result = FinishGameResult.NotFinished();

            // The field device registry is built only when one of the two field-device conditions
            // is enabled.
            var fieldDeviceConditionIncluded = FinishCondition.HasFlag
                (GameFinishConditionType.FieldDeviceCondition) ||
                    FinishCondition.HasFlag
                (GameFinishConditionType.FieldDeviceConditionAll);

            var currentStatsSummary = new CurrentStateSummaryForFinishGame(
                currentStats,
                update,
                deviceStats);
            lock (_lockList) {
                // Fills only while the registry is empty; Dictionary.Add throws ArgumentException
                // if the same device id appears twice under one type.
                if (fieldDeviceConditionIncluded && !_isFinishedGameByDeviceIdByDeviceType.Any()) {
                    foreach (var device in currentStats.GetFieldDevices()) {
                        if (!_isFinishedGameByDeviceIdByDeviceType.ContainsKey(device.DeviceType)) {
                            _isFinishedGameByDeviceIdByDeviceType.Add(device.DeviceType, new Dictionary<PhysicalAddress, bool>());
                        }
                        _isFinishedGameByDeviceIdByDeviceType[device.DeviceType].Add(device.DeviceId, false);
                    }
                }
                // Roles are matched by comparing PlayerRole.Code with the enum name, and dead
                // counts start at 0 for each team; once teams exist the dictionary is non-empty,
                // so this runs once per game.
                if (!_targetCountByTeam.Any()) {
                    foreach (var team in currentStats.TeamsStatisticList) {
                        int count = team.DevicesStatistic.Count(
                            x => x.PlayerRole.Code == PlayerRoleType.Target.ToString());
                        _targetCountByTeam[team.Color] = count;
                        _deadTargetCountByTeam[team.Color] = 0;
                    }
                }

                // For example, a Frag from a player is evaluated but any other unlisted player
                // event returns not-finished, while every event from a NuclearCase passes so bomb
                // state changes reach the CounterStrike check.
                if (!_monitoringEvents.Contains(update.EventType)) {
                    if (!update.DeviceType.IsOfPhysicalType(DeviceType.NuclearCase)) {
                        return FinishGameResult.NotFinished();
                    }
                }
                if (FinishCondition.HasFlag(GameFinishConditionType.CounterStrike) && _bombState == null) {
                    InitBombState(currentStats);
                }
                // Checks run in a fixed order and the first that finishes returns at once:
                // scenario, field devices on EndGame, targets on Death, frags on Frag, then
                // CounterStrike.
                if (FinishCondition.HasFlag(GameFinishConditionType.ScenarioCondition)) {
                    result = CheckFinishGameByScenarioCondition(currentStatsSummary);
                    if (result.FinishGame) {
                        return result;
                    }
                }
                // Marks the reporting device finished before the field-device checks read the
                // registry; devices not in the registry are ignored.
                if (update.EventType == GameEventType.EndGame) {
                    if (_isFinishedGameByDeviceIdByDeviceType.ContainsKey(updatedDeviceType) &&
                        _isFinishedGameByDeviceIdByDeviceType[updatedDeviceType].ContainsKey(update.DeviceId)) {
                        _isFinishedGameByDeviceIdByDeviceType[updatedDeviceType][update.DeviceId] = true;
                    }
                    // When both field-device flags are set, the all-devices check runs first.
                    if (FinishCondition.HasFlag(GameFinishConditionType.FieldDeviceConditionAll)) {
                        result = CheckFinishGameByFieldDeviceConditionAll(currentStatsSummary);
                        if (result.FinishGame) {
                            return result;
                        }
                    }
                    if (FinishCondition.HasFlag(GameFinishConditionType.FieldDeviceCondition)) {
                        result = CheckFinishGameByFieldDeviceCondition(currentStatsSummary);
                        if (result.FinishGame) {
                            return result;
                        }
                    }
                }
                // Only deaths of Complex devices count, and only when PlayerTarget is enabled.
                if (update.EventType == GameEventType.Death) {
                    if (update.DeviceType.IsOfPhysicalType(DeviceType.Complex) &&
                        FinishCondition.HasFlag(GameFinishConditionType.PlayerTarget)) {
                        result = CheckFinishGameByTarget(currentStatsSummary);
                        if (result.FinishGame) {
                            return result;
                        }
                    }
                }

                // Frag events are always passed on; CheckFinishGameByFrags itself tests the
                // FragsPlayer and FragsTeam flags.
                if (update.EventType == GameEventType.Frag) {
                    result = CheckFinishGameByFrags(currentStatsSummary);
                    if (result.FinishGame) {
                        return result;
                    }
                }

                // Runs last on every evaluated event, so bomb state updates and survivor checks
                // happen even when earlier checks did not finish.
                if (FinishCondition.HasFlag(GameFinishConditionType.CounterStrike)) {
                    result = CheckFinishGameByCounterStrikeConditions(currentStatsSummary);
                    return result.FinishGame ? result : result;
                }
                return result;
            }
        }

        /// <summary>
        /// Takes the first NuclearCase field device as the bomb and records its team; when none
        /// exists the state stays null and is looked for again on later checks.
        /// </summary>
        private void InitBombState(GameStatisticViewModel currentStats) {
            var bomb = currentStats.GetFieldDevices().FirstOrDefault(
                            x => x.DeviceType.IsOfPhysicalType(DeviceType.NuclearCase));
            if (bomb != null) {
                this._bombState = new FieldDeviceInGameStateSummary(bomb.DeviceType, bomb.TeamColor);
            }
        }

        /// <summary>
        /// Finishes when nobody is alive; with one team, when exactly one player is alive; with
        /// several teams, when all survivors share the first survivor's team. No winner is set.
        /// Example: two teams with only Red players alive gives "Players of one team only left".
        /// </summary>
        private FinishGameResult CheckFinishGameByScenarioCondition(CurrentStateSummaryForFinishGame currentStats) {
            bool notAllDeviceStateUpdate = false;
            var alivePlayers = currentStats.AlivePlayers;
            if (alivePlayers.Count() == 0) {
                return FinishGameResult.Finished("No alive players left");
            }
            string reason = "";
            if (currentStats.TeamsCount == 1) {
                notAllDeviceStateUpdate |= alivePlayers.Count() == 1;
                reason = "One player left";
            } else {
                DeviceGameStatisticViewModel first = currentStats.FirstAlivePlayer;
                notAllDeviceStateUpdate |= alivePlayers.All(x => x.TeamColor == first.TeamColor);
                reason = "Players of one team only left";
            }
            return notAllDeviceStateUpdate ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// For a wait-all type, finishes once every registered device of that type is marked
        /// finished; otherwise finishes if the updated id is in the exclusive list. Example: two
        /// devices of a wait-all type, the first EndGame leaves one false so the game goes on, and
        /// the second completes it.
        /// </summary>
        private FinishGameResult CheckFinishGameByFieldDeviceCondition(CurrentStateSummaryForFinishGame currentStats) {
            bool notAllDeviceStateUpdate = false;
            if (!currentStats.HasFieldDevices) {
                return FinishGameResult.NotFinished();
            }
            string reason = "";
            if (_waitForAllDevicesOfType.Contains(currentStats.UpdatedDeviceType)) {
                notAllDeviceStateUpdate |= _isFinishedGameByDeviceIdByDeviceType[currentStats.UpdatedDeviceType].All(x => x.Value == true);
                reason = $"All field devices of type {currentStats.UpdatedDeviceType.Name} finished game";
            } else {
                notAllDeviceStateUpdate |= _exclusivelyFinishGameDevices.Contains(currentStats.UpdatedDeviceId);
                reason = $"Specified field device {currentStats.UpdatedDeviceId} of type {currentStats.UpdatedDeviceType.Name} finished game";
            }

            return notAllDeviceStateUpdate ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// Finishes when every registered field device of any type has reported EndGame; All over
        /// an empty sequence yields true, so the HasFieldDevices guard decides the empty case.
        /// </summary>
        private FinishGameResult CheckFinishGameByFieldDeviceConditionAll(CurrentStateSummaryForFinishGame currentStats) {
            bool notAllDeviceStateUpdate = false;
            if (!currentStats.HasFieldDevices) {
                return FinishGameResult.NotFinished();
            }
            notAllDeviceStateUpdate |= _isFinishedGameByDeviceIdByDeviceType.SelectMany(x => x.Value).All(x => x.Value == true);
            var reason = "All field devices finished game";
            return notAllDeviceStateUpdate ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// Counts the dead player when it has the Target role, then finishes when that team has at
        /// least one target and all of them are dead. Example: Blue has 2 targets, so the second
        /// target death makes 2 &gt;= 2 and the game finishes with no winner set. A team with 0
        /// targets never finishes here.
        /// </summary>
        private FinishGameResult CheckFinishGameByTarget(CurrentStateSummaryForFinishGame currentStats) {
            bool notAllDeviceStateUpdate = false;
            if (!currentStats.UpdatedDeviceType.IsOfPhysicalType(DeviceType.Complex)) {
                return FinishGameResult.NotFinished();
            }
            DeviceGameStatisticViewModel player = currentStats.CurrentComplexStats;
            if (player.PlayerRole.Code == PlayerRoleType.Target.ToString()) {
                // Relies on the team key added during the first-check initialisation.
                this._deadTargetCountByTeam[player.TeamColor]++;
            }
            if (this._targetCountByTeam[player.TeamColor] > 0 &&
                this._deadTargetCountByTeam[player.TeamColor] >= this._targetCountByTeam[player.TeamColor]) {
                notAllDeviceStateUpdate = notAllDeviceStateUpdate || true;
            }

            string reason = $"All players with target role in team {player.TeamColor} are dead";
            return notAllDeviceStateUpdate ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// The player condition compares the fragging player's count with the player threshold, and
        /// the team condition sums frags over that player's team. Either one reached finishes, and
        /// when both flags are set the team message replaces the player one. A threshold of 0 is
        /// met by any count. Example: team threshold 25, members with 10, 8 and 7 frags sum to 25,
        /// so the game finishes.
        /// </summary>
        private FinishGameResult CheckFinishGameByFrags(CurrentStateSummaryForFinishGame currentStats) {
            bool notAllDeviceStateUpdate = false;
            if (!currentStats.UpdatedDeviceType.IsOfPhysicalType(DeviceType.Complex)) {
                return FinishGameResult.NotFinished();
            }
            DeviceGameStatisticViewModel player = currentStats.CurrentComplexStats;
            string reason = "";
            if (FinishCondition.HasFlag(GameFinishConditionType.FragsPlayer)) {
                notAllDeviceStateUpdate |= player.FragsCount >= _playerFragsCondition;
                reason = $"Player frags condition reached by " + player.PlayerGameName;
            }
            if (FinishCondition.HasFlag(GameFinishConditionType.FragsTeam)) {
                var team = currentStats.TeamByColor(player.TeamColor);
                notAllDeviceStateUpdate |= team.DevicesStatistic.Sum(x => x.FragsCount) >= _teamFragsCondition;
                reason = $"Team frags condition reached by {player.TeamColor} team";
            }

            return notAllDeviceStateUpdate ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// The bomb state is copied only from NuclearCase updates. Explosion gives the win to the
        /// bomb's team, and deactivation to the first other team in Teams. With nobody alive and
        /// the state ordered before Applied, the game ends without a winner.
        /// </summary>
        private FinishGameResult CheckFinishGameByCounterStrikeConditions(CurrentStateSummaryForFinishGame currentStats) {
            bool teamWin = false;
            if (this._bombState == null) {
                return FinishGameResult.NotFinished();
            }
            if (currentStats.UpdatedDeviceType.IsOfPhysicalType(DeviceType.NuclearCase)) {
                this._bombState.DeviceState = currentStats.CurrentFieldState;
            }
            string reason = "";
            if (this._bombState.DeviceState == FieldDeviceState.Explosion) {
                reason = "Bomb exploded";
                return FinishGameResult.Finished(reason, this._bombState.DeviceTeam);
            }
            if (this._bombState.DeviceState == FieldDeviceState.Deactivation) {
                reason = "Bomb deactivated";
                TeamValue winTeam = currentStats.Teams.FirstOrDefault(x => x != this._bombState.DeviceTeam);
                return FinishGameResult.Finished(reason,  winTeam);
            }
            var alivePlayers = currentStats.AlivePlayers;
            if (alivePlayers.Count() == 0 && this._bombState.DeviceState < FieldDeviceState.Applied) {
                return FinishGameResult.Finished("All players are dead");
            }

            var first = currentStats.FirstAlivePlayer;
            // When only one team survives, it wins if the bomb is untouched (None), or if the bomb
            // is in Activation and the survivors are the bomb's team; other combinations do not
            // finish.
            teamWin |= alivePlayers.All(x => x.TeamColor == first.TeamColor);
            if (teamWin) {
                if (this._bombState.DeviceState == FieldDeviceState.None) {
                    reason = $"Players only of team {first.TeamColor} left, bomb is not activated";
                    return FinishGameResult.Finished(reason, first.TeamColor);
                }
                if (this._bombState.DeviceState == FieldDeviceState.Activation &&
                    first.TeamColor == this._bombState.DeviceTeam) {
                    reason = $"Players only of team {first.TeamColor} left, bomb is activated";
                    return FinishGameResult.Finished(reason, this._bombState.DeviceTeam);
                }
            }
            teamWin = false;
            return teamWin ? FinishGameResult.Finished(reason) : FinishGameResult.NotFinished();
        }

        /// <summary>
        /// With FieldDeviceConditionAll every flag is true; otherwise the flags come from whether
        /// the id is in the finish and exclusive lists and the type is in the wait-all list.
        /// </summary>
        public DeviceFinishGameFlags GetFinishGameDeviceEventFlag(PhysicalAddress deviceId, DeviceType deviceType) {
            if (FinishCondition.HasFlag(GameFinishConditionType.FieldDeviceConditionAll)) {
                return new DeviceFinishGameFlags(true, true, true, true, true, true);
            }
            bool finishOnDevice = this._finishGameOnDevices.Contains(deviceId);
            bool exclusiveFinish = this._exclusivelyFinishGameDevices.Contains(deviceId);
            bool waitForAll = this._waitForAllDevicesOfType.Contains(deviceType);
            return new DeviceFinishGameFlags(finishOnDevice, exclusiveFinish, exclusiveFinish, waitForAll, waitForAll, false);
        }
        /// <summary>
        /// waitForAll adds the type to the wait-all list and the id to both id lists, then returns,
        /// ignoring the other arguments. Otherwise the type leaves the wait-all list, which affects
        /// every device of that type.
        /// </summary>
        public void SetFinishGameDeviceEventFlag(PhysicalAddress deviceId, DeviceType deviceType, bool finishOnDevice, bool exclusiveFinish, bool waitForAll) {
            if (waitForAll) {
                if (!this._waitForAllDevicesOfType.Contains(deviceType)) {
                    this._waitForAllDevicesOfType.Add(deviceType);
                }
                if (!this._exclusivelyFinishGameDevices.Contains(deviceId)) {
                    this._exclusivelyFinishGameDevices.Add(deviceId);
                }
                if (!this._finishGameOnDevices.Contains(deviceId)) {
                    this._finishGameOnDevices.Add(deviceId);
                }
                return;
            }
            if (this._waitForAllDevicesOfType.Contains(deviceType)) {
                this._waitForAllDevicesOfType.Remove(deviceType);
            }
            if (!exclusiveFinish && this._exclusivelyFinishGameDevices.Contains(deviceId)) {
                this._exclusivelyFinishGameDevices.Remove(deviceId);
            }
            if (exclusiveFinish) {
                if (!this._exclusivelyFinishGameDevices.Contains(deviceId)) {
                    this._exclusivelyFinishGameDevices.Add(deviceId);
                }
                if (!this._finishGameOnDevices.Contains(deviceId)) {
                    this._finishGameOnDevices.Add(deviceId);
                }
            }
            // These steps run last, so finishOnDevice alone decides whether the id stays in the
            // finish list.
            if (finishOnDevice && !this._finishGameOnDevices.Contains(deviceId)) {
                this._finishGameOnDevices.Add(deviceId);
            }
            if (!finishOnDevice && this._finishGameOnDevices.Contains(deviceId)) {
                this._finishGameOnDevices.Remove(deviceId);
            }
        }
        /// <summary>
        /// Registers a device joining mid-game. A Target-role player raises its team's target count
        /// only if that team is already counted, and any non-Complex device enters the field
        /// registry as not finished. Adding the same id twice under one type throws from
        /// Dictionary.Add.
        /// </summary>
        public void AddDevice(IDeviceStatisticProvider stats) {
            if (stats == null) {
                return;
            }
            if (stats.DeviceType.IsOfPhysicalType(DeviceType.Complex)) {
                var player = stats as DeviceGameStatisticViewModel;
                if (player.PlayerRole.Code == PlayerRoleType.Target.ToString() &&
                    this._targetCountByTeam.ContainsKey(player.TeamColor)) {
                    this._targetCountByTeam[player.TeamColor]++;
                }
            } else {
                if (!this._isFinishedGameByDeviceIdByDeviceType.ContainsKey(stats.DeviceType)) {
                    this._isFinishedGameByDeviceIdByDeviceType.Add(
                        stats.DeviceType,
                        new Dictionary<PhysicalAddress, bool>());
                }
                this._isFinishedGameByDeviceIdByDeviceType[stats.DeviceType].Add(stats.DeviceId, false);
            }
        }

        /// <summary>
        /// Round-time result. In CounterStrike, a bomb in Activation means its team wins; otherwise
        /// the first team whose color differs from the bomb's wins, or the first team when no bomb
        /// was found. In other modes the winner is TeamWinnerCalculator's team, or White when it
        /// finds none.
        /// </summary>
        public FinishGameResult GetFinishResultByRoundEnd(GameStatisticViewModel currentStats) {
            if (FinishCondition.HasFlag(GameFinishConditionType.CounterStrike)) {
                if (this._bombState == null) {
                    this.InitBombState(currentStats);
                }
                if (this._bombState != null &&
                    this._bombState.DeviceState == FieldDeviceState.Activation) {
                    return FinishGameResult.Finished("Round time", this._bombState.DeviceTeam);
                } else {
                    var team = currentStats.TeamsColors.FirstOrDefault(x => x != this._bombState?.DeviceTeam);
                    return FinishGameResult.Finished("Round time", team);
                }
            } else {
                var teamWinner = TeamWinnerCalculator.FindWinner(currentStats.TeamsStatisticList);
                return FinishGameResult.Finished("Round time", teamWinner?.Color ?? TeamValue.White);
            }
        }
    }
}
