/*
 * Implements the service interface entirely in memory, serving the UI from the static
 * MockDataProvider and a static player list instead of devices or storage. Most asynchronous
 * members queue their body as a task, through Task.Factory.StartNew (which runs on the current
 * task scheduler) or Task.Run (which runs on the thread pool), and await it. Many write operations
 * ignore their arguments and report success, but players, tournaments, teams, categories and team
 * cards really are added to, edited in or removed from shared lists, so later reads see those
 * changes. The constructor forwards the provider's device notifications to this object's events
 * and publishes the object through Instance. StartGame replaces the provider's current session and
 * creates the event hub that StopGame and StopReadGameStatistic later stop, and
 * FinishCurrentGameSession finishes whichever session the provider holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Service;
// ReSharper disable InconsistentNaming

namespace ObreFen.WPF
{
    /// <summary>
    /// Stands in for the service interface, and IsMock returns true so callers can tell this
    /// implementation apart from others.
    /// </summary>
    internal class ObreFenMockSevice : IObreFenService, IDisposable
    {
        /// <summary>
        /// Assigned at the end of the constructor, so it holds the most recently constructed
        /// instance and is null until the first one is built.
        /// </summary>
        public static ObreFenMockSevice Instance { get; private set; }

        /// <summary>
        /// Built once, when the type is first used, from the numbers 1 to 500 passed to
        /// CreateRandom and wrapped in new MockPlayerDataContract objects. Because it is static,
        /// every instance shares it, and the player add, update and delete methods below change it
        /// in place.
        /// </summary>
        public static List<MockPlayerDataContract> CachedPlayerList =
            Enumerable.Range(1, 500).Select(i => new MockPlayerDataContract(MockPlayerDataContract.CreateRandom(i)))
                .ToList();

        public ObreFenMockSevice()
        {
            // The lambdas read this object's event when the provider fires, so handlers attached
            // after construction still receive notifications, and the null-conditional call does
            // nothing while there are none. Each new instance adds another pair of handlers to the
            // static provider events.
            MockDataProvider.DeviceRegistered += d => { DeviceRegistered?.Invoke(d); };
            MockDataProvider.DeviceRemoved += d => { DeviceRemoved?.Invoke(d); };
            MockDataProvider.Subcribe();
            // Published only after the forwarding handlers are attached and Subcribe has been
            // called.
            Instance = this;
        }

        /// <summary>
        /// Raised only from the forwarding lambdas in the constructor; no other member of this
        /// class raises these events.
        /// </summary>
        public event Action<IDeviceContract> DeviceRegistered;
        public event Action<IDeviceContract> DeviceRemoved;

        /// <summary>
        /// The arguments are not stored anywhere, so a user added here never appears in GetUsers,
        /// which builds three fresh random users on every call.
        /// </summary>
        public async Task<IResult> AddUser(string login, string passwordHash, string phoneNumber, IUserRoleDataContract role)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// The progress model is never touched, so a caller waiting for progress reports sees none
        /// before the success result arrives.
        /// </summary>
        public async Task<IResult> DeviceWriteFile(PhysicalAddress deviceId, byte[] bytes, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        public async Task<IResult> DeviceWriteParameters(PhysicalAddress deviceId, IParameterContractBase[] parameters)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        public async Task<IResult> DeviceWriteWifiSettings(PhysicalAddress deviceId, string ssid, string password, IProgressNotifyModel progress)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        public async Task<IResult> DeviceReset(PhysicalAddress deviceId, uint slotNumber)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        public async Task<IPlayableDeviceContract[]> GetConnectedAlphaDevices()
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.Devices;
            });
        }

        /// <summary>
        /// Returns the same provider Devices value as GetConnectedAlphaDevices, only typed as an
        /// IDeviceContract array.
        /// </summary>
        public async Task<IDeviceContract[]> GetConnectedDevices()
        {
            return await Task.Factory.StartNew(() =>
            {
                IDeviceContract[] devices = MockDataProvider.Devices;
                return devices;
            });
        }

        /// <summary>
        /// localizationCode is ignored. ToArray returns a new array on each call, so reordering or
        /// replacing items in it leaves the provider's list unchanged, although the scenario
        /// objects themselves are shared.
        /// </summary>
        public async Task<IScenarioDataContract[]> GetCustomScenarios(string localizationCode)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.CustomScenarios.ToArray();
            });
        }

        public async Task<IScenarioDataContract[]> GetSystemScenarios(string localizationCode)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.SystemScenarios.ToArray();
            });
        }

        /// <summary>
        /// Matches on Id against AllScenarios rather than using the passed object. The result is
        /// null when no scenario has that Id or when the match is not a MockScenarioDataContract,
        /// because the as-cast then yields null. The clone is not added to any list, so later
        /// scenario queries do not include it.
        /// </summary>
        public async Task<IScenarioDataContract> ScenarioCopy(IScenarioDataContract scenario1)
        {
            return await Task.Factory.StartNew(() =>
            {
                var scenario = MockDataProvider.AllScenarios.FirstOrDefault(s => s.Id == scenario1.Id) as MockScenarioDataContract;
                return scenario?.Clone();
                
            });
        }

        /// <summary>
        /// No scenario is removed, so the deleted id still appears in later GetCustomScenarios or
        /// GetSystemScenarios results.
        /// </summary>
        public async Task<IResult> ScenarioDelete(int id)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        public async Task<IResult> ScenarioUpdate(IScenarioDataContract scenario)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Three new random roles are created on every call, so roles from one call will not match
        /// those from the next.
        /// </summary>
        public async Task<IUserRoleDataContract[]> GetUserRoles()
        {
            return await Task.Factory.StartNew(() =>
            {
                
                return new List<IUserRoleDataContract>
                {
                    MockUserRoleDataContract.CreateRandom(),
                    MockUserRoleDataContract.CreateRandom(),
                    MockUserRoleDataContract.CreateRandom()
                }.ToArray();
            });
        }

        public async Task<IUserDataContract[]> GetUsers()
        {
            return await Task.Factory.StartNew(() =>
            {
                return new List<IUserDataContract>
                {
                    MockUserDataContract.CreateRandom(),
                    MockUserDataContract.CreateRandom(),
                    MockUserDataContract.CreateRandom()
                }.ToArray();
            });
        }

        /// <summary>
        /// All four weapon methods below perform the same lookup: the first weapon in
        /// MockDataProvider.Weapons with the requested type, or null when there is none. System and
        /// custom data are not kept apart, reset changes nothing, and the values passed to save are
        /// ignored.
        /// </summary>
        public async Task<IWeaponDataContract> GetSystemWeaponDataByType(WeaponType weaponType)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.Weapons.FirstOrDefault(w => w.WeaponType == weaponType);
            });
        }

        public async Task<IWeaponDataContract> GetCustomWeaponDataByType(WeaponType weaponType)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.Weapons.FirstOrDefault(w => w.WeaponType == weaponType);
            });
        }

        public async Task<IWeaponDataContract> ResetCustomWeaponDataByType(WeaponType weaponType)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.Weapons.FirstOrDefault(w => w.WeaponType == weaponType);
            });
        }

        public async Task<IWeaponDataContract> SaveCustomWeaponDataByType(WeaponType weaponType,
            Dictionary<uint,byte[]> values)
        {
            return await Task.Factory.StartNew(() =>
            {
                return MockDataProvider.Weapons.FirstOrDefault(w => w.WeaponType == weaponType);
            });
        }

        /// <summary>
        /// Always completes with true, so any check for an empty user list always takes the
        /// has-users path.
        /// </summary>
        public Task<bool> HasAnyUsers()
        {
            return Task.Factory.StartNew(() => true);
        }

        /// <summary>
        /// Null until StartGame runs. It is not cleared on stop, so StopGame's result carries the
        /// hub that was just stopped.
        /// </summary>
        private MockGameEventHub _currentEventHub;

        /// <summary>
        /// Both steps run synchronously on the caller's thread before the task is queued: the
        /// provider's session is replaced first, then the hub is built from parameters, which must
        /// therefore be non-null. Passing this gives the hub a reference back to the service. A
        /// second StartGame replaces the field without stopping the earlier hub.
        /// </summary>
        public async Task<IResult> StartGame(StartGameParameters parameters)
        {
            MockDataProvider.CurrentSessionProvider = MockGameSessionInfoProvider.Create();
            _currentEventHub = new MockGameEventHub(parameters.GameDelay, parameters.GameDuration, parameters.Scenario, parameters.DeviceStartParameters, this);

            return await Task.Factory.StartNew(()=> GameStartResult.GenerateSuccess(_currentEventHub));
        }

        public async Task<IResult> ReplaceDevice(PhysicalAddress oldDeviceId, PhysicalAddress newDeviceId)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Before any StartGame the null-conditional call skips Stop, and the result wraps a null
        /// hub. Calling it twice calls Stop twice on the same hub.
        /// </summary>
        public async Task<IResult> StopGame()
        {
            _currentEventHub?.Stop();
            return await Task.Factory.StartNew(() => GameStartResult.GenerateSuccess(_currentEventHub));
        }

        /// <summary>
        /// Stops the same hub as StopGame but returns a plain success result that does not carry
        /// the hub.
        /// </summary>
        public async Task<IResult> StopReadGameStatistic()
        {
            _currentEventHub?.Stop();
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// fiscalStatistic is ignored. Finish runs inside the queued task, so if
        /// CurrentSessionProvider is null the task faults with a NullReferenceException, which
        /// surfaces at the await.
        /// </summary>
        public async Task<IResult> FinishCurrentGameSession(IFiscalStatisticDataContract fiscalStatistic)
        {
            return await Task.Factory.StartNew(() =>
            {
                MockDataProvider.CurrentSessionProvider.Finish();
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// The array and single-address overloads both report success without recording the control
        /// flag.
        /// </summary>
        public async Task<IResult> DeviceSetServerControl(PhysicalAddress[] deviceId, bool control)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> DeviceSetServerControl(PhysicalAddress deviceId, bool control)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> PlayerRoleUpdate(IPlayerRoleDataContract role)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> PlayerRoleDelete(int id)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Returns the first element of Roles whatever role is passed, so the result is an existing
        /// element rather than a new one, and it is null when Roles is empty.
        /// </summary>
        public async Task<IPlayerRoleDataContract> PlayerRoleCopy(IPlayerRoleDataContract role)
        {
            return await Task.Factory.StartNew(() => MockDataProvider.Roles.FirstOrDefault());
        }

        public async Task<IPlayerRoleDataContract[]> GetPlayerRoles()
        {
            return await Task.Factory.StartNew(() => MockDataProvider.Roles.ToArray());
        }

        /// <summary>
        /// Copies the list into a new array each time it is read, so callers get a snapshot of the
        /// list. The elements are still the cached player objects, so in-place updates show through
        /// earlier snapshots.
        /// </summary>
        public static IPlayerDataContract[] CachedPlayers => CachedPlayerList.ToArray();

        public IPlayerDataContract[] GetPlayersSync()
        {
            return CachedPlayers;
        }

        public async Task<IPlayerDataContract[]> GetPlayers()
        {
            return await Task.Factory.StartNew(() => CachedPlayers);
        }

        public async Task<IPlayerDataContract[]> GetPlayersByPhone(string phone)
        {
            // Matches by substring, so an empty phone matches every player and "55" matches any
            // number containing 55. A null phone makes string.Contains throw ArgumentNullException
            // inside the task.
            return await Task.Factory.StartNew(() => CachedPlayers.Where(p => p.PhoneNumber.Contains(phone)).ToArray());
        }

        public async Task<IPlayerDataContract> PlayerAdd(IPlayerDataContract playerContract)
        {
            return await Task.Factory.StartNew(() =>
            {
                // The new Id is one more than the highest cached Id, or 1 when the cache is empty,
                // and it overrides whatever Id the incoming contract had. With cached ids 3, 7 and
                // 12, the new player gets 13. Gaps left by deletions are never refilled, but
                // deleting the current highest id lets the next add reuse it.
                var player = new MockPlayerDataContract(playerContract)
                {
                    Id = CachedPlayers.Length == 0 ? 1 :CachedPlayers.Max(p => p.Id) + 1
                };
                CachedPlayerList.Add(player);
                return player;
            });
        }

        public async Task<IPlayerDataContract> PlayerAdd(string phoneNumber, string name, string nickName, string imagePath)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Uses the same Id rule as the other overload. Only name, nickName and phoneNumber
                // come from the arguments; imagePath is not passed on, and the remaining positions
                // get empty strings, DateTime.Now or 1.
                var player = new MockPlayerDataContract(CachedPlayers.Length == 0 ? 1 : CachedPlayers.Max(p => p.Id) + 1,
                    name,
                    nickName,
                    phoneNumber,
                    string.Empty,
                    DateTime.Now, 1,
                    string.Empty,
                    DateTime.Now, 
                    string.Empty,
                    string.Empty);
                CachedPlayerList.Add(player);
                return player;

            });
        }

        /// <summary>
        /// Finds the first cached player with the same Id and updates that object in place, so
        /// arrays previously returned by GetPlayers also show the new values.
        /// </summary>
        public async Task<IResult> PlayerUpdate(IPlayerDataContract playerData)
        {
            return await Task.Factory.StartNew(() =>
            {
                var player = CachedPlayerList.FirstOrDefault(p => p.Id == playerData.Id);
                if (player == null)
                {
                    return Result.GenerateFail("Player not found");
                }
                player.UpdateFromContract(playerData);
                return Result.GenerateSuccess();
            });
        }

        public async Task<IResult> PlayerUpdate(int playerId, string name, string nickName, string phoneNumber,
            DateTime? lastVisitDate)
        {
            return await Task.Factory.StartNew(() =>
            {
                    return Result.GenerateFail("Currently not implemented...");
            });
        }

        /// <summary>
        /// Removes the cached object by reference. Arrays handed out earlier, and team cards that
        /// hold the player, keep their reference to it.
        /// </summary>
        public async Task<IResult> PlayerDelete(int id)
        {
            return await Task.Factory.StartNew(() =>
            {
                var player = CachedPlayerList.FirstOrDefault(p => p.Id == id);
                if (player == null)
                {
                    return Result.GenerateFail("Player not found");
                }
                CachedPlayerList.Remove(player);
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// gameId is ignored and a random entry from GameStatistic is returned, so two calls with
        /// the same id can give different statistics.
        /// </summary>
        public async Task<IGameStatisticDataContract> GetGameStatistic(Guid gameId)
        {
            return await Task.Factory.StartNew(() => RandomProvider.GetRandomItemFromList<IGameStatisticDataContract>(MockDataProvider.GameStatistic));
        }

        public async Task<IResult> AddGameStatistic(IGameStatisticDataContract gameStatistic)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> DeleteGameStatistic(Guid gameId)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Reached only through a reference typed as this class. A call through IObreFenService
        /// goes to the explicit implementation further down, which returns a fixed window instead.
        /// Min over an empty GameStatistic throws InvalidOperationException, and Max skips null
        /// finish times, so .Value throws when every finish time is null.
        /// </summary>
        public async Task<Tuple<DateTime, DateTime>> GetGameStatisticDatesRange()
        {
            return await Task.Run(() => new Tuple<DateTime, DateTime>(MockDataProvider.GameStatistic.Min(s => s.GameStartTime),
                MockDataProvider.GameStatistic.Max(s => s.GameFinishTime).Value));
        }

        /// <summary>
        /// Keeps only sessions that lie wholly inside the range, with both bounds inclusive: a
        /// session that starts before from or ends after to is left out even if it overlaps the
        /// range.
        /// </summary>
        public async Task<IGameSessionStatisticDataContract[]> GetGameStatistic(DateTime @from, DateTime to)
        {
            return await Task.Run(() => MockDataProvider.GameSessions.Where(s =>
                s.SessionStartTime >= @from && s.SessionFinishTime <= to).ToArray());
        }

        public Task<IGameStatisticDataShortContract[]> GetGameStatisticShortDataList(DateTime from, DateTime to)
        {
            throw new NotImplementedException();
        }

        public Task<IGameStatisticDataContract> GetGameStatistic(int id)
        {
            throw new NotImplementedException();
        }

        public Task<IGameSessionStatisticDataContract> GetGameSession(int id)
        {
            throw new NotImplementedException();
        }

        public Task<IGameSessionStatisticDataContract> GetSessionStatistic(int id)
        {
            throw new NotImplementedException();
        }

        public async Task<IResult> CleanDeviceStatistic(PhysicalAddress deviceId)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Always yields an empty array, and the progress model is never used.
        /// </summary>
        public async Task<DeviceFileDataContract[]> DeviceGetSlotFiles(PhysicalAddress deviceId,uint slotNumber, IProgressNotifyModel progress)
        {
            return await Task.Run(() =>
            {
                var result = new List<DeviceFileDataContract>();
                return result.ToArray();
            });
        }

        public async Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IParameterContractBase[] scenarioPreset, bool forceReset)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// This overload differs from the previous one only by deviceName, and both report success
        /// without storing anything.
        /// </summary>
        public async Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, string deviceName, TeamValue teamColor,
            IParameterContractBase[] scenarioPreset, bool forceReset)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> DeviceDeleteFile(PhysicalAddress deviceId, uint slotNumber, uint fileId)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        public async Task<IResult> AddDeviceToGame(PhysicalAddress[] deviceIds)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Returns whatever StartGame last placed in the provider, or the provider's own initial
        /// value before any game has started.
        /// </summary>
        public async Task<IGameSessionInfoProvider> GetCurrentGameSessionInfo()
        {
            return await Task.Run(() => MockDataProvider.CurrentSessionProvider);
        }

        /// <summary>
        /// Returns the first element of GameStatistic, or null when it is empty.
        /// </summary>
        public async Task<IGameStatisticDataContract> GetLastGameStatistic()
        {
            return await Task.Run(() => MockDataProvider.GameStatistic.FirstOrDefault());
        }

        /// <summary>
        /// localizationCode is ignored; returns the first scenario in AllScenarios, or null when
        /// there are none.
        /// </summary>
        public async Task<IScenarioDataContract> GetLastOrDefaultScenario(string localizationCode)
        {
            return await Task.Run(() => MockDataProvider.AllScenarios.FirstOrDefault());
        }

        /// <summary>
        /// Explicit interface implementation: calls made through IObreFenService get a window from
        /// one month before now to one month after now, regardless of the stored statistics.
        /// </summary>
        Task<Tuple<DateTime, DateTime>> IObreFenService.GetGameStatisticDatesRange()
        {
            return Task.Run(() => new Tuple<DateTime, DateTime>(DateTime.Now.AddMonths(-1), DateTime.Now.AddMonths(1)));
        }

        /// <summary>
        /// playerId is ignored and a new random player is built from a random number. It is not
        /// added to CachedPlayerList, so passing it to the contract-based PlayerUpdate returns
        /// "Player not found" unless its Id happens to match a cached player.
        /// </summary>
        public async Task<IPlayerDataContract> GetPlayer(int playerId)
        {
            return await Task.Factory.StartNew(() => MockPlayerDataContract.CreateRandom(RandomProvider.GetInt()));
        }

        /// <summary>
        /// Reports success without touching CachedPlayerList, so no change made here shows up in
        /// GetPlayers.
        /// </summary>
        public async Task<IResult> PlayerUpdate(PhysicalAddress deviceId, int? playerId, string fullName, string nickName,
            string phoneNumber, string imagePath, DateTime? lastVisitDate)
        {
            return await Task.Factory.StartNew(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Returns the first element of GameSessions, or null when it is empty.
        /// </summary>
        public async Task<IGameSessionStatisticDataContract> GetCurrentGameSessionStatistic()
        {
            return await Task.Run(() => MockDataProvider.GameSessions.FirstOrDefault());
        }

        public Task<IResult> PlayerUpdate(int playerId, string fullName, string nickName, string phoneNumber)
        {
            throw new NotImplementedException();
        }

        public Task<IResult> UpdateDeviceGameStatistic(int statsId, string nickName, string name, string phoneNumber, int? playerId)
        {
            throw new NotImplementedException();
        }

        public Task<IDeviceGameStatisticDataContract> GetDeviceStatistic(int id)
        {
            throw new NotImplementedException();
        }

        public async Task<IResult> SaveGameStatisticExportTime(Guid gameId, DateTime time)
        {
            return await Task.Run(() => Result.GenerateSuccess());
        }

        public async Task<IResult> DeviceFindWeapon(PhysicalAddress deviceId, uint slotNumber)
        {
            return await Task.Run(() => Result.GenerateSuccess());
        }

        /// <summary>
        /// Has an empty body, so a call has no effect on cached data, events or the current game.
        /// </summary>
        public void Restart()
        {
            
        }

        /// <summary>
        /// Produces one result per address with an empty string. The sequence is enumerated inside
        /// Task.Run, so a lazy sequence runs there. The cancellation token is not passed on, so
        /// cancelling it does not stop the work.
        /// </summary>
        public async Task<LocalGameStatisticResult[]> GetDeviceRawLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds, System.Threading.CancellationToken cancellationToken = default)
        {
            return await Task.Run(() => deviceIds.Select(d => new LocalGameStatisticResult(d, "")).ToArray());
        }

        /// <summary>
        /// The devices and event points are ignored; a random statistic is built from the first
        /// entry of GameSessions, which therefore needs at least one element.
        /// </summary>
        public async Task<IGameStatisticDataContract> GetDeviceLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds,
            Dictionary<GameEventType, int> eventPoints)
        {
            return await Task.Run(() => (IGameStatisticDataContract)MockGameStatisticDataContract.CreateRandom(MockDataProvider.GameSessions[0]));
        }

        public async Task<IResult> DevicePause(PhysicalAddress[] deviceId)
        {
            return await Task.Run(() => Result.GenerateSuccess());
        }

        public async Task<IResult> DeviceResume(PhysicalAddress[] deviceId)
        {
            return await Task.Run(() => Result.GenerateSuccess());
        }

        public async Task<ITournamentDataContract[]> GetTournaments()
        {
            return await Task.Run(() => MockDataProvider.Tournaments.ToArray());
        }

        /// <summary>
        /// The new Id is the last tournament's Id plus one, or 1 when the list is empty. It is
        /// based on the last element, not the maximum: with ids 1, 2 and 5 the next is 6, and after
        /// removing 5 the next is 3. The success result wraps the incoming contract, not the
        /// created model, so the caller does not receive the assigned Id.
        /// </summary>
        public async Task<IResult> AddTournament(ITournamentDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = new MockTournamentModel((MockDataProvider.Tournaments.LastOrDefault()?.Id ?? 0) + 1,contract.TournamentName);
                MockDataProvider.Tournaments.Add(tournament);
                return ObjectResult.GenerateSuccess(contract);
            });
        }

        /// <summary>
        /// Only the name is copied from the contract onto the stored model found by Id.
        /// </summary>
        public async Task<IResult> EditTournament(ITournamentDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = MockDataProvider.Tournaments.FirstOrDefault(t => t.Id == contract.Id);
                if (tournament == null)
                {
                    return Result.GenerateFail("Tournament not found");
                }
                (tournament as MockTournamentModel).TournamentName = contract.TournamentName;
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Matches by Id and removes the stored model, not the passed contract.
        /// </summary>
        public async Task<IResult> DeleteTournament(ITournamentDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = MockDataProvider.Tournaments.FirstOrDefault(t => t.Id == contract.Id);
                if (tournament == null)
                {
                    return Result.GenerateFail("Tournament not found");
                }
                MockDataProvider.Tournaments.Remove(tournament);
                return Result.GenerateSuccess();
            });
        }

        public async Task<ITeamDataContract[]> GetTeams()
        {
            return await Task.Run(() => MockDataProvider.Teams.ToArray());
        }

        /// <summary>
        /// New team ids follow the same rule as tournaments, the last element's Id plus one, and
        /// the result likewise wraps the incoming contract.
        /// </summary>
        public async Task<IResult> AddTeam(ITeamDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = new MockTeamModel((MockDataProvider.Teams.LastOrDefault()?.Id ?? 0) + 1, contract.TeamName);
                MockDataProvider.Teams.Add(tournament);
                return ObjectResult.GenerateSuccess(contract);
            });
        }

        /// <summary>
        /// Only the team name is copied onto the stored model with the matching Id.
        /// </summary>
        public async Task<IResult> EditTeam(ITeamDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = MockDataProvider.Teams.FirstOrDefault(t => t.Id == contract.Id);
                if (tournament == null)
                {
                    return Result.GenerateFail("Team not found");
                }
                (tournament as MockTeamModel).TeamName = contract.TeamName;
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Matches by Id and removes the stored team model.
        /// </summary>
        public async Task<IResult> DeleteTeam(ITeamDataContract contract)
        {
            return await Task.Run(() =>
            {
                var tournament = MockDataProvider.Teams.FirstOrDefault(t => t.Id == contract.Id);
                if (tournament == null)
                {
                    return Result.GenerateFail("Tournament not found");
                }
                MockDataProvider.Teams.Remove(tournament);
                return Result.GenerateSuccess();
            });
        }

        public async Task<ICategoryDataContract[]> GetCategories()
        {
            return await Task.Run(() => MockDataProvider.Categories.ToArray());
        }

        /// <summary>
        /// New category ids also come from the last element's Id plus one, starting at 1 for an
        /// empty list, and the result wraps the incoming contract.
        /// </summary>
        public async Task<IResult> AddCategory(ICategoryDataContract contract)
        {
            return await Task.Run(() =>
            {
                var category = new MockCategoryModel((MockDataProvider.Categories.LastOrDefault()?.Id ?? 0) + 1, contract.CategoryName);
                MockDataProvider.Categories.Add(category);
                return ObjectResult.GenerateSuccess(contract);
            });
        }

        /// <summary>
        /// Only the category name is copied onto the stored model with the matching Id.
        /// </summary>
        public async Task<IResult> EditCategory(ICategoryDataContract contract)
        {
            return await Task.Run(() =>
            {
                var category = MockDataProvider.Categories.FirstOrDefault(t => t.Id == contract.Id);
                if (category == null)
                {
                    return Result.GenerateFail("Category not found");
                }
                (category as MockCategoryModel).CategoryName = contract.CategoryName;
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Matches by Id and removes the stored category model.
        /// </summary>
        public async Task<IResult> DeleteCategory(ICategoryDataContract contract)
        {
            return await Task.Run(() =>
            {
                var category = MockDataProvider.Categories.FirstOrDefault(t => t.Id == contract.Id);
                if (category == null)
                {
                    return Result.GenerateFail("Tournament not found");
                }
                MockDataProvider.Categories.Remove(category);
                return Result.GenerateSuccess();
            });
        }

        public async Task<ITeamCardContract[]> GetTeamCards()
        {
            return await Task.Run(() => MockDataProvider.TeamCards.ToArray());
        }

        /// <summary>
        /// Team card ids start at 0 for an empty list, not 1, and otherwise are one more than the
        /// highest Id: with ids 0, 1 and 4 the next is 5. Every new card starts with no players.
        /// Unlike the tournament, team and category adds, the result wraps the created card, so the
        /// caller does receive its Id.
        /// </summary>
        public async Task<IResult> AddTeamCard(ITeamCardContract teamCard)
        {
            return await Task.Run(() =>
            {
                var tcard= new MockTeamCard((MockDataProvider.TeamCards.Count == 0) ? 0 : MockDataProvider.TeamCards.Max(t => t.Id) + 1, teamCard.Tournament, teamCard.Category, teamCard.Team, new IPlayerDataContract[]{});
                MockDataProvider.TeamCards.Add(tcard);
                return ObjectResult.GenerateSuccess(tcard);
            });
        }

        /// <summary>
        /// Matches by Id; a missing card yields a failure result and nothing is removed.
        /// </summary>
        public async Task<IResult> DeleteTeamCard(ITeamCardContract teamCard)
        {
            return await Task.Run(() =>
            {
                var tcard = MockDataProvider.TeamCards.FirstOrDefault(t => t.Id == teamCard.Id);
                if (tcard == null)
                {
                    return Result.GenerateFail("Tournament event not found");
                }
                MockDataProvider.TeamCards.Remove(tcard);
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Both the card and the player are looked up by Id, and the cached player object, not the
        /// passed one, goes onto the card. Nothing checks for duplicates, so adding the same player
        /// twice lists them twice.
        /// </summary>
        public async Task<IResult> AddPlayerToTeamCard(ITeamCardContract teamCard, IPlayerDataContract player)
        {
            return await Task.Run(() =>
            {
                var tcard = MockDataProvider.TeamCards.FirstOrDefault(t => t.Id == teamCard.Id) as MockTeamCard;
                if (tcard == null)
                {
                    return Result.GenerateFail("Tournament event not found");
                }
                var pl = CachedPlayers.FirstOrDefault(p => p.Id == player.Id);
                if (pl == null)
                {
                    return Result.GenerateFail("Player not found");
                }
                tcard.PlayerList.Add(pl);
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// The same failure message is used both when the card is missing and when no player on it
        /// has that Id. The player is then looked up in the cache and removed from the card by that
        /// reference, so a player already deleted from the cache yields "Player not found" and
        /// stays on the card. When the player appears on the card twice, one call removes only the
        /// first entry.
        /// </summary>
        public async Task<IResult> RemovePlayerFromTeamCard(ITeamCardContract teamCard, IPlayerDataContract player)
        {
            return await Task.Run(() =>
            {
                var tcard = MockDataProvider.TeamCards.FirstOrDefault(t => t.Id == teamCard.Id) as MockTeamCard;
                if (tcard == null || !tcard.PlayerList.Exists(p => p.Id == player.Id))
                {
                    return Result.GenerateFail("Tournament event not found");
                }
                var pl = CachedPlayers.FirstOrDefault(p => p.Id == player.Id);
                if (pl == null)
                {
                    return Result.GenerateFail("Player not found");
                }
                tcard.PlayerList.Remove(pl);
                return Result.GenerateSuccess();
            });
        }

        public Task<IScenarioDataContract> ResetScenarioRoles(IScenarioDataContract scenario)
        {
            throw new NotImplementedException();
        }

        public Task<IScenarioDataContract> GetScenario(int id, string localizationCode)
        {
            throw new NotImplementedException();
        }

        public Task<IFiscalStatisticDataContract[]> GetFiscalStatistic(DateTime @from, DateTime to)
        {
            throw new NotImplementedException();
        }

        public Task<IFiscalStatisticDataContract> GetFiscalStatisticForSession(int sessionId)
        {
            throw new NotImplementedException();
        }

        public Task<IResult> SaveFiscalStatistic(IFiscalStatisticDataContract fiscalStatisticData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports success without using the log or touching any storage.
        /// </summary>
        public IResult InitDbAndApplyMigrations(FileLog log)
        {
            return Result.GenerateSuccess();
        }

        public Task<IDeviceGameStatisticDataContract[]> GetSessionDevicesStatistic(int sessionId)
        {
            throw new NotImplementedException();
        }

        public Task<IDeviceGameStatisticDataContract[]> GetGameDevicesStatistic(int gameId)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public Task<List<ISoundsEnvironmentDataContract>> GetEnvironmentSoundsForScenario(int scenarioId)
        {
            throw new NotImplementedException();
        }

        public Task<ISoundSettingsGeneralDataContract> GetGeneralSoundSettings()
        {
            throw new NotImplementedException();
        }

        public Task<List<ISoundsEnvironmentDataContract>> GetEnvironmentSoundsAll()
        {
            throw new NotImplementedException();
        }

        public Task<IResult> SaveGeneralSoundSettings(decimal generalVolume, decimal backVolume, bool isOn, bool isEventsOn, bool isBackOn,
            string outputDevice)
        {
            throw new NotImplementedException();
        }

        public Task<IResult> SaveEnvironmentSoundSettings(IList<IEnvironmentSoundEditViewModel> settings)
        {
            throw new NotImplementedException();
        }

        public Task<IResult> DeleteBackgroundSoundSettings(int id)
        {
            throw new NotImplementedException();
        }

        public bool IsMock => true;

        /// <summary>
        /// Always reports the scenario as unchanged. Task.FromResult returns an already completed
        /// task, so unlike most members here nothing is queued.
        /// </summary>
        public Task<bool> CheckScenarioUpdated(int id, DateTime updatedAt) => Task.FromResult(false);

        public Task<IResult> DeleteGameSession(int id) => Task.FromResult<IResult>(Result.GenerateSuccess());

        public Task<IResult> ClearGameStatistic() => Task.FromResult<IResult>(Result.GenerateSuccess());

        /// <summary>
        /// The passed statistics and event points are ignored. The success result wraps a random
        /// statistic built from GameSessions[0], so that list must not be empty.
        /// </summary>
        public Task<IResult> BuildOfflineGamesStatistic(IList<LocalGameStatisticResult> statistics, Dictionary<GameEventType, int> eventPoints)
        {
            return Task.Run<IResult>(() => ObjectResult.GenerateSuccess(MockGameStatisticDataContract.CreateRandom(MockDataProvider.GameSessions[0])));
        }

        public Task<IResult> DeviceCheckFileCompatibility(PhysicalAddress deviceId, byte[] fileHeader, long fileSize, uint slotNumber, uint fileId, FileDataType fileDataType)
            => Task.FromResult<IResult>(Result.GenerateSuccess());

        public Task<IResult> DeviceApplyWeaponType(PhysicalAddress deviceId, uint slotNumber, WeaponType weaponType, ObreFen.Common.Interfaces.ISoundFileData[] soundFiles, IProgressNotifyModel progress)
            => Task.FromResult<IResult>(Result.GenerateSuccess());

        public Task<IResult> DeviceWriteSoundFiles(PhysicalAddress deviceId, uint slotNumber, ObreFen.Common.Interfaces.ISoundFileData[] soundFiles, IProgressNotifyModel progress)
            => Task.FromResult<IResult>(Result.GenerateSuccess());

        /// <summary>
        /// Always fails with this message, so any caller that reads network bonuses gets a failure
        /// for every device.
        /// </summary>
        public Task<IResult> GetNetworkBonusParameters(PhysicalAddress deviceId) => Task.FromResult<IResult>(Result.GenerateFail("The demo devices have no network bonuses"));

        /// <summary>
        /// The shuffle flags are discarded, so later scenario reads are not affected by them.
        /// </summary>
        public Task<IResult> SaveScenarioShuffleSettings(Dictionary<int, bool> shuffleByScenarioId) => Task.FromResult<IResult>(Result.GenerateSuccess());
    }
}
