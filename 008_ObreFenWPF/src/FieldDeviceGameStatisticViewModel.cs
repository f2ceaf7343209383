/*
 * Keeps the live, per-game view of one connected device: health, ammo, alive state, field state,
 * and the countdown and hold-time timers that field devices show. Game events arrive through
 * SubmitEventUpdate, which handles them one at a time under a lock, updates the properties the UI
 * binds to, and starts or stops FieldDeviceTimer instances. InitTimers decides once, from the
 * device type and its field parameters, which timers exist; when timers exist, the neutral
 * countdown is index 0 and team timers follow in the order of the teams array. A thread-pool timer
 * re-raises each timer's display properties so running clocks refresh, and a dispatcher timer
 * clears the field state after ten quiet seconds.
 */
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF
{
    public class FieldDeviceGameStatisticViewModel : BaseViewModel, IDeviceStatisticProvider
    {
        /// <summary>
        /// Extra seconds added to the autorevival duration in the neutral countdown; with an
        /// AutorevivalDuration of 30 the countdown starts at 40 seconds.
        /// </summary>
        private const int AUTOREVIVAL_DELAY_SEC = 10;

        public bool TimersVisible { get; private set; } = true;
        private readonly DispatcherTimer _fieldStateTimer;
        /// <summary>
        /// Serialises SubmitEventUpdate calls so one event's state changes and timer starts and
        /// stops never interleave with another's.
        /// </summary>
        private object _eventLock = new object();
        private System.Threading.Timer _fieldTimersUIUpdateTimer;

        /// <summary>
        /// Parameter values read once in InitTimers; only the keys for the device's type are added,
        /// so the events that read them rely on the same type checks.
        /// </summary>
        private Dictionary<ParameterIdentification, int> _timerParameters = new Dictionary<ParameterIdentification, int>();
        /// <summary>
        /// Timer per team color, including White for the neutral timer; stays null when the device
        /// type gets no timers.
        /// </summary>
        private Dictionary<TeamValue, FieldDeviceTimer> _fieldDeviceTimersByTeam;
        /// <summary>
        /// Index order matters: TeamOneTimer to TeamFourTimer read positions 1 to 4 of this list.
        /// </summary>
        private List<FieldDeviceTimer> _fieldDeviceTimers = new List<FieldDeviceTimer>();
        /// <summary>
        /// The team timer now accumulating hold time, switched whenever another team keeps the
        /// device.
        /// </summary>
        private FieldDeviceTimer _currentTimer;


        private TeamValue _teamColor;
        private DeviceViewModel _deviceModel;
        private FieldDeviceState _fieldState;
        private DeviceStatisticReadingStatus _statisticStatus;
        private IDeviceCurrentStateData _currentState;
        private bool _isVisibleInAnimatedItemsControl = true;
        private bool _isPlayerAlive = true;

        public FieldDeviceGameStatisticViewModel(DeviceViewModel deviceModel, TeamValue[] teams)
        {
            // Must be set before InitTimers, which reads DeviceType through the device model.
            _deviceModel = deviceModel;
            InitTimers(teams);
            DeviceId = deviceModel.DeviceUniqueId;
            TeamColor = deviceModel?.TeamColor ?? TeamValue.Cyan;
            deviceModel.SetCurrentStatistic(this);
            // Works as a one-shot: the tick handler stops it, and ResetFieldStateTimer restarts it
            // on each digital-flag event, so FieldState falls back to None ten seconds after the
            // last one.
            _fieldStateTimer = new DispatcherTimer(){Interval = TimeSpan.FromSeconds(10)};
            _fieldStateTimer.Tick += OnFieldStateTimerElapsed;
            // First tick after one second, then every 700 ms on a thread-pool thread; each tick
            // re-raises the display properties of every timer.
            _fieldTimersUIUpdateTimer = new Timer(OnFieldTimersUIUpdateTimerElapsed, null, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(700f));
        }

        /// <summary>
        /// Builds a statistic from saved game data; no device model, timers or refresh timers are
        /// created, so IsFieldDevice reports false and DeviceId stays 0.
        /// </summary>
        public FieldDeviceGameStatisticViewModel(TeamValue teamColor, string teamName, IDeviceGameStatisticDataContract deviceGameStatisticData, ushort playerId)
        {
            Id = deviceGameStatisticData.Id;
            TeamColor = teamColor;
            TeamName = teamName;
        }

        public PhysicalAddress DeviceId { get; private set; }

        public TeamValue TeamColor {
            get => _teamColor;
            protected set => SetField(ref _teamColor, value);
        }

        public DeviceViewModel DeviceModel {
            get => _deviceModel;
            protected set => SetField(ref _deviceModel, value);
        }

        public string TeamName { get; private set; }

        public FieldDeviceState FieldState {
            get => _fieldState;
            protected set => SetField(ref _fieldState, value);
        }

        public bool IsFieldDevice => _deviceModel?.IsFieldDevice ?? false;

        public DeviceStatisticReadingStatus StatisticStatus {
            get => _statisticStatus;
            protected set => SetField(ref _statisticStatus, value);
        }

        public bool IsVisibleInAnimatedItemsControl {
            get => _isVisibleInAnimatedItemsControl;
            set => SetField(ref _isVisibleInAnimatedItemsControl, value);
        }

        public bool IsPlayerAlive {
            get => _isPlayerAlive;
            // CurrentHP and the other health and ammo properties depend on the alive flag, so
            // their change notices are raised with it.
            set => SetField(ref _isPlayerAlive, value,
                                "IsPlayerAlive",
                                "CurrentHealthPercent",
                                "CurrentHP",
                                "CurrentHPDisplay",
                                "CurrenBulletsCount");
        }
        public DeviceType DeviceType => _deviceModel.DeviceType;

        public int Id { get; }

        public IDeviceCurrentStateData CurrentState
        {
            get => _currentState;
            // Replacing the state raises the derived health and ammo properties so their bindings
            // re-read them.
            protected set => SetField(ref _currentState, value,
                "CurrentHealthPercent",
                "CurrentHP",
                "CurrentHPDisplay",
                "CurrenBulletsCount");
        }
        public double CurrentHealthPercent
        {
            get
            {
                // Reports full health when no state has arrived or HP is above the starting value;
                // otherwise the ratio, so 30 of 120 HP gives 0.25.
                if (CurrentState == null || CurrentState.CurrentHP > CurrentState.StartHP) return 1.0;
                return CurrentState.CurrentHP / (double)CurrentState.StartHP;
            }
        }

        public ushort CurrentHP
        {
            get
            {
                // Zero with no state or a dead player; otherwise the state's CurrentHP value.
                if (CurrentState == null) return 0;
                if (IsPlayerAlive == false) return 0;
                return CurrentState.CurrentHP;
            }
        }

        public string CurrentHPDisplay
        {
            get
            {
                // Only battle bases get an HP caption; other devices get null, which shows as
                // empty text.
                if (DeviceType.IsOfLogicalType(DeviceType.BattleBase)) return $"HP {CurrentHP}";
                return null;
            }
        }

        public ushort CurrenBulletsCount
        {
            get
            {
                if (CurrentState == null) return 0;
                return CurrentState.CurrentBulletsCount;
            }
        }

        public WeaponType? WeaponType => null;

        private FieldDeviceTimer GetTimer(int idx)
        {
            // Returns null for an index past the end, so with two teams TeamThreeTimer and
            // TeamFourTimer are null, and all five are null for devices without timers.
            return _fieldDeviceTimers.Count <= idx ? (FieldDeviceTimer)null : _fieldDeviceTimers[idx];
        }

        public FieldDeviceTimer NeutralTimer => GetTimer(0);
        public FieldDeviceTimer TeamOneTimer => GetTimer(1);
        public FieldDeviceTimer TeamTwoTimer => GetTimer(2);
        public FieldDeviceTimer TeamThreeTimer => GetTimer(3);
        public FieldDeviceTimer TeamFourTimer => GetTimer(4);

        /// <summary>
        /// Null-checked because devices without timers have no neutral timer.
        /// </summary>
        public bool IsNeutralTimerVisible => NeutralTimer != null && NeutralTimer.IsStarted;

        private int CurrentLivesCount { get; set; }
        /// <summary>
        /// True only once a state exists, the life count is zero or below and lives are not
        /// infinite; the count is seeded from MaxLivesCount by the first StateChanged event.
        /// </summary>
        private bool NoLivesLeft => CurrentState != null && (CurrentLivesCount <= 0 && CurrentState.InfiniteLives == false);

        public void SubmitEventUpdate(IDeviceStatisticUpdateContract update)
        {
            lock (_eventLock)
            {
                // A field state sent with the update is applied for every event type before the
                // event itself is handled.
                if (update.FieldState.HasValue)
                    FieldState = update.FieldState.Value;

                switch (update.EventType)
                {
                    case GameEventType.DeviceDestroyed:
                        if (DeviceType.IsOfLogicalType(DeviceType.BattleBase))
                        {
                            IsPlayerAlive = false;
                            // The countdown is set before Start; Start is ignored on a running
                            // timer, so one still running from an earlier event keeps its old
                            // start time.
                            NeutralTimer.SetCountBackTime(_timerParameters[ParameterIdentification.AutorevivalDuration] + AUTOREVIVAL_DELAY_SEC);
                            NeutralTimer.Start(update.EventTime);
                        }
                        break;

                    case GameEventType.DeviceExplosion:
                    case GameEventType.DeviceDeactivation:
                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.NuclearCase))
                            NeutralTimer?.Stop(update.EventTime);
                        break;

                    case GameEventType.Death:
                        // With no state yet the player is kept alive; otherwise the player stays
                        // alive only when lives remain and lives are not infinite.
                        if (CurrentState != null) CurrentLivesCount--;
                        IsPlayerAlive = CurrentState == null || (NoLivesLeft == false && CurrentState.InfiniteLives == false);
                        break;
                    case GameEventType.DeviceCapturing:
                        // Each digital-flag event restarts the ten-second timer that clears
                        // FieldState.
                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.DigitalFlag)) ResetFieldStateTimer();
                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.CapturePoint))
                        {
                            // Stopping first lets the following Start take effect, since Start
                            // does nothing on a running timer; the countdown then restarts from
                            // CaptureTime at the event time.
                            NeutralTimer.Stop(update.EventTime);
                            NeutralTimer.SetCountBackTime(_timerParameters[ParameterIdentification.CaptureTime]);
                            NeutralTimer.Start(update.EventTime);
                        }

                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.NuclearCase) && _timerParameters.TryGetValue(ParameterIdentification.BombTimer, out int bombTime))
                        {
                            // One second is added to the bomb time, so a BombTimer of 60 shows a
                            // 61-second countdown.
                            NeutralTimer.SetCountBackTime(bombTime + 1);
                            NeutralTimer.Start(update.EventTime);
                        }
                        break;
                    case GameEventType.DeviceSet:
                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.DigitalFlag)) ResetFieldStateTimer();
                        break;
                    case GameEventType.DeviceKeeping:
                        // Stops the previous holder's timer so its hold time is kept, and stops
                        // the neutral countdown so a new one can start below.
                        if (_currentTimer != null) _currentTimer.Stop(update.EventTime);
                        if (NeutralTimer != null && NeutralTimer.IsStarted) NeutralTimer.Stop(update.EventTime);
                        if (DeviceType.IsOfLogicalType(DeviceType.BattleBase))
                        {
                            IsPlayerAlive = false;
                            NeutralTimer.SetCountBackTime(_timerParameters[ParameterIdentification.AutorevivalDuration] + AUTOREVIVAL_DELAY_SEC);
                            NeutralTimer.Start(update.EventTime);
                        }
                        // When InitTimers built a timer for the opponent color, that timer then
                        // accumulates hold time from the event time.
                        _currentTimer = _fieldDeviceTimersByTeam != null && _fieldDeviceTimersByTeam.TryGetValue(update.OpponentTeamColor, out var teamTimer) ? teamTimer : null;
                        _currentTimer?.Start(update.EventTime);
                        if (_deviceModel.DeviceType.IsOfLogicalType(DeviceType.DigitalFlag)) ResetFieldStateTimer();
                        break;
                    case GameEventType.Reviving:
                        IsPlayerAlive = true;
                        // Stopping the autorevival countdown also hides it through
                        // IsNeutralTimerVisible.
                        if(DeviceType.IsOfLogicalType(DeviceType.BattleBase)) NeutralTimer.Stop(update.EventTime);
                        break;
                    case GameEventType.TeamChanged:
                        TeamColor = update.PlayerTeamColor;
                        _deviceModel.Log("Team color changed " + update.GetDebugData());
                        break;
                    case GameEventType.StateChanged:
                        if (update.CurrentState != null)
                        {
                            if (CurrentState == null)
                            {
                                // The life count is seeded only from the first state snapshot;
                                // later snapshots replace CurrentState but not this count.
                                CurrentLivesCount = update.CurrentState.MaxLivesCount;
                            }

                            CurrentState = update.CurrentState;

                            // A snapshot can mark the player dead but never revives one; that is
                            // left to Reviving and StartGame.
                            if (NoLivesLeft)
                                IsPlayerAlive = false;
                        }
                        break;
                    case GameEventType.StartGame:
                        IsPlayerAlive = true;
                        StatisticStatus = DeviceStatisticReadingStatus.InProgress;
                        // Health and ammo notices are raised explicitly so their bindings refresh
                        // at game start.
                        OnPropertyChanged("CurrentHealthPercent");
                        OnPropertyChanged("CurrentHP");
                        OnPropertyChanged("CurrentHPDisplay");
                        OnPropertyChanged("CurrenBulletsCount");
                        break;
                    case GameEventType.EndGame:
                        // Running timers stop at the event time so hold times are final when the
                        // game ends.
                        if (_currentTimer != null) _currentTimer.Stop(update.EventTime);
                        if (NeutralTimer != null && NeutralTimer.IsStarted) NeutralTimer.Stop(update.EventTime);
                        StatisticStatus = DeviceStatisticReadingStatus.Finished;
                        IsPlayerAlive = false;
                        break;
                    // These events change nothing beyond the field state applied above.
                    case GameEventType.Wounding:
                        break;
                    case GameEventType.Shooting:
                        break;
                    case GameEventType.Healing:
                        break;
                    case GameEventType.AdditionalDevice:
                        break;
                }
                // Raised after every event because any case may start or stop the neutral timer,
                // and IsStarted raises no notice of its own.
                OnPropertyChanged("IsNeutralTimerVisible");
            }
        }

        private void InitTimers(TeamValue[] teams)
        {
            // Only devices physically of nuclear-case or digital-flag type get timers; the others
            // set TimersVisible to false and keep an empty timer list and no team map.
            if (!(DeviceType.IsOfPhysicalType(DeviceType.NuclearCase) || DeviceType.IsOfPhysicalType(DeviceType.DigitalFlag)))
            {
                TimersVisible = false;
                return;
            }
            // Plain digital flags and secret-code cases are excluded as well.
            if (DeviceType.IsOfLogicalType(DeviceType.DF_DigitalFlag) || DeviceType.IsOfLogicalType(DeviceType.NC_SecretCode))
            {
                TimersVisible = false;
                return;
            }

            _fieldDeviceTimers = new List<FieldDeviceTimer>();
            _fieldDeviceTimersByTeam = new Dictionary<TeamValue, FieldDeviceTimer>();

            // The neutral White timer always comes first and counts down; the team timers below
            // count up.
            FieldDeviceTimer.FieldDeviceTimerType timerType = FieldDeviceTimer.FieldDeviceTimerType.CountBack;
            var timerNeutral = new FieldDeviceTimer(TeamValue.White, timerType);
            _fieldDeviceTimers.Add(timerNeutral);
            _fieldDeviceTimersByTeam.Add(TeamValue.White, timerNeutral);
            // Battle bases read the autorevival duration; among them only outposts also get team
            // hold-time timers.
            if (DeviceType.IsOfLogicalType(DeviceType.BattleBase))
            {
                _timerParameters.Add(ParameterIdentification.AutorevivalDuration, _deviceModel.GetFieldParameterValue<int>(DeviceType, ParameterIdentification.AutorevivalDuration));

                if (DeviceType.IsOfLogicalType(DeviceType.DF_Outpost))
                {
                    _timerParameters.Add(ParameterIdentification.OwnedTime, _deviceModel.GetFieldParameterValue<int>(DeviceType, ParameterIdentification.OwnedTime));
                    // Team colors must be distinct and not White, since Dictionary.Add throws on a
                    // key already present.
                    foreach (TeamValue team in teams)
                    {
                        FieldDeviceTimer timer = new FieldDeviceTimer(team);
                        _fieldDeviceTimersByTeam.Add(team, timer);
                        _fieldDeviceTimers.Add(timer);
                    }
                }
            }
            else
            {
                // Bomb types keep only the neutral countdown and return before any team timer is
                // created.
                if (DeviceType.IsOfLogicalType(DeviceType.NC_DirtyBomb) || DeviceType.IsOfLogicalType(DeviceType.NC_JudgmentDay))
                {
                    _timerParameters.Add(ParameterIdentification.BombTimer, _deviceModel.GetFieldParameterValue<int>(DeviceType, ParameterIdentification.BombTimer));
                    return;
                }
                else
                {
                    if (DeviceType.IsOfLogicalType(DeviceType.CapturePoint))
                    {
                        _timerParameters.Add(ParameterIdentification.CaptureTime, _deviceModel.GetFieldParameterValue<int>(DeviceType, ParameterIdentification.CaptureTime));
                        _timerParameters.Add(ParameterIdentification.OwnedTime, _deviceModel.GetFieldParameterValue<int>(DeviceType, ParameterIdentification.OwnedTime));
                    }
                }
                // Capture points and the remaining flag or case types get one count-up timer per
                // team, in the order of the teams array.
                foreach (TeamValue team in teams)
                {
                    FieldDeviceTimer timer = new FieldDeviceTimer(team);
                    _fieldDeviceTimersByTeam.Add(team, timer);
                    _fieldDeviceTimers.Add(timer);
                }
            }
        }

        private void ResetFieldStateTimer()
        {
            // Stop then Start restarts the full ten-second interval instead of keeping the time
            // already elapsed.
            _fieldStateTimer.Stop();
            _fieldStateTimer.Start();
        }

        private void OnFieldStateTimerElapsed(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per restart.
            _fieldStateTimer.Stop();
            FieldState = FieldDeviceState.None;
        }
        private void OnFieldTimersUIUpdateTimerElapsed(object state)
        {
            // Runs on a thread-pool thread; the list is replaced only in InitTimers, which runs
            // before this timer is created.
            if (_fieldDeviceTimers == null) return;
            foreach(var timer in _fieldDeviceTimers)
            {
                timer.RaiseTimeLeftChange();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Ends the refresh callbacks; clearing the field lets a repeated Dispose pass the null
            // check.
            _fieldTimersUIUpdateTimer?.Dispose();
            _fieldTimersUIUpdateTimer = null;
        }
    }
}
