/*
 * Presents the statistics of one game, either live or loaded from a stored record, for data
 * binding. The live constructor copies the scenario settings and calls FillTeams, which builds
 * team and device view models plus two address-keyed dictionaries. It then subscribes to the event
 * hub. Each notification plays a sound check and routes device updates to field-device or team
 * statistics. It also refreshes the progress bars and kill leader, shows banners, appends feed
 * items and asks the finish controller whether to stop the game. SetEndGame runs after play to
 * award end-of-game achievements, settle the result and mark the winner. The historical
 * constructor fills the team list lazily from the stored record.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using ObreFen.WPF.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ObreFen.WPF
{
	/// <summary>
	/// Representing current or historical game stats
	/// </summary>
	public class GameStatisticViewModel : BaseViewModel
														  , IGameStatisticDataContract
														  , IGameStatisticDataShortContract
														  , IDbDataContract
	{
		#region Constructors and functions
		/// <summary>
		/// Recomputed on every read from TeamsStatistic. Enumerable.Max throws
		/// InvalidOperationException when there are no teams.
		/// </summary>
		int _maxTeamRatePoints { get { return TeamsStatistic.Max(x => x.RatePoints); } }

		/// <summary>
		/// Maps each team player's hardware address to its statistics object. FillTeams and
		/// AddDevice fill it, and RemoveDevice and ReplaceDevice keep it in step. GetAlivePlayers
		/// reads it, so field devices never appear here.
		/// </summary>
		Dictionary<PhysicalAddress, DeviceGameStatisticViewModel> _devicesNamesByDeviceId = new Dictionary<PhysicalAddress, DeviceGameStatisticViewModel>();
		/// <summary>
		/// Maps field device addresses to their statistics. Whether an address is a key here
		/// decides which branch ProcessDeviceUpdate takes.
		/// </summary>
		Dictionary<PhysicalAddress, FieldDeviceGameStatisticViewModel> _fieldDevicesByDeviceId = new Dictionary<PhysicalAddress, FieldDeviceGameStatisticViewModel>();

		/// <summary>
		/// After the end-of-game pass, a player holding at least this many achievements also
		/// receives Pull.
		/// </summary>
		const int PULL_ACHIEVEMENTS_COUNT = 10;

		/// <summary>
		/// Set only by the historical constructor. Its being non-null is what makes IsHistorical
		/// true and switches several getters to stored values.
		/// </summary>
		readonly IGameStatisticDataContract _historicalGameStatistic;
		readonly IGameEventHub _gameEventHub;
		readonly IGameStateController _gameStateController;
		/// <summary>
		/// Points per event type, read by the *Points properties through PointsFor. Live games use
		/// the scenario's own map, and historical games get one rebuilt from stored values.
		/// </summary>
		readonly Dictionary<GameEventType, int> _eventPoints;
		readonly IGameScenarioDetailsData _scenarioDetails;
		readonly ITournamentDataContract _tournament;

		readonly GameFinishConditionController _finishConditionController;
		readonly EnvironmentSoundController _soundController;

		readonly DeviceEventFeedProcessor _feedProcessor;

		/// <summary>
		/// Team colors in the order the teams were given to FillTeams. Every field device view
		/// model receives this array.
		/// </summary>
		TeamValue[] _teamColors;

		/// <summary> Current game STARTUP constructor</summary>
		public GameStatisticViewModel(
			IGameEventHub gameEventHub
			, IGameStateController gameStateController
			, IEnumerable<TeamViewModel> teams, IEnumerable<DeviceViewModel> fieldDevices
			, IGameSessionStatisticDataContract currentGameSession
			, GameFinishConditionController finishConditionController
			, ITournamentDataContract tournament
			, EnvironmentSoundController soundController
			)
		{
			_gameEventHub = gameEventHub;
			_gameStateController = gameStateController;
			// From here on, every notification raised by the hub runs OnGameEventNotification on
			// this instance.
			_gameEventHub.EventNotification += OnGameEventNotification;

			_tournament = tournament;
			_finishConditionController = finishConditionController;
			_soundController = soundController;
			_feedProcessor = new DeviceEventFeedProcessor();

			// A null tournament leaves TournamentName null, so IsTournament reports false.
			TournamentName = _tournament?.TournamentName;

			// starting game
			_scenarioDetails = _gameEventHub.ScenarioDetails;
			_eventPoints = _scenarioDetails.EventsPoints;

			GameId = _gameEventHub.GameId;
			// Fallback for GameDuration, used only while GameFinishTime is still null.
			_gameDuration = _gameEventHub.Duration;
			GameStartTime = _gameEventHub.StartTime;
			GameFinishCondition = _scenarioDetails.GameFinishCondition;

			ScenarioName = _scenarioDetails.ScenarioName;
			ScenarioTypeName = _scenarioDetails.ScenarioTypeName;

			VampireMode = _scenarioDetails.VampireMode;
			FriendlyFireMode = _scenarioDetails.FriendlyFireMode;
			IRSensorMode = _scenarioDetails.IRSensorMode;
			BackgroundBrightness = _scenarioDetails.BackgroundBrightness;
			DamageGlowColor = _scenarioDetails.DamageGlowColor;
			RestoreCatridgesOnRespawn = _scenarioDetails.RestoreCatridgesOnRespawn;

			IsCustomScenario = _scenarioDetails.IsCustomScenario;
			// Provisional value: FillTeams recomputes it from the list it builds.
			HasFieldDevices = fieldDevices.Any();

			// A live game is never offline. Offline games show "-" in the time and duration
			// display strings.
			IsOffline = false;

			GameSession = currentGameSession;
			GameSessionViewModel = new GameSessionStatisticViewModel(currentGameSession, 1);

			// Runs after the hub, points map and finish controller are stored. The team list
			// getter does not load historical data here, because IsHistorical is false on this
			// path.
			FillTeams(teams, fieldDevices);
		}

		/// <summary> Historical game STARTUP constructor</summary>
		public GameStatisticViewModel(IGameStatisticDataContract gameStatistic, GameSessionStatisticViewModel gameSessionStatisticViewModel = null)
		{
			_historicalGameStatistic = gameStatistic;

			// Rebuilt from the stored per-event points so that HitPoints, FragPoints and the rest
			// read the same way for both kinds of game.
			_eventPoints = new Dictionary<GameEventType, int>
			{
				{ GameEventType.Death, gameStatistic.DeathPoints },
				{ GameEventType.DeviceCapturing, gameStatistic.DeviceCapturingPoints },
				{ GameEventType.Frag, gameStatistic.FragPoints },
				{ GameEventType.Hit, gameStatistic.HitPoints },
				{ GameEventType.KillTeammate, gameStatistic.KillTeammatePoints },
				{ GameEventType.Revival, gameStatistic.RevivePoints },
				{ GameEventType.FlagSet, gameStatistic.FlagSetPoints },
				{ GameEventType.DeviceDestroying, gameStatistic.DeviceDestroyPoints },
				{ GameEventType.DeviceKeeping, gameStatistic.DeviceKeepingPoints },
				{ GameEventType.DeviceExplosion, gameStatistic.DeviceExplosionPoints }
			};

			// Only stored games carry a database Id. A live game keeps 0.
			Id = gameStatistic.Id;
			GameId = gameStatistic.GameId;
			IsOffline = gameStatistic.IsOffline;
			_gameDuration = gameStatistic.GameDuration;
			// Stored times are converted to local time. Live times from the hub are used as they
			// are.
			GameStartTime = gameStatistic.GameStartTime.ToLocalTime();
			// A null stored finish time stays null, because _gameEventHub is unset on this path
			// and GameFinishTime has nothing else to fall back to.
			_gameFinishTime = gameStatistic.GameFinishTime?.ToLocalTime();

			ScenarioName = gameStatistic.ScenarioName;
			ScenarioTypeName = gameStatistic.ScenarioTypeName;

			VampireMode = gameStatistic.VampireMode;
			FriendlyFireMode = gameStatistic.FriendlyFireMode;
			IRSensorMode = gameStatistic.IRSensorMode;
			BackgroundBrightness = gameStatistic.BackgroundBrightness;
			DamageGlowColor = gameStatistic.DamageGlowColor;
			RestoreCatridgesOnRespawn = gameStatistic.RestoreCatridgesOnRespawn;

			IsCustomScenario = gameStatistic.IsCustomScenario;
			HasFieldDevices = gameStatistic.HasFieldDevices;
			LastGameServerExportTime = gameStatistic.LastGameServerExportTime;

			// Taken from the record rather than counted from teams, so TeamsCount is correct
			// before the team list is loaded.
			TeamsCount = gameStatistic.TeamsCount;
			TeamsColors = gameStatistic.TeamsColors;
			TournamentName = gameStatistic.TournamentName;
			// Reading LeaderTeamColor calls GetLeaderTeam, which reads TeamsStatisticList. Because
			// _historicalGameStatistic is already set, this loads the stored teams here. The
			// result carries the stored leader's color, or White if no team matches.
			FinishGameResult = FinishGameResult.Finished("", LeaderTeamColor);

			// A supplied session view model takes precedence over the session stored in the
			// record, both for GameSession and GameSessionViewModel.
			GameSession = gameSessionStatisticViewModel ?? gameStatistic.GameSession;
			GameSessionViewModel = gameSessionStatisticViewModel == null
				? new GameSessionStatisticViewModel(gameStatistic.GameSession, 1) : gameSessionStatisticViewModel;
		}

		#region Public properties
		/// <summary>
		/// Not cached: each read runs GetLeaderTeam again against the current result and scores.
		/// </summary>
		public TeamStatisticViewModel LeaderTeam { get { return GetLeaderTeam(); } }
		public TeamValue LeaderTeamColor { get { return LeaderTeam?.Color ?? TeamValue.White; } }
		public DeviceGameStatisticViewModel LeaderPlayer
		{
			get
			{
				// Chooses the winning device across all teams. It reads the backing list directly,
				// so it does not start the historical lazy load by itself.
				return TeamWinnerCalculator.FindWinner(_teamsStatisticList.SelectMany(x => x.DevicesStatistic).ToList());
			}
		}

		public bool IsOneTeamGame { get { return TeamsCount == 1; } }

		#region IGameStatisticDataContract members
		public int Id { get; private set; }
		public bool HasFieldDevices { get; private set; }
		public Guid GameId { get; private set; }
		public bool IsOffline { get; private set; }
		public bool IsOfflineOrOneTeam { get { return IsOffline || TeamsCount == 1; } }
		public bool IsHistorical { get { return _historicalGameStatistic != null; } }

		FinishGameResult _finishGameResult;
		public FinishGameResult FinishGameResult
		{
			get
			{
				return _finishGameResult;
			}
			set
			{
				// Once a result with FinishGame true is stored, later assignments are ignored. The
				// first finishing result therefore sticks, and SetEndGame cannot replace a result
				// that ended the game, even if that result has no winner. No change notification
				// is raised here.
				if (_finishGameResult != null && _finishGameResult.FinishGame)
				{
					return;
				}

				_finishGameResult = value;
			}
		}

		TimeSpan _gameDuration;
		public TimeSpan GameDuration
		{
			get
			{
				// Once the finish time is known, the duration is derived from finish minus start
				// rather than from the stored span. Ticks are truncated with TicksPerSecond as the
				// unit.
				if (GameFinishTime != null)
				{
					return (GameFinishTime.Value - GameStartTime).Truncate(TimeSpan.TicksPerSecond);
				}

				return _gameDuration;
			}
		}

		DateTime? _gameFinishTime;
		public DateTime? GameFinishTime
		{
			get
			{
				if (_gameFinishTime.HasValue)
				{
					return _gameFinishTime;
				}

				// In a live game this is the hub's end time, which is null while play continues.
				// In a historical game the hub is null, so the result is null.
				return _gameEventHub?.EndTime == null ? default(DateTime?) : _gameEventHub.EndTime.Value;
			}
		}

		public DateTime GameStartTime { get; private set; }

		public string GameStartDateDisplay { get { return GameStartTime.ToString("dd.MM.yyyy"); } }
		/// <summary>
		/// Offline games have no meaningful clock times, so a dash is shown instead.
		/// </summary>
		public string GameStartTimeDisplay { get { return IsOffline ? "-" : GameStartTime.ToString("HH:mm:ss"); } }
		public string GameFinishTimeDisplay { get { return IsOffline || GameFinishTime == null ? "-" : GameFinishTime.Value.ToString("HH:mm:ss"); } }
		public string GameDurationDisplay
		{
			get
			{
				// The same dash rule as the time displays applies: offline games, and games with
				// no finish time yet, show "-".
				if (IsOffline || GameFinishTime == null)
					return "-";

				var time = GameFinishTime.Value - GameStartTime;
				// Subtracts the millisecond component before formatting, so a span of 1:02:03.450
				// with no sub-millisecond ticks prints as 01:02:03.
				return time.Add(TimeSpan.FromMilliseconds(-(time.Milliseconds))).ToString();
			}
		}

		public bool IsTournament { get { return !string.IsNullOrEmpty(TournamentName); } }
		public string TournamentName { get; private set; }

		#region Dynamic viewmodel events and how many points per event
		/// <summary>
		/// Each of these reads its value from _eventPoints, so live and historical games answer
		/// from whichever map the constructor built.
		/// </summary>
		public int HitPoints { get { return _eventPoints.PointsFor(GameEventType.Hit); } }
		public int DeathPoints { get { return _eventPoints.PointsFor(GameEventType.Death); } }
		public int DeviceCapturingPoints { get { return _eventPoints.PointsFor(GameEventType.DeviceCapturing); } }
		public int FragPoints { get { return _eventPoints.PointsFor(GameEventType.Frag); } }
		public int KillTeammatePoints { get { return _eventPoints.PointsFor(GameEventType.KillTeammate); } }
		public int RevivePoints { get { return _eventPoints.PointsFor(GameEventType.Revival); } }
		public int FlagSetPoints { get { return _eventPoints.PointsFor(GameEventType.FlagSet); } }
		public int DeviceDestroyPoints { get { return _eventPoints.PointsFor(GameEventType.DeviceDestroying); } }
		public int DeviceKeepingPoints { get { return _eventPoints.PointsFor(GameEventType.DeviceKeeping); } }
		public int DeviceExplosionPoints { get { return _eventPoints.PointsFor(GameEventType.DeviceExplosion); } }
		#endregion Dynamic viewmodel events and how many points per event

		#region Scenario details
		public GameFinishConditionType GameFinishCondition { get; private set; }
		public bool VampireMode { get; private set; }
		public bool FriendlyFireMode { get; private set; }
		public IRSensorModeType IRSensorMode { get; private set; }
		public byte BackgroundBrightness { get; private set; }
		public DamageGlowColor DamageGlowColor { get; private set; }
		public bool RestoreCatridgesOnRespawn { get; private set; }

		public bool IsCustomScenario { get; private set; }
		public string ScenarioName { get; private set; }
		public string ScenarioTypeName { get; private set; }
		#endregion Scenario details
		public DateTime? LastGameServerExportTime { get; private set; }
		public string LastGameServerExportTimeString { get { return LastGameServerExportTime?.ToString("dd.MM.yyyy HH:mm:ss"); } }
		public bool IsExportedToGameServer { get { return LastGameServerExportTime.HasValue; } }

		/// <summary>
		/// Stored games report the saved count. Live games count the devices across all teams at
		/// the moment of the read.
		/// </summary>
		public int PlayersCount { get { return IsHistorical ? _historicalGameStatistic.PlayersCount : TeamsStatisticList.Sum(x => x.DevicesStatistic.Count()); } }
		public TeamValue[] TeamsColors { get; private set; }
		public int TeamsCount { get; private set; }
		#endregion IGameStatisticDataContract members

		#region IGameStatisticDataShortContract members
		#region TEAM 1 (index = 0)
		/// <summary>
		/// These four slots return null when fewer teams exist, for example ThirdTeamStatistic in a
		/// two-team game.
		/// </summary>
		public TeamStatisticViewModel FirstTeamStatistic { get { return GetTeamStatisticViewModel(0); } }
		#endregion TEAM 1 (index = 0)
		#region TEAM 2 (index = 1)
		public TeamStatisticViewModel SecondTeamStatistic { get { return GetTeamStatisticViewModel(1); } }
		#endregion TEAM 2 (index = 1)
		#region TEAM 3 (index = 2)
		public TeamStatisticViewModel ThirdTeamStatistic { get { return GetTeamStatisticViewModel(2); } }
		#endregion TEAM 3 (index = 2)
		#region TEAM 4 (index = 3)
		public TeamStatisticViewModel FourthTeamStatistic { get { return GetTeamStatisticViewModel(3); } }
		#endregion TEAM 4 (index = 3)
		#endregion IGameStatisticDataShortContract members

		bool _isGroupExpanded;
		public bool IsGroupExpanded
		{
			get
			{
				return _isGroupExpanded;
			}

			set
			{
				SetField(ref _isGroupExpanded, value);
			}
		}

		int _firstTeamProgressBarValue;
		public int FirstTeamProgressBarValue
		{
			get
			{
				return _firstTeamProgressBarValue;
			}

			set
			{
				// The incoming percentage is snapped to steps of 20 through TransformToChunked
				// before it is stored.
				SetField(ref _firstTeamProgressBarValue, TransformToChunked(value, 5));
			}
		}

		int _secondTeamProgressBarValue;
		public int SecondTeamProgressBarValue
		{
			get
			{
				return _secondTeamProgressBarValue;
			}

			set
			{
				SetField(ref _secondTeamProgressBarValue, TransformToChunked(value, 5));
			}
		}

		int _thirdTeamProgressBarValue;
		public int ThirdTeamProgressBarValue
		{
			get
			{
				return _thirdTeamProgressBarValue;
			}

			set
			{
				SetField(ref _thirdTeamProgressBarValue, TransformToChunked(value, 5));
			}
		}

		int _fourthTeamProgressBarValue;
		public int FourthTeamProgressBarValue
		{
			get
			{
				return _fourthTeamProgressBarValue;
			}

			set
			{
				SetField(ref _fourthTeamProgressBarValue, TransformToChunked(value, 5));
			}
		}

		string _killLeaderName;
		public string KillLeaderName
		{
			get
			{
				return _killLeaderName;
			}

			set
			{
				SetField(ref _killLeaderName, value);
			}
		}

		int _killLeaderKillsCount;
		public int KillLeaderKillsCount
		{
			get
			{
				return _killLeaderKillsCount;
			}

			set
			{
				// Also names KillLeaderPanelVisible, because that property is derived from this
				// count and must be read again by bindings.
				SetField(ref _killLeaderKillsCount, value, "KillLeaderKillsCount", "KillLeaderPanelVisible");
			}
		}

		public Visibility KillLeaderPanelVisible
		{
			get
			{
				// The panel is hidden while nobody has a frag. Hidden keeps its layout space in
				// WPF, unlike Collapsed.
				if (KillLeaderKillsCount <= 0)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		// --- Achievements ---

		bool _isAchievementVisible;
		public bool IsAchievementVisible
		{
			get { return _isAchievementVisible; }
			set { SetField(ref _isAchievementVisible, value); }
		}

		AchievementType _achievementType;
		public AchievementType AchievementType
		{
			get { return _achievementType; }
			set { SetField(ref _achievementType, value); }
		}

		System.Windows.Media.Brush _achievementColor;
		public System.Windows.Media.Brush AchievementColor
		{
			get { return _achievementColor; }
			set { SetField(ref _achievementColor, value); }
		}

		string _achievementPlayerName;
		public string AchievementPlayerName
		{
			get { return _achievementPlayerName; }
			set { SetField(ref _achievementPlayerName, value); }
		}

		/// <summary>
		/// The show duration comes from settings in seconds and is multiplied by 1000.
		/// </summary>
		VisualObjectReplacementProvider fieldDeviceReplacementProvider = new VisualObjectReplacementProvider(SettingsModel.Instance.DynamicEventsShowDurationSec * 1000);
		/// <summary>
		/// A separate provider from the field-device one, so achievement banners and field-device
		/// banners are handled independently.
		/// </summary>
		VisualObjectReplacementProvider achievementReplacementProvider = new VisualObjectReplacementProvider(SettingsModel.Instance.DynamicEventsShowDurationSec * 1000);



		// --- Field Devices ---

		bool _isFieldDeviceStateVisible;
		public bool IsFieldDeviceStateVisible
		{
			get { return _isFieldDeviceStateVisible; }
			set { SetField(ref _isFieldDeviceStateVisible, value); }
		}

		FieldDeviceState _fieldDeviceEventState;
		public FieldDeviceState FieldDeviceEventState
		{
			get { return _fieldDeviceEventState; }
			set { SetField(ref _fieldDeviceEventState, value); }
		}

		string _fieldDeviceName;
		public string FieldDeviceName
		{
			get { return _fieldDeviceName; }
			set { SetField(ref _fieldDeviceName, value); }
		}

		string _fieldDeviceEventMessage;
		public string FieldDeviceEventMessage
		{
			get { return _fieldDeviceEventMessage; }
			set { SetField(ref _fieldDeviceEventMessage, value); }
		}


		TeamValue _fieldDeviceEventTeamColor;
		public TeamValue FieldDeviceEventTeamColor
		{
			get { return _fieldDeviceEventTeamColor; }
			set { SetField(ref _fieldDeviceEventTeamColor, value); }
		}

		DeviceType _fieldDeviceType;
		public DeviceType FieldDeviceType
		{
			get { return _fieldDeviceType; }
			set { SetField(ref _fieldDeviceType, value); }
		}


		// ---------------------
		#endregion Public properties

		public IGameSessionStatisticDataContract GameSession { get; }
		public GameSessionStatisticViewModel GameSessionViewModel { get; set; }

		/// <summary>
		/// Goes through the TeamsStatisticList getter, so reading it can start the historical lazy
		/// load.
		/// </summary>
		public IEnumerable<ITeamStatisticDataContract> TeamsStatistic { get { return TeamsStatisticList; } }


		WpfObservableRangeCollection<TeamStatisticViewModel> _teamsStatisticList = new WpfObservableRangeCollection<TeamStatisticViewModel>();
		public WpfObservableRangeCollection<TeamStatisticViewModel> TeamsStatisticList
		{
			get
			{
				// FOR HISTORICAL
				if (!_teamsStatisticList.Any() && IsHistorical)
				{
					FillHistoricalTeamsData();
				}

				return _teamsStatisticList;
			}

			set
			{
				// Replacing the list also names the four team slot properties, because each of
				// them indexes into it.
				SetField(ref _teamsStatisticList, value,
					new string[] {
						"FirstTeamStatistic",
						"SecondTeamStatistic",
						"ThirdTeamStatistic",
						"FourthTeamStatistic" }
					);
			}
		}

		WpfObservableRangeCollection<FieldDeviceGameStatisticViewModel> _fieldDevicesStatisticList = new WpfObservableRangeCollection<FieldDeviceGameStatisticViewModel>();
		public WpfObservableRangeCollection<FieldDeviceGameStatisticViewModel> FieldDevicesStatisticList
		{
			get { return _fieldDevicesStatisticList; }
			private set
			{
				SetField(ref _fieldDevicesStatisticList, value);
			}
		}

		WpfObservableRangeCollection<DeviceEventFeedData> _eventsFeedList = new WpfObservableRangeCollection<DeviceEventFeedData>(true);
		public WpfObservableRangeCollection<DeviceEventFeedData> EventsFeedList
		{
			get { return _eventsFeedList; }
			private set
			{
				SetField(ref _eventsFeedList, value);
			}
		}

#region Methods
		/// <summary>
		/// Rounds a percentage to the nearest of chunkCount equal steps. With chunkCount 5 the step
		/// is 20: 47 gives 2.35, which rounds to 2 and returns 40. Math.Round on decimal rounds
		/// halves to even, so 50 (2.5) gives 40 while 70 (3.5) gives 80.
		/// </summary>
		int TransformToChunked(int value, int chunkCount)
		{
			var chunkLength = 100 / chunkCount;
			return (int)(Math.Round((decimal)value / chunkLength, 0) * chunkLength);
		}

		void FillTeams(IEnumerable<TeamViewModel> teams, IEnumerable<DeviceViewModel> fieldDevices)
		{
			// Must be filled before the field devices are built, because each one receives this
			// array.
			_teamColors = teams.Select(x => x.TeamColor).ToArray();
			// ToDictionary throws ArgumentException if two field devices share a DeviceUniqueId.
			_fieldDevicesByDeviceId = fieldDevices.ToDictionary(k => k.DeviceUniqueId, v => new FieldDeviceGameStatisticViewModel(v, _teamColors));
			_devicesNamesByDeviceId = new Dictionary<PhysicalAddress, DeviceGameStatisticViewModel>();

			foreach (var team in teams)
			{
				var newTeamData = new TeamStatisticViewModel(team.TeamColor, team.Name, team.Index, team.TeamAvatarIndex);
				// This path is live, so the getter does not load any historical teams before the
				// add.
				TeamsStatisticList.Add(newTeamData);

				foreach (var teamDevice in team.DeviceList)
				{
					var deviceModel = newTeamData.AddDevice(teamDevice);
					// Dictionary.Add throws if the same address appears in two teams or twice in
					// one team.
					_devicesNamesByDeviceId.Add(teamDevice.DeviceUniqueId, deviceModel);
				}
			}

			TeamsCount = teams.Count();
			TeamsColors = teams.Select(x => x.TeamColor).ToArray();

			// Replaces the bound collection in one step, so the UI receives the whole set at once.
			FieldDevicesStatisticList = new WpfObservableRangeCollection<FieldDeviceGameStatisticViewModel>(_fieldDevicesByDeviceId.Values);
			HasFieldDevices = FieldDevicesStatisticList.Any();
		}

		/// <summary>
		/// Adds a device that joins during play. A field device goes into the field dictionary and
		/// list. Any other device joins the team whose color matches teamColor, and is silently
		/// dropped if no team has that color. Either kind is then registered with the finish
		/// controller. A duplicate address throws from Dictionary.Add.
		/// </summary>
		public void AddDevice(DeviceViewModel device, TeamValue teamColor)
		{
			if (device.IsFieldDevice)
			{
				var vm = new FieldDeviceGameStatisticViewModel(device, _teamColors);
				_fieldDevicesByDeviceId.Add(device.DeviceUniqueId, vm);
				FieldDevicesStatisticList.Add(vm);
				HasFieldDevices = true;

				_finishConditionController.AddDevice(vm);
				return;
			}

			var teamData = TeamsStatisticList.FirstOrDefault(t => t.Color == teamColor);
			if (teamData == null)
				return;

			var deviceModel = teamData.AddDevice(device);
			_devicesNamesByDeviceId.Add(device.DeviceUniqueId, deviceModel);

			_finishConditionController.AddDevice(deviceModel);
		}

		public void RemoveDevice(DeviceViewModel device)
		{
			// Only team members are searched. For an address not held by any team, the call
			// returns without any change.
			var teamData = TeamsStatisticList.FirstOrDefault(t => t.HasDevice(device.DeviceUniqueId));
			if (teamData == null)
				return;

			teamData.RemoveDevice(device);
			_devicesNamesByDeviceId.Remove(device.DeviceUniqueId);
		}

		public DeviceGameStatisticViewModel ReplaceDevice(PhysicalAddress previousDeviceId, DeviceViewModel device)
		{
			// Keeps the existing statistics object and moves it from the old address key to the
			// new one. Returns null, with nothing changed, if no team holds previousDeviceId. Add
			// throws if the new address is already registered.
			var teamData = TeamsStatisticList.FirstOrDefault(t => t.HasDevice(previousDeviceId));

			if (teamData == null)
				return null;

			var replacedDevice = teamData.ReplaceDevice(previousDeviceId, device);

			_devicesNamesByDeviceId.Remove(previousDeviceId);
			_devicesNamesByDeviceId.Add(device.DeviceUniqueId, replacedDevice);

			return replacedDevice;
		}

		void OnGameEventNotification(IStatisticUpdateContract update)
		{
			// Runs for every notification, including non-device updates, before any statistics
			// change.
			_soundController.CheckAndPlayEnvironmentEventSound(update);

			if (update.IsDeviceUpdate)
			{
				ProcessDeviceUpdate(update);
			}
		}

		void ProcessDeviceUpdate(IStatisticUpdateContract statisticUpdate)
		{
			// Precondition: an update flagged IsDeviceUpdate implements
			// IDeviceStatisticUpdateContract, because its members are read below without a type
			// check.
			var update = statisticUpdate as IDeviceStatisticUpdateContract;

			DeviceType deviceType = DeviceType.Undefined;
			IDeviceStatisticProvider deviceStats = null;

			// Field device updates skip the progress bar, kill leader and achievement refresh that
			// team updates trigger.
			if (_fieldDevicesByDeviceId.ContainsKey(update.DeviceId))
			{
				deviceStats = SubmitFieldDeviceEvent(update);
				deviceType = deviceStats.DeviceType;
			}
			else
			{
				var teamData = _teamsStatisticList.FirstOrDefault(x => x.HasDevice(update.DeviceId));
				if (teamData != null)
				{
					deviceStats = teamData.SubmitEventUpdate(update);
					// A team that returns no statistics for the update ends processing here,
					// before the refresh and before the finish check.
					if (deviceStats == null)
						return;

					deviceType = deviceStats.DeviceType;

					// process TeamChanged dynamic, as only VM knows about device and team association
					if (update.EventType == GameEventType.TeamChanged)
					{
						teamData.RemoveDevice(update.DeviceId);
						// The destination is found by the team color the device statistics carry
						// after the update was applied. If no team has that color, the device is
						// left outside every team but stays in _devicesNamesByDeviceId.
						var newTeamData = _teamsStatisticList.FirstOrDefault(t => t.Color == deviceStats.TeamColor);
						newTeamData?.AddDevice((DeviceGameStatisticViewModel)deviceStats);
					}
				}

				// Runs even when no team holds the address. The later null check on deviceStats
				// then stops the feed and finish steps.
				UpdateAdditionalValues();
				// Achievements
				if (update.Achievements?.Count() > 0)
				{
					UpdateAchievements(update);
				}
			}

			if (deviceStats == null)
				return;
			// After a finishing result is stored, later events add no feed entries and trigger no
			// further finish checks.
			if (FinishGameResult != null && FinishGameResult.FinishGame)
				return;

			// --- feed ---
			if (_scenarioDetails.IsFeedEnabled && _feedProcessor.IsFeedCompatible(update))
			{
				var eventFeed = _feedProcessor.GetFeed(update, deviceStats);
				if (eventFeed != null)
				{
					EventsFeedList.Add(eventFeed);
				}
			}

			// ------------
			// Check finish condition
			var gameFinish = _finishConditionController.CheckGameFinish(this, update, deviceStats, deviceType);
			if (gameFinish.FinishGame)
			{
				LogManager.ServerLog.Debug($"Game {GameId} {GameStartTimeDisplay} finished by condition {gameFinish.Reason}, winner {gameFinish.WinnerTeam}");
				// The result is stored before StopGame is called, so events arriving during the
				// stop hit the early return above.
				FinishGameResult = gameFinish;
				_gameStateController?.StopGame();
			}
		}

		FieldDeviceGameStatisticViewModel SubmitFieldDeviceEvent(IDeviceStatisticUpdateContract update)
		{
			var fieldDevice = _fieldDevicesByDeviceId[update.DeviceId];
			// The state is captured before the update so it can be compared with the state after
			// it.
			var currentDeviceState = fieldDevice.FieldState;

			fieldDevice.SubmitEventUpdate(update);

			var newDeviceState = fieldDevice.FieldState;

			// show notification
			if (newDeviceState != currentDeviceState && newDeviceState != FieldDeviceState.Status_OK) // no need to show on Alert->OK and Error->Ok
			{
				ShowFieldDeviceEvent(fieldDevice, newDeviceState, update);
			}
			return fieldDevice;
		}

		void UpdateAchievements(IDeviceStatisticUpdateContract update)
		{
			// Hands the provider a visibility setter and a content action. The content is captured
			// from this update. When several achievements arrive together, Min picks the one with
			// the lowest enum value.
			achievementReplacementProvider.Add(visibility => IsAchievementVisible = visibility, () =>
			{
				AchievementPlayerName = update.PlayerName;
				AchievementColor = TeamColorConverter.ConvertToBrush(update.PlayerTeamColor, Brushes.White);
				AchievementType = update.Achievements.Min();
			});
		}


		void ShowFieldDeviceEvent(FieldDeviceGameStatisticViewModel device, FieldDeviceState deviceState, IDeviceStatisticUpdateContract update)
		{
			fieldDeviceReplacementProvider.Add(visibility => IsFieldDeviceStateVisible = visibility, () =>
			{
				FieldDeviceEventState = deviceState;
				FieldDeviceEventTeamColor = update.OpponentTeamColor;
				// The message is looked up by the key "FieldDevice." followed by the state's enum
				// name, so each state needs a matching localization entry.
				FieldDeviceEventMessage = LocalizationHelper.GetMessageByKey($"FieldDevice.{deviceState}");
				FieldDeviceName = update.PlayerName;
				FieldDeviceType = device.DeviceType;
			});
		}

		public IList<DeviceGameStatisticViewModel> GetAlivePlayers()
		{
			// Only team devices of the Complex physical type that are currently alive are
			// returned, as a new list.
			return _devicesNamesByDeviceId.Values.Where(x => x.DeviceType.IsOfPhysicalType(DeviceType.Complex) && x.IsPlayerAlive).ToList();
		}

		public IList<FieldDeviceGameStatisticViewModel> GetFieldDevices()
		{
			return _fieldDevicesByDeviceId.Values.ToList();
		}

		public TeamStatisticViewModel GetTeamStatisticViewModel(int index)
		{
			// Returns null rather than throwing when index is at or beyond the team count.
			return TeamsStatisticList.Count > index ? TeamsStatisticList[index] : null;
		}

		/// <summary>
		/// Progress bars are scaled against the top team with 0 as the floor, using integer
		/// division. With rate points 30, 60 and 45, the top is 60, giving 50, 100 and 75, which
		/// are chunked to 40, 100 and 80. When the top is 0, every bar shows 100.
		/// </summary>
		public void UpdateAdditionalValues()
		{
			if (TeamsStatisticList == null || TeamsStatisticList.Count == 0)
			{
				return;
			}

			var maxPoints = TeamsStatisticList.Max(s => s.RatePoints); 
			var minPoints = 0;
			var scale = maxPoints - minPoints;

			if (FirstTeamStatistic != null)
			{
				FirstTeamProgressBarValue = scale == 0 ? 100 : (FirstTeamStatistic.RatePoints - minPoints) * 100 / scale;
			}

			if (SecondTeamStatistic != null)
			{
				SecondTeamProgressBarValue = scale == 0 ? 100 : (SecondTeamStatistic.RatePoints - minPoints) * 100 / scale;
			}

			if (ThirdTeamStatistic != null)
			{
				ThirdTeamProgressBarValue = scale == 0 ? 100 : (ThirdTeamStatistic.RatePoints - minPoints) * 100 / scale;
			}

			if (FourthTeamStatistic != null)
			{
				FourthTeamProgressBarValue = scale == 0 ? 100 : (FourthTeamStatistic.RatePoints - minPoints) * 100 / scale;
			}

			var players = TeamsStatisticList.SelectMany(t => t.DevicesStatistic);
			// The kill leader is the player with the most frags across all teams. Nothing changes
			// when there are no players.
			if(players.Count() > 0)
			{
				var deviceStat = 	players.MaxObject(d => d.FragsCount);
				if (deviceStat != null)
				{
					KillLeaderName = deviceStat.PlayerGameNickName;
					KillLeaderKillsCount = deviceStat.FragsCount;
				}
			}
		}

		public void SetEndGame()
		{
			// Achievements are awarded first, before the result is settled and the winner is
			// marked.
			ProcessAfterGameAchievements();

			// A round-end result is requested only when none exists or it names no winner. The
			// setter still ignores it if the existing result already ended the game.
			if (FinishGameResult == null || FinishGameResult.WinnerTeam == null)
			{
				FinishGameResult = _finishConditionController.GetFinishResultByRoundEnd(this);
			}

			if (LeaderTeam != null)
			{
				// LeaderTeam is evaluated twice here. Both reads resolve through GetLeaderTeam
				// against the result just settled.
				LeaderTeam.IsWinner = true;
			}
		}

		void FillHistoricalTeamsData()
		{
			foreach (var teamStatistic in _historicalGameStatistic.TeamsStatistic)
			{
				// Each stored team is wrapped in a new view model and added to the backing list
				// directly, not through the property, so no replacement notification is raised.
				var teamDataContract = new TeamStatisticViewModel(teamStatistic);
				_teamsStatisticList.Add(teamDataContract);
			}
		}

		TeamStatisticViewModel GetLeaderTeam()
		{
			// Leader resolution order: a stored game uses the saved leader color, a live game uses
			// the winner named in the finish result, and otherwise the team calculator decides
			// from the current scores.
			if (IsHistorical)
			{
				return TeamsStatisticList.FirstOrDefault(x => x.Color == _historicalGameStatistic.LeaderTeamColor);
			}
			if (FinishGameResult != null && FinishGameResult.WinnerTeam != null)
			{
				return _teamsStatisticList.FirstOrDefault(x => x.Color == FinishGameResult.WinnerTeam);
			}
			
			return TeamWinnerCalculator.FindWinner(TeamsStatisticList);
		}

		/// <summary>
		/// Calculate achievements, which processed after game finish
		/// </summary>
		void ProcessAfterGameAchievements()
		{
			// Only players with some activity take part. For each statistic, every player tied at
			// the top, and usually every player tied at the bottom, is awarded. Any exception
			// thrown during the pass is caught and discarded, so SetEndGame carries on to the
			// finish result.
			try
			{
				// Devices are cast to DeviceGameStatisticViewModel, so every team device is
				// expected to be of that type.
				var players = new List<DeviceGameStatisticViewModel>(TeamsStatistic.SelectMany(x => x.DevicesStatistic).Cast<DeviceGameStatisticViewModel>().Where(x => x.HasAnyActivity));


				if (!players.Any())
					return;

				var maxRate = players.Max(x => x.RatePoints);
				// MVP needs a positive top rating, so nobody gets MVP when every rating is zero or
				// less.
				if (maxRate > 0)
					players.Where(x => x.RatePoints == maxRate).ForEach(x => x.SubmitAchievement(AchievementType.MVP));

				var maxFrags = players.Max(x => x.FragsCount);
				if (maxFrags > 0)
					players.Where(x => x.FragsCount == maxFrags).ForEach(x => x.SubmitAchievement(AchievementType.Warrior));

				var minFrags = players.Min(x => x.FragsCount);
				// Recruit goes to the lowest non-zero frag count, and only when counts differ.
				// Frags 5, 2, 2 give Recruit to both players with 2. Frags 5, 0 give no Recruit,
				// because the minimum is 0.
				if (maxFrags != minFrags)
				{
					if (minFrags > 0)
						players.Where(x => x.FragsCount == minFrags).ForEach(x => x.SubmitAchievement(AchievementType.Recruit));
				}
				// Every zero-frag player gets Batman, whatever the others scored.
				players.Where(x => x.FragsCount == 0).ForEach(x => x.SubmitAchievement(AchievementType.Batman));


				var maxCaptures = players.Max(x => x.DeviceCapturingsCount);
				if (maxCaptures > 0)
					players.Where(x => x.DeviceCapturingsCount == maxCaptures).ForEach(x => x.SubmitAchievement(AchievementType.Hero));


				var maxHits = players.Max(x => x.HitsCount);
				if (maxHits > 0)
					players.Where(x => x.HitsCount == maxHits).ForEach(x => x.SubmitAchievement(AchievementType.Sniper));

				var minHits = players.Min(x => x.HitsCount);
				// The bottom award is given when counts differ or everyone is at zero. Hits 3, 3
				// give no Kind, while hits 0, 0 give Kind to both and no Sniper.
				if (minHits != maxHits || minHits == 0)
					players.Where(x => x.HitsCount == minHits).ForEach(x => x.SubmitAchievement(AchievementType.Kind));

				var maxWounds = players.Max(x => x.WoundsCount);
				if (maxWounds > 0)
					players.Where(x => x.WoundsCount == maxWounds).ForEach(x => x.SubmitAchievement(AchievementType.EasyTarget));

				var minWounds = players.Min(x => x.WoundsCount);
				if (minWounds != maxWounds || minWounds == 0)
					players.Where(x => x.WoundsCount == minWounds).ForEach(x => x.SubmitAchievement(AchievementType.Unbreakable));


				var maxDeaths = players.Max(x => x.DeathsCount);
				if (maxDeaths > 0)
					players.Where(x => x.DeathsCount == maxDeaths).ForEach(x => x.SubmitAchievement(AchievementType.Kamikaze));

				var minDeaths = players.Min(x => x.DeathsCount);
				if (minDeaths != maxDeaths || minDeaths == 0)
					players.Where(x => x.DeathsCount == minDeaths).ForEach(x => x.SubmitAchievement(AchievementType.Invisible));


				var maxAccuracy = players.Max(x => x.Accuracy);
				// Accuracy is a decimal, so ties are exact equality of the computed values.
				if (maxAccuracy > 0m)
					players.Where(x => x.Accuracy == maxAccuracy).ForEach(x => x.SubmitAchievement(AchievementType.Falcon));

				var minAccuracy = players.Min(x => x.Accuracy);
				if (minAccuracy != maxAccuracy || minAccuracy == 0m)
				{
					players.Where(x => x.Accuracy == minAccuracy).ForEach(x => x.SubmitAchievement(AchievementType.OffTheTarget));
				}

				var maxShots = players.Max(x => x.ShotsCount);
				if (maxShots > 0)
					players.Where(x => x.ShotsCount == maxShots).ForEach(x => x.SubmitAchievement(AchievementType.Rambo));

				var minShots = players.Min(x => x.ShotsCount);
				if (minShots != maxShots || minShots == 0)
					players.Where(x => x.ShotsCount == minShots).ForEach(x => x.SubmitAchievement(AchievementType.Pacifist));


				var maxRevivals = players.Max(x => x.RevivalsCount);
				if (maxRevivals > 0)
					players.Where(x => x.RevivalsCount == maxRevivals).ForEach(x => x.SubmitAchievement(AchievementType.Phoenix));

				var minRevival = players.Min(x => x.RevivalsCount);
				if (minRevival != maxRevivals || minRevival == 0)
					players.Where(x => x.RevivalsCount == minRevival).ForEach(x => x.SubmitAchievement(AchievementType.Healthy));

				// Runs last, so the achievements awarded above count toward the threshold.
				players.Where(x => x.AchievementsList.Count() >= PULL_ACHIEVEMENTS_COUNT).ForEach(x => x.SubmitAchievement(AchievementType.Pull));
			}
			catch
			{

			}
		}

		internal void ApplyPreviousDeviceStatistic(Dictionary<PhysicalAddress, IDeviceGameStatisticDataContract> previousGamesDeviceStats)
		{
			// Takes a snapshot of every device across all teams. A device without an entry in the
			// previous statistics is left untouched.
			foreach (var device in TeamsStatisticList.SelectMany(x => x.TeamsStatisticList).ToArray())
			{
				if (previousGamesDeviceStats.ContainsKey(device.DeviceId))
				{
					var prevDevice = previousGamesDeviceStats[device.DeviceId];
					device.ApplyPreviousStats(prevDevice);
				}
			}
		}

		/// <summary>
		/// Appends six fixed entries to the event feed, one per Add call below, each shaped like a
		/// real feed item.
		/// </summary>
		public void FillMockFeedEvents()
		{
			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.Frag,
				InitiatorName = "Playeeeeer 1",
				InitiatorTeamColor = TeamValue.Red,
				InitiatorDeviceType = DeviceType.Complex,
				InitiatorWeaponType = WeaponType.Riffle,
				ActionDescription = "kill",
				RecipientName = "Playeeeeer 2",
				RecipientTeamColor = TeamValue.Green
			});

			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.DeviceCapturing,
				InitiatorName = "Playeeeeer 1",
				InitiatorTeamColor = TeamValue.Red,
				InitiatorDeviceType = DeviceType.Complex,
				InitiatorWeaponType = WeaponType.Riffle,
				ActionDescription = "ACTIVATED",
				RecipientName = "IVU",
				RecipientTeamColor = TeamValue.Red
			});

			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.DeviceDeactivation,
				InitiatorName = "Playeeeeer 3",
				InitiatorTeamColor = TeamValue.Green,
				InitiatorDeviceType = DeviceType.Complex,
				InitiatorWeaponType = WeaponType.Shotgun,
				ActionDescription = "DEACTIVATED",
				RecipientName = "IVU",
				RecipientTeamColor = TeamValue.Red
			});

			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.DeviceExplosion,
				InitiatorName = "IVUUUUUUUUUUU",
				InitiatorTeamColor = TeamValue.Red,
				InitiatorDeviceType = DeviceType.NuclearCase,
				ActionDescription = "exploded"
			});

			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.Wounding,
				InitiatorName = "Playeeeeer 1",
				InitiatorTeamColor = TeamValue.Red,
				InitiatorDeviceType = DeviceType.Complex,
				ActionDescription = "exploded"
			});

			EventsFeedList.Add(new DeviceEventFeedData()
			{
				EventType = GameEventType.Wounding,
				InitiatorName = "Playeeeeer 3",
				InitiatorTeamColor = TeamValue.Green,
				InitiatorDeviceType = DeviceType.Complex,
				ActionDescription = "exploded"
			});

		}

#endregion Methods
#endregion Constructors and functions
	}
}
