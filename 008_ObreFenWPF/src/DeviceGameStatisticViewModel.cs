/*
 * Holds one player's statistics for a single game, built either live from a DeviceViewModel or
 * from a saved statistics record. The live constructor registers the instance with its device
 * model through SetCurrentStatistic. After that, SubmitEventUpdate adds each update's counter
 * deltas under a lock and then switches on the event type to track lives, the frag series, alive
 * state, team colour and reading status. Player display properties prefer stored historical values
 * and fall back to the device model when those are empty. Setters go through SetField, and several
 * of them pass extra property names whose values are computed from the changed field.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Common.Log;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ObreFen.WPF
{
    /// <summary>
    /// Serves as a bound view model for one device's game statistics and as the saved data shape
    /// (IDeviceGameStatisticDataContract), so one instance can be shown live and later persisted.
    /// </summary>
    public class DeviceGameStatisticViewModel : BaseViewModel, IDeviceGameStatisticDataContract, IAnimatedItemsControlVisibilityControllable, IDeviceStatisticProvider
    {
        /// <summary>
        /// Counts consecutive Frag events. It is reset only by a Reviving event and has no change
        /// notification of its own; only MaxFragSeries is shown.
        /// </summary>
        private ushort _fragSeries;
        private TeamValue _teamColor;
        private DeviceViewModel _deviceModel;

        private ushort _maxFragSeries;
        private ushort _deathsCount;
        private ushort _deviceCapturingsCount;
        private ushort _fragsCount;
        private int _hitsCount;
        private int _ratePoints;
        private ushort _RevivalsCount;
        private int _shotsCount;
        private ushort _teammateKillsCount;
        private ushort _treatmentsCount;
        private int _woundsCount;
        private ushort _gamePlayerId;
        private WeaponType? _weaponType;
        private FieldDeviceState _fieldState;
        private DeviceStatisticReadingStatus _statisticStatus;

        /// <summary>
        /// Builds live statistics from the current device: weapons, team, player id, first weapon
        /// and role are read once here, and counters start at zero.
        /// </summary>
        public DeviceGameStatisticViewModel(DeviceViewModel deviceModel)
        {
            _deviceModel = deviceModel;
            DeviceId = deviceModel.DeviceUniqueId;
            // Snapshots only connected weapon slots into an array, so later slot changes do not
            // alter Weapons. A slot without a weapon type contributes the enum's default value.
            Weapons = deviceModel.Slots.OfType<WeaponSlotViewModel>().Where(x => x.SlotState != SlotState.Disconnected).Select(x => x.WeaponType.GetValueOrDefault()).ToArray();
            TeamColor = deviceModel?.TeamColor ?? TeamValue.Cyan;
            GamePlayerId = deviceModel.PlayerId;
            // A missing first weapon yields the enum default rather than null, so WeaponType is
            // never null on this path.
            WeaponType = (deviceModel.FirstWeapon?.WeaponType).GetValueOrDefault();
            PlayerRole = deviceModel.Role;
            // Starts empty; keys are added by Death events in SubmitEventUpdate.
            KillsStats = new Dictionary<ushort, int>();
            // Runs last, after every field above is set, and hands this instance to the device
            // model as its current statistic.
            deviceModel.SetCurrentStatistic(this);
        }

        /// <summary>
        /// Rebuilds statistics from a saved record, so _deviceModel and DeviceId stay null. Values
        /// that would come from the device are restored from the record.
        /// </summary>
        public DeviceGameStatisticViewModel(TeamValue teamColor, string teamName, IDeviceGameStatisticDataContract deviceGameStatisticData, ushort playerId)
        {
            _playerGameName = deviceGameStatisticData.PlayerGameName;
            _playerGameNickName = deviceGameStatisticData.PlayerGameNickName;
            // When the record carries a player object, its image path and phone number take
            // precedence over the flat strings stored in the record.
            _playerGameImagePath = deviceGameStatisticData.Player == null ? deviceGameStatisticData.PlayerGameImagePath :
                deviceGameStatisticData.Player.ImagePath;
            _playerPhoneNumber = deviceGameStatisticData.Player == null ? deviceGameStatisticData.PlayerPhoneNumber :
                deviceGameStatisticData.Player.PhoneNumber;

            Id = deviceGameStatisticData.Id;
            // Setting this makes DeviceType ignore _deviceModel, which is null on this path; it is
            // the reverse of DeviceTypeIndex.
            _historicalDeviceType = (DeviceType)deviceGameStatisticData.DeviceTypeIndex;
            Weapons = deviceGameStatisticData.Weapons;
            TeamColor = teamColor;
            TeamName = teamName;
            
            RatePoints = deviceGameStatisticData.RatePoints;
            MaxFragSeries = deviceGameStatisticData.MaxFragSeries;
            DeathsCount = deviceGameStatisticData.DeathsCount;
            DeviceCapturingsCount = deviceGameStatisticData.DeviceCapturingsCount;
            FragsCount = deviceGameStatisticData.FragsCount;
            HitsCount = deviceGameStatisticData.HitsCount;
            RevivalsCount = deviceGameStatisticData.RevivalsCount;
            ShotsCount = deviceGameStatisticData.ShotsCount;
            TeammateKillsCount = deviceGameStatisticData.TeammateKillsCount;
            TreatmentsCount = deviceGameStatisticData.TreatmentsCount;
            WoundsCount = deviceGameStatisticData.WoundsCount;
            GamePlayerId = deviceGameStatisticData.GamePlayerId;
            // A record without a role gets a DefaultPlayerRole, so PlayerRole is never null here.
            PlayerRole = deviceGameStatisticData.PlayerRole ?? new DefaultPlayerRole();
            KillsStats = deviceGameStatisticData.KillsStats;
            if (deviceGameStatisticData.Player != null)
            {
                _player = deviceGameStatisticData.Player;
            }

            if (deviceGameStatisticData.AchievementsList != null)
            {
                _achievementsList.AddRange(deviceGameStatisticData.AchievementsList);
            }

            // WeaponType is the first stored weapon when there is one; with an empty list it stays
            // null.
            if (deviceGameStatisticData.Weapons.Any())
            {
                WeaponType = deviceGameStatisticData.Weapons.FirstOrDefault();
            }
        }

        /// <summary>
        /// Replaced by ReplaceDeviceModel. It is never assigned by the historical constructor.
        /// </summary>
        public PhysicalAddress DeviceId { get; private set; }

        public TeamValue TeamColor
        {
            get
            {
                return _teamColor;
            }
            protected set
            {
                SetField(ref _teamColor, value);
            }
        }

        public DeviceViewModel DeviceModel
        {
            get
            {
                return _deviceModel;
            }
            protected set
            {
                SetField(ref _deviceModel, value);
            }
        }

        public string TeamName { get; private set; }

        /// <summary>
        /// Hits divided by shots, clamped to 1. For example, 7 hits over 10 shots gives 0.7. With 0
        /// shots the divisor becomes 1, so 3 hits gives 3 and is clamped to 1.
        /// </summary>
        public Decimal Accuracy => Math.Min((Decimal)HitsCount / (Decimal)(ShotsCount == 0 ? 1 : ShotsCount), (Decimal)1);

        public ushort MaxFragSeries
        {
            get
            {
                return this._maxFragSeries;
            }
            protected set
            {
                this.SetField(ref _maxFragSeries, value);
            }
        }

        public IEnumerable<WeaponType> Weapons { get; }

        public ushort DeathsCount
        {
            get
            {
                return this._deathsCount;
            }
            protected set
            {
                this.SetField(ref _deathsCount, value);
            }
        }

        public ushort DeviceCapturingsCount
        {
            get
            {
                return this._deviceCapturingsCount;
            }
            protected set
            {
                this.SetField(ref _deviceCapturingsCount, value);
            }
        }

        public ushort FragsCount
        {
            get
            {
                return this._fragsCount;
            }
            protected set
            {
                this.SetField(ref _fragsCount, value);
            }
        }

        public int HitsCount
        {
            get
            {
                return this._hitsCount;
            }
            protected set
            {
                // Also names Accuracy, because Accuracy is computed from HitsCount.
                this.SetField(ref _hitsCount, value, "Accuracy");
            }
        }

        public int RatePoints
        {
            get
            {
                return this._ratePoints;
            }
            protected set
            {
                this.SetField(ref _ratePoints, value);
            }
        }

        public ushort RevivalsCount
        {
            get
            {
                return this._RevivalsCount;
            }
            protected set
            {
                this.SetField(ref _RevivalsCount, value);
            }
        }

        public int ShotsCount
        {
            get
            {
                return this._shotsCount;
            }
            protected set
            {
                // Names itself plus Accuracy and ShotsCountDisplay, both of which are computed
                // from ShotsCount.
                this.SetField(ref _shotsCount, value, "ShotsCount", "Accuracy", "ShotsCountDisplay");
            }
        }

        public string ShotsCountDisplay
        {
            get
            {
                // Colibri devices show a dash instead of a shot count.
                if (DeviceType.IsOfPhysicalType(DeviceType.Colibri))
                {
                    return "-";
                }
                else
                {
                    // F0 prints the count with no decimal places, for example 42.
                    return ShotsCount.ToString("F0");
                }
            }
        }

        public ushort TeammateKillsCount
        {
            get
            {
                return this._teammateKillsCount;
            }
            protected set
            {
                this.SetField(ref _teammateKillsCount, value);
            }
        }

        public ushort TreatmentsCount
        {
            get
            {
                return this._treatmentsCount;
            }
            protected set
            {
                this.SetField(ref _treatmentsCount, value);
            }
        }

        public int WoundsCount
        {
            get
            {
                return this._woundsCount;
            }
            protected set
            {
                this.SetField(ref _woundsCount, value);
            }
        }

        public ushort GamePlayerId
        {
            get
            {
                return _gamePlayerId;
            }
            protected set
            {
                SetField(ref _gamePlayerId, value);
            }
        }

        public WeaponType? WeaponType
        {
            get
            {
                return this._weaponType;
            }
            protected set
            {
                this.SetField(ref _weaponType, value);
            }
        }

        public FieldDeviceState FieldState
        {
            get
            {
                return _fieldState;
            }
            protected set
            {
                SetField(ref _fieldState, value);
            }
        } 

        /// <summary>
        /// False when there is no device model, as with statistics built from a saved record.
        /// </summary>
        public bool IsFieldDevice => _deviceModel?.IsFieldDevice ?? false;

        #region Коллекции статистики
        /// <summary>
        /// Taken by SubmitEventUpdate so that each update's additions and event handling run as one
        /// step against other updates.
        /// </summary>
        object _eventLock = new object();
        
        public DeviceStatisticReadingStatus StatisticStatus
        {
            get
            {
                return _statisticStatus;
            }
            protected set
            {
                SetField(ref _statisticStatus, value);
            }
        }

        private WpfObservableRangeCollection<AchievementType> _achievementsList = new WpfObservableRangeCollection<AchievementType>();

        public IEnumerable<AchievementType> AchievementsList
        {
            get
            {
                return _achievementsList;
            }
            set
            {
                // The value is cast to the concrete collection type, so any other IEnumerable
                // implementation throws InvalidCastException.
                SetField(ref _achievementsList, (WpfObservableRangeCollection<AchievementType>)value);
            }
        }

        public IPlayerRoleDataContract PlayerRole { get; }
        public Dictionary<ushort, int> KillsStats { get; }

        #endregion
        public bool IsVisibleInAnimatedItemsControl
        {
            get
            {
                return _isVisibleInAnimatedItemsControl;
            }
            set
            {
                SetField(ref _isVisibleInAnimatedItemsControl, value);
            }
        }

        #region Отображение данных

        private IPlayerDataContract _player;
        private string _playerGameName = "";
        private string _playerGameNickName = "";
        private string _playerPhoneNumber = "";
        private string _playerGameImagePath = "";
        private bool _isPlayerAlive = true;

        /// <summary>
        /// Uses the stored player first, then the device model's current player, and is null when
        /// neither exists.
        /// </summary>
        public IPlayerDataContract Player => _player ?? _deviceModel?.PlayerDataContract;

        /// <summary>
        /// When the stored name is empty, the live device model's player name is used; with no
        /// device model the result is null. The three properties below follow the same rule.
        /// </summary>
        public string PlayerGameName => _playerGameName.Empty() ? _deviceModel?.PlayerName : _playerGameName;

        public string PlayerGameNickName => _playerGameNickName.Empty() ? _deviceModel?.PlayerNickName : _playerGameNickName;

        public string PlayerPhoneNumber => _playerPhoneNumber.Empty() ? _deviceModel?.PlayerPhoneNumber : _playerPhoneNumber;

        public string PlayerGameImagePath => _playerGameImagePath.Empty() ? _deviceModel?.PlayerImagePath : _playerGameImagePath;

        public bool IsPlayerAlive
        {
            get
            {
                return _isPlayerAlive;
            }

            set
            {
                SetField(ref _isPlayerAlive, value);
            }
        }
        #endregion

        #region Данные для сохранения

        private bool _isVisibleInAnimatedItemsControl = true;
        private DeviceType? _historicalDeviceType;

        /// <summary>
        /// The saved form of DeviceType; the historical constructor casts it back.
        /// </summary>
        public short DeviceTypeIndex => DeviceType.Index;

        /// <summary>
        /// A stored historical type wins over the live device model's type.
        /// </summary>
        public DeviceType DeviceType => _historicalDeviceType ?? _deviceModel.DeviceType;

        public int Id { get; }

        #endregion

        #region Состояния игрока

        private IDeviceCurrentStateData _currentState;

        public IDeviceCurrentStateData CurrentState
        {
            get
            {
                return _currentState;
            }
            protected set
            {
                // Names the three properties derived from the current state so they refresh
                // together.
                SetField(ref _currentState, value, "CurrentHealthPercent", "CurrentHP", "CurrenBulletsCount");
            }
        }

        /// <summary>
        /// Health as a fraction of starting HP. For example, CurrentHP 50 with StartHP 200 gives
        /// 0.25. HP above the start value, or no state yet, shows full health (1.0).
        /// </summary>
        public double CurrentHealthPercent => CurrentState == null || CurrentState.CurrentHP > CurrentState.StartHP ? 1.0 : (double)CurrentState.CurrentHP / (double)CurrentState.StartHP;

        /// <summary>
        /// Shows 100 before any state arrives and 0 once the player is marked dead, whatever HP the
        /// state holds.
        /// </summary>
        public ushort CurrentHP => CurrentState == null ? (ushort)100 : IsPlayerAlive ? CurrentState.CurrentHP : (ushort)0;

        public ushort CurrenBulletsCount => CurrentState == null ? (ushort)0 : CurrentState.CurrentBulletsCount;

        /// <summary>
        /// RatePoints, RevivalsCount and TreatmentsCount are not part of this sum.
        /// </summary>
        public bool HasAnyActivity => WoundsCount + ShotsCount + DeathsCount + FragsCount + HitsCount + DeviceCapturingsCount + TeammateKillsCount > 0;

        /// <summary>
        /// Seeded from MaxLivesCount when the first state arrives and decremented on each Death; it
        /// can go below zero and raises no change notification.
        /// </summary>
        private int CurrentLivesCount { get; set; }

        /// <summary>
        /// True only when a state is known, the lives counter has reached zero or below, and lives
        /// are not infinite. For example, MaxLivesCount 3 followed by three Death events gives 0
        /// lives, so this becomes true.
        /// </summary>
        private bool NoLivesLeft => CurrentState != null && CurrentLivesCount <= 0 && !CurrentState.InfiniteLives;

        #endregion Состояния игрока

        /// <summary>
        /// Applies one update from the device: counter deltas first, then per-event handling, then
        /// achievement and player-field notifications, all inside _eventLock.
        /// </summary>
        public void SubmitEventUpdate(IDeviceStatisticUpdateContract update)
        {
            lock (_eventLock)
            {
                // These deltas are added for every update, whatever its event type.
                RatePoints += update.RatePoints;
                WoundsCount += update.WoundsCount;

                ShotsCount += update.ShotsCount;
                RevivalsCount += update.RevivalsCount;
                DeathsCount += update.DeathsCount;
                FragsCount += update.FragsCount;
                DeviceCapturingsCount += update.DeviceCapturingCount;
                HitsCount += update.HitsCount;
                TreatmentsCount += update.TreatmentsCount;
                // Обработка каждого события, обновляет состояние контроллера на основе успешных эвентов
                switch (update.EventType)
                {
                    case GameEventType.Death:
                        // KillsStats counts this player's Death events per OpponentId, creating
                        // the entry at 0 on first sight.
                        if (!KillsStats.ContainsKey(update.OpponentId))
                        {
                            KillsStats.Add(update.OpponentId, 0);
                        }

                        KillsStats[update.OpponentId]++;

                        // The lives counter drops even before any state is known, but alive status
                        // is only re-evaluated once CurrentState exists.
                        CurrentLivesCount -= 1;
                        if (CurrentState != null)
                        {
                            IsPlayerAlive = !NoLivesLeft;
                            if (!IsPlayerAlive)
                            {
                                _deviceModel.Log($"Player dead from Death: cur lives {CurrentLivesCount} {CurrentState}");
                            }
                        }

                        break;
                    // TeammateKillsCount has no delta above, so this event is its only source.
                    case GameEventType.KillTeammate:
                        TeammateKillsCount++;
                        break;
                    // The series is counted per event. For example, with MaxFragSeries 1, a second
                    // consecutive Frag takes the series to 2 and raises the maximum to 2.
                    case GameEventType.Frag:
                        _fragSeries++;
                        if (_fragSeries > MaxFragSeries)
                        {
                            MaxFragSeries = _fragSeries;
                        }
                        break;
                    // Adds one treatment on top of the TreatmentsCount delta already added above.
                    // It ends the frag series and marks the player alive without restoring lives.
                    case GameEventType.Reviving:
                        TreatmentsCount++;
                        _fragSeries = 0;
                        IsPlayerAlive = true;
                        break;
                    case GameEventType.TeamChanged:
                        TeamColor = update.PlayerTeamColor;
                        _deviceModel.Log("Team color changed " + update.GetDebugData());
                        break;
                    // Lives are seeded only from the first state received, so later states do not
                    // refill lives counted down by Death events. This branch can mark the player
                    // dead but never alive.
                    case GameEventType.StateChanged:
                        if (update.CurrentState != null)
                        {
                            if (CurrentState == null)
                            {
                                CurrentLivesCount = update.CurrentState.MaxLivesCount;
                            }

                            CurrentState = update.CurrentState;
                            if (NoLivesLeft)
                            {
                                IsPlayerAlive = false;
                                _deviceModel.Log($"Player dead from StateChanged: cur lives {CurrentLivesCount} {CurrentState}");
                            }
                        }
                        break;
                    // Marks the start of reading: the player is alive, the status is InProgress,
                    // the lives counter is seeded as in StateChanged, and the team colour is taken
                    // from the update.
                    case GameEventType.StartGame:
                        TerminalLog.Instance.PushTerminalMessage(DeviceId, LogMessageType.Debug, _deviceModel.DeviceName, "---- Got start game in device stats VM", Colors.CornflowerBlue);
                        IsPlayerAlive = true;
                        StatisticStatus = DeviceStatisticReadingStatus.InProgress;
                        if (update.CurrentState != null)
                        {
                            if (CurrentState == null)
                            {
                                CurrentLivesCount = update.CurrentState.MaxLivesCount;
                            }

                            CurrentState = update.CurrentState;
                        }
                        TeamColor = update.PlayerTeamColor;
                        break;
                    // The game end marks the reading as finished and the player as not alive.
                    case GameEventType.EndGame:
                        StatisticStatus = DeviceStatisticReadingStatus.Finished;
                        IsPlayerAlive = false;
                        _deviceModel.Log($"Player dead from EndGame: cur lives {CurrentLivesCount} {CurrentState}");
                        break;
                    // These event types need only the counter deltas already added above.
                    case GameEventType.Wounding:
                        break;
                    case GameEventType.Shooting:
                        break;
                    case GameEventType.Hit:
                        break;
                    case GameEventType.DeviceCapturing:
                        break;
                    case GameEventType.DeviceSet:
                        break;
                    default:
                        break;
                }

                // A null Achievements list gives null here, which compares as false, so nothing is
                // added.
                if (update.Achievements?.Count() > 0)
                {
                    _achievementsList.AddRange(update.Achievements);
                    OnPropertyChanged("AchievementsList");
                }
                // Both values may be read from the device model, so they are announced after every
                // update rather than only when a stored value changes.
                OnPropertyChanged("PlayerGameNickName");
                OnPropertyChanged("PlayerGameImagePath");
            }
        }

        /// <summary>
        /// Appends one achievement outside _eventLock and announces the list.
        /// </summary>
        public void SubmitAchievement(AchievementType achievementType)
        {
            _achievementsList.Add(achievementType);
            OnPropertyChanged("AchievementsList");
        }

        /// <summary>
        /// Moves these statistics onto another device model, updates DeviceId and registers with
        /// the new model. Only DeviceModel is announced, not the player properties that fall back
        /// to it.
        /// </summary>
        public void ReplaceDeviceModel(DeviceViewModel model)
        {
            _deviceModel = model;
            DeviceId = model.DeviceUniqueId;
            //attach new model to the statistic
            _deviceModel.SetCurrentStatistic(this);
            OnPropertyChanged("DeviceModel");
        }

        /// <summary>
        /// Stores historical player values. Any of them that count as non-empty then override the
        /// device model's values in the display properties.
        /// </summary>
        public void UpdatePlayerGameHistoricalData(string nickName, string name, string phoneNumber, string imagePath)
        {
            _playerGameName = name;
            _playerGameNickName = nickName;
            _playerPhoneNumber = phoneNumber;
            _playerGameImagePath = imagePath;

            OnPropertyChanged("PlayerGameName");
            OnPropertyChanged("PlayerGameNickName");
            OnPropertyChanged("PlayerPhoneNumber");
            OnPropertyChanged("PlayerGameImagePath");
        }

        /// <summary>
        /// Prints the device address and nickname; DeviceId is null for statistics built from a
        /// saved record.
        /// </summary>
        public override string ToString()
        {
            return $"{DeviceId} {PlayerGameNickName}";
        }

        /// <summary>
        /// Carries forward only frags and deaths from earlier statistics; all other counters are
        /// left unchanged, and _eventLock is not taken.
        /// </summary>
        internal void ApplyPreviousStats(IDeviceGameStatisticDataContract previousStats)
        {
            FragsCount += previousStats.FragsCount;
            DeathsCount += previousStats.DeathsCount;
        }
    }
}
