/*
 * The lobby: the chosen scenario's teams (shown in pairs), the connected game devices not yet in a
 * team, and the field devices of the game. Dragging a device onto a team gives it the scenario's
 * preset, the team colour and a player number (during a game it joins the running game); dragging
 * it back releases it. Players, roles, field device settings and the tournament team cards are set
 * through dialogs. StartStopGame (the button and the Enter key) starts a game with the set duration
 * and delay, or stops the running one; a stopped game's statistics are read from the devices and
 * stored. The lobby is the game state the other screens and the sound controller read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ObreFen.Common;
using ObreFen.Common.Enums;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.Structure;

namespace ObreFen.WPF
{
    public class LobbyViewModel : NavigationViewModel, IGameStateController
    {
        /// <summary>
        /// How long FinishGame waits for devices whose statistics are still being read before it
        /// ends the reading anyway.
        /// </summary>
        private static readonly TimeSpan StatisticReadingTimeout = TimeSpan.FromSeconds(15);

        private readonly IObreFenService _service;
        private readonly EnvironmentSoundController _soundController;
        /// <summary>
        /// Ticks every second while a game runs, to recount the remaining time. System.Timers
        /// raises Elapsed on a pool thread.
        /// </summary>
        private readonly Timer _gameTimer = new Timer(1000);
        /// <summary>
        /// Serializes the duplicate check and the add in OnServerDeviceRegistered with the lookup
        /// in OnServerDeviceRemoved. Both are reached from service events and from RefreshDevices.
        /// </summary>
        private readonly object _devicesLock = new object();
        private ScenarioItemViewModel _scenario;
        /// <summary>
        /// UTC moment the scenario was taken. Navigated asks the service whether the scenario was
        /// saved after it.
        /// </summary>
        private DateTime _scenarioSetAt;
        private GameFinishConditionController _finishConditionController;
        private GameStatisticViewModel _gameStatistic;
        private GameStateType _gameState = GameStateType.Finished;
        private DateTime _gameStartTime;
        private TimeSpan _initialGameDuration;
        private TimeSpan _gameDuration;
        /// <summary>
        /// Defaults for the game settings. The setters keep the duration at 1 minute or more and
        /// the delay at 0 seconds or more.
        /// </summary>
        private int _gameDurationMinutes = 15;
        private int _gameDelaySeconds = 10;
        /// <summary>
        /// Set while StartGame runs. It disables the start command and drops onto teams, so a
        /// second start cannot overlap.
        /// </summary>
        private bool _isStarting;
        /// <summary>
        /// The last FinishGame task, completed before any game. StartGame and ShowResults await it,
        /// so a new game starts only after the previous statistics are stored.
        /// </summary>
        private Task _finishTask = Task.CompletedTask;
        private bool _isReplacing;
        private ITournamentDataContract _tournament;
        private int _roundNumber = 1;
        private int _leftTeamWinsCount;
        private int _rightTeamWinsCount;

        public LobbyViewModel(NavigationController navigationController, EnvironmentSoundController soundController, IObreFenService service)
            : base(navigationController)
        {
            _service = service;
            _soundController = soundController;
            _gameTimer.Elapsed += OnGameTimerElapsed;
            // Cancelling the device picker ends replacement mode.
            ReplaceDeviceModel.SelectingCancelled = () => IsReplacing = false;
            FieldDevices.CollectionChanged += OnFieldDevicesChanged;

            // Starts or stops only with a scenario chosen and no start in progress.
            StartStopGameCommand = new RelayCommand(o => StartStopGame(), o => _scenario != null && !_isStarting);
            RefreshDevicesCommand = new RelayCommand(o => RefreshDevices(), o => IsGameFinished);
            // The dialog calls return their result only when the dialog closes, so they run on the
            // pool rather than holding the caller.
            EditPlayerCommand = new RelayCommand(o => Task.Run(() => EditPlayer(o as DeviceViewModel)), o => o is DeviceViewModel);
            SelectRoleCommand = new RelayCommand(o => SelectRole(o as DeviceViewModel), o => (o as DeviceViewModel)?.ScenarioRoles != null);
            SelectTournamentCommand = new RelayCommand(o => Task.Run(SelectTournament), o => IsGameFinished);
            // A parameter that is not a DynamicScreenType, including null, opens the big screen.
            ShowScreenStreamCommand = new RelayCommand(o => ShowScreenStream(o is DynamicScreenType type ? type : DynamicScreenType.BigScreen));
            ShowResultsCommand = new RelayCommand(o => Task.Run(ShowResults),
                o => GameStatistic != null && IsGameFinished);
            // Rounds and wins are edited only for CS-like scenarios.
            EditSessionGameDataCommand = new RelayCommand(o => Task.Run(EditSessionGameData), o => _scenario?.IsCsLikeScenario == true);
        }

        #region Properties

        public RelayCommand StartStopGameCommand { get; }
        public RelayCommand RefreshDevicesCommand { get; }
        public RelayCommand EditPlayerCommand { get; }
        public RelayCommand SelectRoleCommand { get; }
        public RelayCommand SelectTournamentCommand { get; }
        public RelayCommand ShowScreenStreamCommand { get; }
        public RelayCommand ShowResultsCommand { get; }
        public RelayCommand EditSessionGameDataCommand { get; }

        public ScenarioItemViewModel Scenario => _scenario;
        public WpfObservableRangeCollection<TeamViewModel> Teams { get; } = new WpfObservableRangeCollection<TeamViewModel>(true);
        public WpfObservableRangeCollection<TeamPairViewModel> TeamPairs { get; } = new WpfObservableRangeCollection<TeamPairViewModel>(true);
        public WpfObservableRangeCollection<DeviceViewModel> UnallocatedDevices { get; } = new WpfObservableRangeCollection<DeviceViewModel>(true);
        public WpfObservableRangeCollection<DeviceViewModel> FieldDevices { get; } = new WpfObservableRangeCollection<DeviceViewModel>(true);
        public HighLightedDeviceListBoxViewModel ReplaceDeviceModel { get; } = new HighLightedDeviceListBoxViewModel();

        /// <summary>
        /// Teams accept drops during a game too, where the device joins the running game, but not
        /// while a game is starting.
        /// </summary>
        public DropValidationCallback TeamDropValidation => items => !_isStarting;
        /// <summary>
        /// Devices go back to the unallocated list only between games.
        /// </summary>
        public DropValidationCallback UnallocatedDropValidation => items => IsGameFinished && !_isStarting;

        public GameStatisticViewModel GameStatistic
        {
            get => _gameStatistic;
            private set => SetField(ref _gameStatistic, value);
        }

        public int GameDurationMinutes { get => _gameDurationMinutes; set => SetField(ref _gameDurationMinutes, Math.Max(1, value)); }
        public int GameDelaySeconds { get => _gameDelaySeconds; set => SetField(ref _gameDelaySeconds, Math.Max(0, value)); }
        public string TournamentName => _tournament?.TournamentName;

        public bool IsReplacing
        {
            get => _isReplacing;
            private set => SetField(ref _isReplacing, value);
        }

        public int RoundNumber { get => _roundNumber; private set => SetField(ref _roundNumber, value); }
        public int LeftTeamWinsCount { get => _leftTeamWinsCount; private set => SetField(ref _leftTeamWinsCount, value); }
        public int RightTeamWinsCount { get => _rightTeamWinsCount; private set => SetField(ref _rightTeamWinsCount, value); }

        public GameStateType GameState
        {
            get => _gameState;
            // Also notifies IsGameFinished and IsGameStarted, which are derived from GameState.
            private set => SetField(ref _gameState, value, nameof(GameState), nameof(IsGameFinished), nameof(IsGameStarted));
        }

        /// <summary>
        /// Any state other than Started counts as finished.
        /// </summary>
        public bool IsGameFinished => GameState != GameStateType.Started;
        public bool IsGameStarted => !IsGameFinished;
        public TimeSpan GameDuration { get => _gameDuration; private set => SetField(ref _gameDuration, value); }
        public TimeSpan InitialGameDuration => _initialGameDuration;
        public bool HasDevicesUnderControl => AllocatedDevices.Any(d => d.IsUnderServerControl);

        /// <summary>
        /// Team members followed by field devices, materialized into a new list on each read.
        /// Callers get a snapshot, not a live view.
        /// </summary>
        private IEnumerable<DeviceViewModel> AllocatedDevices => Teams.SelectMany(t => t.DeviceList).Concat(FieldDevices).ToList();

        #endregion

        #region Navigation

        public override async void Navigated(INavigationArguments navigationArguments)
        {
            // Subscribes on each arrival. NavigatedFrom unsubscribes, so the handlers are attached
            // once per visit.
            _service.DeviceRegistered += OnServerDeviceRegistered;
            _service.DeviceRemoved += OnServerDeviceRemoved;
            // Arguments of another type give null, which keeps the current scenario.
            var scenario = (navigationArguments as LobbyNavigationArguments)?.Scenario;
            // The scenario held is taken again when it was saved after the lobby set it, once the editor's save
            // (started as the editor was left) has ended; an unedited scenario with the same Id keeps its teams.
            await ScenarioItemViewModel.Saving;
            // A scenario is replaced only between games. The `||` asks the service about a later
            // save only when the Id is the same; otherwise the teams and their devices stay as
            // they are.
            if (scenario != null && IsGameFinished && (scenario.Id != _scenario?.Id || await _service.CheckScenarioUpdated(scenario.Id, _scenarioSetAt)))
            {
                SetScenario(scenario);
            }
            // Picks up devices connected while the lobby was not shown. Devices already known are
            // skipped in OnServerDeviceRegistered.
            RefreshDevices();
        }

        public override void NavigatedFrom()
        {
            _service.DeviceRegistered -= OnServerDeviceRegistered;
            _service.DeviceRemoved -= OnServerDeviceRemoved;
        }

        private void SetScenario(ScenarioItemViewModel scenario)
        {
            // Releases the devices before the teams are replaced, so none stays bound to a team
            // that no longer exists.
            ReturnAllDevices();
            _scenario = scenario;
            _scenarioSetAt = DateTime.UtcNow;
            _finishConditionController = new GameFinishConditionController(scenario);
            // One team per colour in enum order, clamped to between 1 and 6 teams: a TeamsCount of
            // 0 gives one team, and 8 gives six.
            var colors = Enum.GetValues<TeamValue>().Take(Math.Clamp(scenario.TeamsCount, 1, 6)).ToList();
            var teams = colors.Select((color, i) => new TeamViewModel(color, scenario, i + 1, i, this, OnTeamColorChanged, OnTeamAvatarChanged, null)).ToList();
            foreach (var team in teams)
            {
                // The foreach variable is captured per iteration, so each handler reports its own
                // team. The colour argument goes unused.
                team.DeviceCollectionChanged += (color, e) => OnTeamDevicesChanged(team, e);
            }
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                Teams.ReplaceRange(teams);
                // Pairs the teams by index: 0 with 1, 2 with 3, 4 with 5. For the i-th even team
                // the partner is teams[i*2+1], so three teams give (0,1) and (2,null).
                TeamPairs.ReplaceRange(teams.Where((t, i) => i % 2 == 0).Select((t, i) => new TeamPairViewModel(t, teams.ElementAtOrDefault(i * 2 + 1))));
            });
            // A new scenario starts its round count and wins from scratch.
            RoundNumber = 1;
            LeftTeamWinsCount = 0;
            RightTeamWinsCount = 0;
            OnPropertyChanged(nameof(Scenario));
        }

        #endregion

        #region Devices

        private async void RefreshDevices()
        {
            // Only devices that are also IDevice are passed on. Each one takes the same path as a
            // newly registered device, which skips any already known.
            var devices = (await _service.GetConnectedAlphaDevices()).OfType<IDevice>().ToList();
            foreach (var device in devices)
            {
                OnServerDeviceRegistered(device);
            }
        }

        private void OnServerDeviceRegistered(IDeviceContract device)
        {
            // Bluetooth devices and devices that cannot play are not shown in the lobby.
            if (device.ConnectionType == DeviceConnectionType.Bluetooth || !(device is IPlayableDeviceContract))
            {
                return;
            }

            lock (_devicesLock)
            {
                // Matched by MAC address across unallocated and allocated devices. A device that
                // registers again keeps its existing view model and place.
                if (UnallocatedDevices.Concat(AllocatedDevices).Any(d => d.DeviceUniqueId.Equals(device.MacAddress)))
                {
                    return;
                }

                var model = new DeviceViewModel(device, ParametersSourceType.Network, _service, _navigationController, this, null, StartReplaceDevice);
                // Field settings can be edited only between games.
                model.EditFieldDeviceCommand = new RelayCommand(o => Task.Run(() => EditFieldDevice(model)), o => IsGameFinished);
                // The collection is bound to the view, so it is changed on the UI thread.
                SyncNotifyExtension.InvokeInUIThread(() => UnallocatedDevices.Add(model));
            }
        }

        private void OnServerDeviceRemoved(IDeviceContract device)
        {
            lock (_devicesLock)
            {
                // Only an unallocated device leaves the lobby. A device in a team or on the field
                // stays there.
                var model = UnallocatedDevices.FirstOrDefault(d => d.DeviceUniqueId.Equals(device.MacAddress));
                if (model != null)
                {
                    SyncNotifyExtension.InvokeInUIThread(() => UnallocatedDevices.Remove(model));
                }
            }
        }

        private void OnTeamDevicesChanged(TeamViewModel team, NotifyCollectionChangedEventArgs e)
        {
            // ReplaceDevice causes a Replace after it has already set the new device's preset and
            // released the old one. Handling the event would repeat both.
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                return;
            }
            var added = e.NewItems?.Cast<DeviceViewModel>().ToList() ?? new List<DeviceViewModel>();
            var removed = e.OldItems?.Cast<DeviceViewModel>().ToList() ?? new List<DeviceViewModel>();
            // Presets go to the devices one at a time, each awaiting the service, so this runs off
            // the calling thread.
            Task.Run(async () =>
            {
                foreach (var device in added)
                {
                    await AllocateDevice(device, team.TeamColor);
                }
                // A removed device is released only if it is no longer in any team or on the
                // field. A device moved between teams keeps its new allocation.
                ReleaseDevices(removed.Where(d => !AllocatedDevices.Contains(d)));
            });
        }

        private void OnFieldDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var added = e.NewItems?.Cast<DeviceViewModel>().ToList() ?? new List<DeviceViewModel>();
            var removed = e.OldItems?.Cast<DeviceViewModel>().ToList() ?? new List<DeviceViewModel>();
            Task.Run(() =>
            {
                // Each device dropped on the field opens its settings dialog, one after another on
                // this pool thread.
                added.ForEach(EditFieldDevice);
                ReleaseDevices(removed.Where(d => !AllocatedDevices.Contains(d)));
            });
        }

        private async Task AllocateDevice(DeviceViewModel device, TeamValue teamColor)
        {
            // SettingsModel chooses where the player number comes from: the device's own setting,
            // or PlayerIdProvider keyed by the device id.
            device.SetPlayerId(SettingsModel.Instance.PlayerIdFromSettings ? device.GetLocalPlayerId() : PlayerIdProvider.Instance.GetPlayerId(device.DeviceUniqueId));
            device.SetPlayerNickName();
            var result = await device.SetGamePreset(_scenario, teamColor);
            if (!result.Ok)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
            }
            // In a running game, a device whose preset succeeded also joins the game on the
            // service and in the live statistics.
            if (IsGameStarted && result.Ok)
            {
                await _service.AddDeviceToGame(new[] { device.DeviceUniqueId });
                GameStatistic?.AddDevice(device, teamColor);
            }
        }

        private void ReleaseDevices(IEnumerable<DeviceViewModel> devices)
        {
            foreach (var device in devices.ToList())
            {
                device.ClearTournamentBindings();
                device.UnsetTeam(true);
            }
        }

        /// <summary>
        /// Releases every device of the teams and the field and puts it back among the unallocated
        /// ones.
        /// </summary>
        private void ReturnAllDevices()
        {
            // A copy taken before the lists are cleared in the UI-thread step below.
            var devices = AllocatedDevices.ToList();
            ReleaseDevices(devices);
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                foreach (var team in Teams)
                {
                    team.SelectedTeam = null;
                    team.DeviceList.Clear();
                }
                FieldDevices.Clear();
                // Skips devices that are already unallocated, so none appears twice.
                UnallocatedDevices.AddRange(devices.Where(d => !UnallocatedDevices.Contains(d)));
            });
        }

        private void EditFieldDevice(DeviceViewModel device)
        {
            // The dialog is offered the colours of the current teams.
            var viewModel = new FieldDeviceViewModel(device, _service, Teams.Select(t => t.TeamColor), _finishConditionController);
            ModalController.Instance.ShowAddFieldDeviceDialog(viewModel);
        }

        private async Task EditPlayer(DeviceViewModel device)
        {
            var viewModel = new PlayerClippedViewModel(_service, device.ToPlayerAssignedDevice());
            // Null when cancelled. Only a confirmed edit updates the player on the service,
            // stamped with the current UTC time.
            var result = ModalController.Instance.ShowPlayerEditClippedDialog(_service, viewModel);
            if (result != null)
            {
                await _service.PlayerUpdate(device.DeviceUniqueId, result.PlayerDbId, result.Name, result.NickName, result.PhoneNumber, result.ImagePath, DateTime.UtcNow);
            }
        }

        private void SelectRole(DeviceViewModel device)
        {
            Task.Run(() =>
            {
                var result = ModalController.Instance.ShowPlayerRoleSelectDialog(new PlayerRoleSelectViewModel(device.ScenarioRoles, device.PlayerImagePath));
                // The role changes only on a confirmed dialog with a role chosen.
                if (result?.DialogResult == true && result.SelectedRole != null)
                {
                    device.Role = result.SelectedRole;
                }
            });
        }

        private async Task SelectTournament()
        {
            var pair = ModalController.Instance.ShowSelectTournamentAndCategoryDialog(_service);
            // A cancelled choice leaves the tournament and the team cards unchanged.
            if (pair == null)
            {
                return;
            }

            _tournament = pair.Tournament;
            // Keeps only the cards of the chosen tournament and category. A card with no
            // tournament or no category never matches, because null is never equal to an Id.
            var teamCards = (await _service.GetTeamCards())
                .Where(c => c.Tournament?.Id == pair.Tournament.Id && c.Category?.Id == pair.Category.Id).ToList();
            foreach (var team in Teams)
            {
                team.UpdateTeamCards(teamCards);
            }
            // One entry per distinct team id, since a team can appear on several cards. The first
            // card's team stands for the group.
            TournamentTeams = teamCards.Select(c => c.Team).GroupBy(t => t.Id).Select(g => new TournamentTeamViewModel(g.First())).ToList();
            OnPropertyChanged(nameof(TournamentName));
        }

        private List<TournamentTeamViewModel> _tournamentTeams = new List<TournamentTeamViewModel>();
        public List<TournamentTeamViewModel> TournamentTeams
        {
            get => _tournamentTeams;
            private set => SetField(ref _tournamentTeams, value);
        }

        private void StartReplaceDevice(DeviceViewModel device)
        {
            ReplaceDeviceModel.SourceDevice = device;
            ReplaceDeviceModel.SelectedDeviceViewModel = null;
            // When a device is picked, the callback reads the picker's selection. Its argument is
            // the device being replaced.
            ReplaceDeviceModel.DeviceSelected = old => Task.Run(() => ReplaceDevice(old, ReplaceDeviceModel.SelectedDeviceViewModel));
            IsReplacing = true;
        }

        private async Task ReplaceDevice(DeviceViewModel oldDevice, DeviceViewModel newDevice)
        {
            IsReplacing = false;
            // Looks up the team holding the old device. A field device, or a device no longer in
            // any team, ends the replacement with no change.
            var team = Teams.FirstOrDefault(t => t.DeviceList.Contains(oldDevice));
            if (newDevice == null || team == null)
            {
                return;
            }

            // The new device takes over the player number and role before its preset is sent. The
            // service swaps the devices only after the preset succeeds.
            newDevice.SetPlayerId(oldDevice.PlayerId);
            var result = await newDevice.SetGamePreset(_scenario, team.TeamColor, oldDevice.Role);
            if (result.Ok)
                result = await _service.ReplaceDevice(oldDevice.DeviceUniqueId, newDevice.DeviceUniqueId);
            if (!result.Ok)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
                return;
            }

            // After success, the player id and the live statistics move to the new device. The old
            // device is then released and returned to the unallocated list.
            PlayerIdProvider.Instance.ReassignPlayerId(oldDevice.DeviceUniqueId, newDevice.DeviceUniqueId);
            GameStatistic?.ReplaceDevice(oldDevice.DeviceUniqueId, newDevice);
            ReleaseDevices(new[] { oldDevice });
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                UnallocatedDevices.Remove(newDevice);
                UnallocatedDevices.Add(oldDevice);
                // Setting by index raises a Replace, which OnTeamDevicesChanged ignores, so the
                // swap is not handled as a new drop.
                team.DeviceList[team.DeviceList.IndexOf(oldDevice)] = newDevice;
            });
        }

        #endregion

        #region Teams

        private void OnTeamColorChanged(TeamViewModel team, TeamValue oldColor, TeamValue newColor)
        {
            // Keeps team colours unique: the team that already had the new colour takes the old
            // one, so the two swap.
            Teams.FirstOrDefault(t => t != team && t.TeamColor == newColor)?.SetTeamColor(oldColor, true);
        }

        private void OnTeamAvatarChanged(TeamViewModel team, int oldIndex, int newIndex)
        {
            // The same swap for avatars: the team holding the new index receives the old one.
            var other = Teams.FirstOrDefault(t => t != team && t.TeamAvatarIndex == newIndex);
            if (other != null)
            {
                other.TeamAvatarIndex = oldIndex;
            }
        }

        private async Task EditSessionGameData()
        {
            var result = ModalController.Instance.ShowEditSessionGameDataDialog(new EditSessionGameDataViewModel(RoundNumber, LeftTeamWinsCount, RightTeamWinsCount));
            // Values are written back only when the dialog is confirmed.
            if (result?.DialogResult == true)
            {
                RoundNumber = result.RoundNumber;
                LeftTeamWinsCount = result.LeftTeamWinsCount;
                RightTeamWinsCount = result.RightTeamWinsCount;
            }
        }

        #endregion

        #region Game

        public void StartStopGame()
        {
            // A stop runs on the calling thread. A start goes to the pool because it shows dialogs
            // and awaits the service.
            if (IsGameStarted)
            {
                StopGame();
            }
            else if (!_isStarting && _scenario != null)
            {
                Task.Run(StartGame);
            }
        }

        private async Task StartGame()
        {
            _isStarting = true;
            ModalController.Instance.ShowLoadingIndicator();
            try
            {
                // Waits for the previous game's finishing, so its statistics are stored before the
                // next start.
                await _finishTask;
                // Only teams with devices play. Empty teams are left out of the mask and the team
                // parameters.
                var teams = Teams.Where(t => t.HasDevices).ToList();
                if (teams.Count == 0)
                {
                    ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "NoDevicesInTeams");
                    return;
                }

                var duration = TimeSpan.FromMinutes(GameDurationMinutes);
                var delay = TimeSpan.FromSeconds(GameDelaySeconds);
                var devices = TeamPairs.SelectMany(p => p.GetDeviceStartGameParameters())
                    .Concat(FieldDevices.Select(x => new DeviceStartGameParameter(x.DeviceUniqueId, x.PlayerId, x.TeamColor, x.Role, x.DeviceType, x.PlayerNickName)))
                    .ToArray();
                // Bit mask of the playing colours, with bit n for colour value n. Teams with
                // colour values 0 and 2 give 1|4 = 5.
                var teamMask = teams.Aggregate(TeamMask.None, (mask, t) => mask | (TeamMask)(1 << (int)t.TeamColor));
                var parameters = new StartGameParameters(teamMask, duration, delay, _scenario, devices,
                    teams.Select(t => new TeamStartGameParameter(t.TeamColor, t.Name)).ToArray());
                // Checked against the full parameters before any sound is loaded or any device is
                // started.
                if (!_scenario.ValidateScenarioRequirements(parameters))
                {
                    ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "ScenarioRequirementsNotMet");
                    return;
                }

                var soundSettings = await _service.GetGeneralSoundSettings();
                // Keeps the sounds that have no scenario or belong to this scenario.
                var sounds = (await _service.GetEnvironmentSoundsAll()).Where(x => x.ScenarioId == null || x.ScenarioId == _scenario.Id).ToList();
                var preload = await _soundController.PreloadPlayer(soundSettings, sounds, _scenario.ShuffleSounds, _scenario, _finishConditionController, delay, duration);
                if (!preload.anyEvent)
                {
                    // When the preload reports no event, its delayBeforeStart replaces the chosen
                    // delay, both for the devices and for the local countdown below.
                    parameters.GameDelay = delay = preload.delayBeforeStart;
                }

                var result = await _service.StartGame(parameters);
                // A result that is not a GameStartResult also counts as a failure, and its message
                // is shown.
                if (!(result is GameStartResult startResult) || !result.Ok)
                {
                    ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
                    return;
                }

                // The finish conditions count from zero for this game.
                _finishConditionController.Reset();
                // Takes the session from the start result, or fetches it from the service when the
                // result came without one.
                var session = startResult.Session ?? await _service.GetCurrentGameSessionStatistic();
                GameStatistic = new GameStatisticViewModel(startResult.EventHub, this, teams, FieldDevices.ToList(), session, _finishConditionController, _tournament, _soundController);
                _initialGameDuration = duration;
                GameDuration = duration;
                // Counting starts after the delay: with a 10 s delay, the timer shows the full
                // duration for the first 10 seconds.
                _gameStartTime = DateTime.Now + delay;
                GameState = GameStateType.Started;
                _navigationController.ScreenStreamViewModel.GameStatisticViewModel = GameStatistic;
                _navigationController.ScreenStreamViewModel.GameState = GameState;
                _soundController.PlayStartGameSound(delay, this, GameStatistic);
                // Started last, so the first tick finds every value of the game set.
                _gameTimer.Start();
            }
            finally
            {
                // Runs on every exit, including the early returns for no devices, unmet
                // requirements or a failed start.
                _isStarting = false;
                ModalController.Instance.HideLoadingIndicator();
                // The commands' CanExecute reads _isStarting and GameState. Requerying lets the
                // buttons follow the changes.
                SyncNotifyExtension.InvokeInUIThread(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
            }
        }

        private void OnGameTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var elapsed = DateTime.Now - _gameStartTime;
            // During the delay the full duration shows; after it, the remainder. With 15 minutes
            // and 3 minutes past the start, 12:00 is left.
            GameDuration = elapsed < TimeSpan.Zero ? _initialGameDuration : _initialGameDuration - elapsed;
            if (GameDuration <= TimeSpan.Zero)
            {
                GameDuration = TimeSpan.Zero;
                // Clamped so the display never goes negative, then the game stops from the timer
                // thread.
                StopGame();
            }
        }

        public void StopGame()
        {
            // Once the state is Finished, any further call, from the timer, the button or the app
            // closing, does nothing.
            if (IsGameFinished)
            {
                return;
            }

            _gameTimer.Stop();
            // The state turns Finished at once, so the UI and the screen stream switch now.
            // Stopping the devices and storing the statistics continue in _finishTask.
            GameState = GameStateType.Finished;
            _navigationController.ScreenStreamViewModel.GameState = GameState;
            _finishTask = Task.Run(FinishGame);
            SyncNotifyExtension.InvokeInUIThread(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
        }

        /// <summary>
        /// Stops the devices, waits until each has handed in its statistics (or the timeout passes),
        /// ends the statistics reading and stores the game.
        /// </summary>
        private async Task FinishGame()
        {
            await _service.StopGame();
            var statistic = GameStatistic;
            var waitUntil = DateTime.Now + StatisticReadingTimeout;
            // Polls every 500 ms while any listed device's reading is still InProgress, for at
            // most 15 seconds.
            while (DateTime.Now < waitUntil && statistic.TeamsStatisticList.SelectMany(t => t.TeamsStatisticList)
                       .Any(d => d.StatisticStatus == DeviceStatisticReadingStatus.InProgress))
            {
                await Task.Delay(500);
            }
            await _service.StopReadGameStatistic();
            statistic.SetEndGame();
            _soundController.PlayEndGameSound(false);
            var result = await _service.AddGameStatistic(statistic);
            if (!result.Ok)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
            }
            // In CS-like scenarios the win goes to the left count when the leader's colour is the
            // first team's, otherwise to the right count. A game with no leader counts for
            // neither.
            if (_scenario.IsCsLikeScenario && statistic.LeaderTeam != null)
            {
                if (statistic.LeaderTeam.Color == Teams.FirstOrDefault()?.TeamColor)
                {
                    LeftTeamWinsCount++;
                }
                else
                {
                    RightTeamWinsCount++;
                }
            }
            // The round advances after every finished game, CS-like or not.
            RoundNumber++;
            // Raised for the same object, so bindings read the statistic once it is finished.
            OnPropertyChanged(nameof(GameStatistic));
        }

        /// <summary>
        /// Lets the app wait for the pending finish when it closes. It is already completed when no
        /// game has finished.
        /// </summary>
        public Task FinishGameExternal() => _finishTask;

        /// <summary>Shows the game as <see cref="FinishGame"/> stored it, with its stored ids; the live game when it wasn't stored.</summary>
        private async Task ShowResults()
        {
            // Captured before waiting, so a game started in the meantime does not change which
            // game is compared.
            var game = GameStatistic;
            await _finishTask;
            var stored = await _service.GetLastGameStatistic();
            SyncNotifyExtension.InvokeInUIThread(() => _navigationController.NavigateGameStatsResults(
                new GameStatsResultsNavigationArguments(stored?.GameId == game.GameId ? new GameStatisticViewModel(stored, null) : game)));
        }

        public void FinishGameSession()
        {
            _soundController.StopAll();
            // Players are reset before they are released and returned to the unallocated list.
            foreach (var device in AllocatedDevices)
            {
                device.ResetPlayer();
            }
            ReturnAllDevices();
            _navigationController.CloseScreenStreamWindow();
            GameStatistic = null;
            // The next session starts again from round 1 with no wins.
            RoundNumber = 1;
            LeftTeamWinsCount = 0;
            RightTeamWinsCount = 0;
        }

        /// <summary>
        /// True when no devices are allocated, because All over an empty sequence is true.
        /// </summary>
        public bool CheckAllDevicesStoppedAndReleased() =>
            AllocatedDevices.All(d => !d.IsUnderServerControl && d.DeviceState != DeviceStateEnum.Game);

        /// <summary>
        /// Copies the values as they are now. Later changes in the lobby do not alter the returned
        /// state.
        /// </summary>
        public IGameStateProvider ToFrozenState() =>
            new GameStateFrozenState(GameState, GameDuration, InitialGameDuration, IsGameFinished, HasDevicesUnderControl);

        private async void ShowScreenStream(DynamicScreenType screenType)
        {
            // The session info is fetched first. The window then opens with it and with the
            // current statistic and state.
            var sessionInfo = await _service.GetCurrentGameSessionInfo();
            SyncNotifyExtension.InvokeInUIThread(() => _navigationController.ShowScreenStreamWindow(screenType, GameStatistic, GameState, sessionInfo));
        }

        #endregion
    }
}
