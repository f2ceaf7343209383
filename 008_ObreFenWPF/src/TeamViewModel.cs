/*
 * View model for one team: its name, color, avatar index and observable device list, plus optional
 * tournament data that fills a players list. Device list changes are forwarded through
 * DeviceCollectionChanged and DeviceCount. Each added device is watched so AlivePlayersCount
 * updates when its IsPlayerAlive changes. Color changes are pushed to every device and reported to
 * an optional callback. TeamCards must be supplied through UpdateTeamCards before SelectedTeam is
 * set, because the selection reads them once to build Players.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TeamViewModel : BaseViewModel
    {
        private readonly IScenarioDataContract _scenario;

        /// <summary>
        /// Optional callbacks that receive this team, the old value and the new value; the simpler
        /// constructors leave them null, and every call site checks for null.
        /// </summary>
        private readonly TeamColorChangedCallback _teamColorChangedCallback;
        private readonly TeamAvatarChangedCallback _teamAvatarChangedCallback;
        private readonly TeamNameChangedCallback _teamNameChangedCallback;
        private readonly IGameStateProvider _gameStateProvider;

        /// <summary>
        /// Replaced as a whole by UpdateTeamCards and read only when a tournament team is selected.
        /// </summary>
        public List<ITeamCardContract> TeamCards { get; private set; } = new List<ITeamCardContract>();




        private string _name;
        private string _randomAvatar;
        private TeamValue _teamColor;

        private WpfObservableRangeCollection<DeviceViewModel> _deviceList =
            new WpfObservableRangeCollection<DeviceViewModel>(true);

        private int _teamAvatarIndex;
        private bool _canChangeTeamColor = true;

        public RelayCommand UnSelectTeamCommand { get; set; }

        #region Constructors

        /// <summary>
        /// Picks a random color, avatar and name, and leaves scenario, callbacks and game state
        /// provider unset. The new list is empty, so the loop that colors devices does nothing.
        /// </summary>
        public TeamViewModel(int index)
        {
            _index = index;
            _teamColor = RandomProvider.GetEnum<TeamValue>();
            _randomAvatar = RandomProvider.GetAvatar();
            _name = RandomProvider.GetTeam();
            _deviceList = new WpfObservableRangeCollection<DeviceViewModel>(new List<DeviceViewModel>(), true);
            foreach (DeviceViewModel deviceViewModel in DeviceList)
            {
                deviceViewModel.SetTeamColor(TeamColor);
            }

            OnPropertyChanged("DeviceCount");
            // Subscribes after the list was replaced, so the handler is attached to the list this
            // team keeps.
            _deviceList.CollectionChanged += OnDeviceListCollectionChanged;
        }

        /// <summary>
        /// Raises DeviceCollectionChanged with the team's current color, then refreshes
        /// DeviceCount. Added devices get a property handler and removed ones lose it, so a removed
        /// device no longer affects AlivePlayersCount.
        /// </summary>
        private void OnDeviceListCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DeviceCollectionChanged?.Invoke(TeamColor, e);
            OnPropertyChanged(nameof(DeviceCount));
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // ToList takes a snapshot before subscribing each device.
                foreach (var x in e.NewItems.Cast<DeviceViewModel>().ToList())
                {
                    x.PropertyChanged += OnDevicePropertyChanged;
                }
            }
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (var x in e.OldItems.Cast<DeviceViewModel>().ToList())
                {
                    x.PropertyChanged -= OnDevicePropertyChanged;
                }
            }
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsPlayerAlive changes matter here; other device properties are ignored.
            if (e.PropertyName == nameof(DeviceViewModel.IsPlayerAlive))
            {
                OnPropertyChanged(nameof(AlivePlayersCount));
            }
        }

        /// <summary>
        /// Sets only the color; no list subscription is made, so later device changes raise neither
        /// DeviceCollectionChanged nor DeviceCount.
        /// </summary>
        public TeamViewModel(TeamValue teamColor)
        {
            _teamColor = teamColor;
        }

        /// <summary>
        /// The full constructor keeps the caller's avatar index and callbacks, takes a random
        /// avatar and a name from RandomTeamNameProvider, and subscribes to device list changes.
        /// </summary>
        public TeamViewModel(TeamValue teamColor, IScenarioDataContract scenario, int teamIndex, int teamAvatarIndex,
            IGameStateProvider gameStateProvider, TeamColorChangedCallback teamColorChangedCallback,
            TeamAvatarChangedCallback teamAvatarChangedCallback, TeamNameChangedCallback teamNameChangedCallback)
        {
            _teamColor = teamColor;
            _index = teamIndex;
            _teamAvatarIndex = teamAvatarIndex;
            _randomAvatar = RandomProvider.GetAvatar();
            _name = RandomTeamNameProvider.Instance.GetTeamName();
            _scenario = scenario;
            _teamColorChangedCallback = teamColorChangedCallback;
            _teamAvatarChangedCallback = teamAvatarChangedCallback;
            _teamNameChangedCallback = teamNameChangedCallback;
            _gameStateProvider = gameStateProvider;
            _deviceList.CollectionChanged += OnDeviceListCollectionChanged;
            // Unselecting is allowed only once the game state provider reports the game as
            // finished.
            UnSelectTeamCommand = new RelayCommand(UnSelectTeam, o => _gameStateProvider.IsGameFinished);
        }

        /// <summary>
        /// Setting SelectedTeam to null first clears TournamentPlayer on each device;
        /// UnSetTournamentPlayer is then called per device, and Players is emptied.
        /// </summary>
        private void UnSelectTeam(object o)
        {
            SelectedTeam = null;
            if (DeviceList != null)
            {
                foreach (DeviceViewModel deviceViewModel in DeviceList)
                {
                    deviceViewModel.UnSetTournamentPlayer();
                }
            }
            Players.Clear();
        }

        public TeamViewModel(TeamValue teamColor, int index, List<DeviceViewModel> devices)
        {
            _teamColor = teamColor;
            _index = index;
            _randomAvatar = RandomProvider.GetAvatar();
            _name = RandomProvider.GetTeam();
            // Subscribing before AddRange lets the handler see the added devices and attach to
            // each of them. Their colors are left as they were, since SetTeamColor is not called.
            _deviceList.CollectionChanged += OnDeviceListCollectionChanged;
            DeviceList.AddRange(devices);
        }

        /// <summary>
        /// Swaps the reference only; Players is rebuilt on the next SelectedTeam assignment.
        /// </summary>
        public void UpdateTeamCards(List<ITeamCardContract> teamCards)
        {  
            TeamCards = teamCards;
        }

        #endregion

        private WpfObservableRangeCollection<TournamentPlayerViewModel> _players = new WpfObservableRangeCollection<TournamentPlayerViewModel>(true);

        public WpfObservableRangeCollection<TournamentPlayerViewModel> Players
        {
            get => _players;
            set { SetField(ref _players, value); }
        }

        private TournamentTeamViewModel _selectedTeam;
        public TournamentTeamViewModel SelectedTeam
        {
            get => _selectedTeam;
            // The previous team is marked unselected before the swap and the new one is marked
            // selected after it. Assigning the same team clears its flag and sets it again, and
            // UpdateTeamAndPlayers runs even when SetField finds no change.
            set
            {
                if (_selectedTeam != null)
                {
                    _selectedTeam.IsSelected = false;
                }

                SetField(ref _selectedTeam, value);
                UpdateTeamAndPlayers();
                if (_selectedTeam != null)
                {
                    _selectedTeam.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// With no selection, it detaches tournament players from devices but leaves Players as it
        /// is. With a selection, it renames the team through Name, so the name callback fires, and
        /// then gathers players from every card whose team Id matches. For example, two matching
        /// cards with 3 and 2 players give 5 players.
        /// </summary>
        private void UpdateTeamAndPlayers()
        {
            if (_selectedTeam == null)
            {
                if (DeviceList != null)
                {
                    foreach (DeviceViewModel deviceViewModel in DeviceList)
                    {
                        deviceViewModel.TournamentPlayer = null;
                    }
                }
            }
            else
            {
                Name = _selectedTeam?.TeamName;
                var teamCards = TeamCards.Where(t => t.Team.Id == _selectedTeam.Id).ToList();

                if (teamCards.Count > 0)
                {
                    var players = teamCards.SelectMany(t => t.Players.Select(p => new TournamentPlayerViewModel(p)));
                    // A new collection is assigned through the setter instead of being filled in
                    // place.
                    Players = new WpfObservableRangeCollection<TournamentPlayerViewModel>(players, true);
                }
                else
                {
                    Players.Clear();
                }
            }
        }

        public void UpdateDevicesItemsView()
        {
            // Refreshes the default collection view of DeviceList on the UI thread, so sorting or
            // filtering is applied again.
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                var devicesItemsCollectionView = CollectionViewSource.GetDefaultView(DeviceList);
                devicesItemsCollectionView?.Refresh();
            }, DispatcherPriority.Normal, false);
        }

        #region Accessors

        private int _index;

        public int Index
        {
            get => _index;
            set { SetField(ref _index, value); }
        }
        public string Name
        {
            get => _name;
            set
            {
                // The callback runs on every assignment with the old and new name, even when
                // SetField finds the value unchanged.
                var old = _name;
                SetField(ref _name, value);
                _teamNameChangedCallback?.Invoke(this, old, value);
            }
        }

        /// <summary>
        /// Exposed only through the range interface; the backing list is not replaced after
        /// construction.
        /// </summary>
        public IRangeObservableCollection<DeviceViewModel> DeviceList => _deviceList;

        public void NotifyDeviceList()
        {
            OnPropertyChanged("DeviceList");
            OnPropertyChanged("Players");
        }

        /// <summary>
        /// Raised with the team color current at the moment of each list change.
        /// </summary>
        public event Action<TeamValue, System.Collections.Specialized.NotifyCollectionChangedEventArgs> DeviceCollectionChanged;


        public int DeviceCount => _deviceList.Count;

        /// <summary>
        /// Counted anew on each read by scanning all devices.
        /// </summary>
        public int AlivePlayersCount => _deviceList.Count(x => x.IsPlayerAlive);

        public bool HasDevices => _deviceList.Count > 0;

        public string RandomAvatar
        {
            get => _randomAvatar;
            set { SetField(ref _randomAvatar, value); }
        }

        public TeamValue TeamColor
        {
            get => _teamColor;
            // Assigning through the property is never silent, so the color callback can fire.
            set { SetTeamColor(value, false); }
        }

        public bool CanChangeTeamColor
        {
            get => _canChangeTeamColor;
            set => SetField(ref _canChangeTeamColor, value);
        }

        public int TeamAvatarIndex
        {
            get => _teamAvatarIndex;
            set
            {
                var index = _teamAvatarIndex;
                var resul = SetField(ref _teamAvatarIndex, value);

                // Reports the old and new index only when SetField reports a change.
                if (resul && _teamAvatarChangedCallback != null)
                    _teamAvatarChangedCallback(this, index, value);
            }
        }

        public int ScenarioId => _scenario.Id;

        #endregion

        #region Methods

        private void SetDevicesTeamColor(TeamValue color)
        {
            foreach (var device in DeviceList)
            {
                device.SetTeamColor(color);
            }
        }

        /// <summary>
        /// The callback fires and devices are recolored only when the color actually changes;
        /// silent suppresses the callback but not the recoloring. TeamColor change is announced on
        /// every call, even when the value is unchanged.
        /// </summary>
        public void SetTeamColor(TeamValue color, bool silent)
        {
            var old = _teamColor;
            if (SetField(ref _teamColor, color))
            {
                if (!silent && _teamColorChangedCallback != null)
                    _teamColorChangedCallback(this, old, color);

                SetDevicesTeamColor(_teamColor);
            }
            OnPropertyChanged("TeamColor");
        }
        public RelayCommand AddTeamCommand { get; set; }
        #endregion
    }
}
