/*
 * Declares the contract for a service that controls connected devices, identified by
 * PhysicalAddress, and keeps stored scenarios, weapon data, users, players, game statistics,
 * tournaments and sound settings. Nearly all members are asynchronous and return either an IResult
 * outcome or data contracts for the caller to await. Callers learn about device arrivals and
 * removals through two events, and can also poll for the current device list. Database setup is a
 * separate synchronous call. Because the contract is disposable, whoever creates an implementation
 * is responsible for disposing it.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Interfaces;

namespace ObreFen.Service
{
    /// <summary>
    /// Inheriting IDisposable makes disposal part of the contract, so a holder of this interface
    /// can release the service without knowing the concrete type.
    /// </summary>
    public interface IObreFenService : IDisposable
    {
        /// <summary>
        /// This is one of the few synchronous members. It takes a FileLog and reports its outcome
        /// only through the returned IResult.
        /// </summary>
        IResult InitDbAndApplyMigrations(FileLog log);

        /// <summary>
        /// Both events pass the affected device contract. C# runs their handlers on whichever
        /// thread raises them, so a UI subscriber may need to marshal back to its own thread.
        /// </summary>
        event Action<IDeviceContract> DeviceRegistered;
        event Action<IDeviceContract> DeviceRemoved;

        Task<IDeviceContract[]> GetConnectedDevices();
        /// <summary>
        /// Unlike GetConnectedDevices, this returns the narrower IPlayableDeviceContract type.
        /// </summary>
        Task<IPlayableDeviceContract[]> GetConnectedAlphaDevices();

        /// <summary>
        /// The progress argument gives a long-running write a way to report its advancement back to
        /// the caller.
        /// </summary>
        Task<IResult> DeviceWriteWifiSettings(PhysicalAddress deviceId, string ssid, string password, IProgressNotifyModel progress);
        /// <summary>
        /// A file is addressed by slot number, file id and FileDataType, and its content is passed
        /// in whole as a byte array.
        /// </summary>
        Task<IResult> DeviceWriteFile(PhysicalAddress deviceId, byte[] bytes, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress);

        Task<IResult> DeviceDeleteFile(PhysicalAddress deviceId, uint slotNumber, uint fileId);
        Task<IResult> DeviceWriteParameters(PhysicalAddress deviceId, IParameterContractBase[] parameters);
        /// <summary>
        /// The array overload targets several devices in one call, and the single-address overload
        /// targets one. Pause and resume accept only arrays.
        /// </summary>
        Task<IResult> DeviceSetServerControl(PhysicalAddress[] deviceId, bool control);
        Task<IResult> DeviceSetServerControl(PhysicalAddress deviceId, bool control);
        Task<IResult> DeviceReset(PhysicalAddress deviceId, uint slotNumber);
        Task<IResult> DevicePause(PhysicalAddress[] deviceId);
        Task<IResult> DeviceResume(PhysicalAddress[] deviceId);

        Task<DeviceFileDataContract[]> DeviceGetSlotFiles(PhysicalAddress deviceId, uint slotNumber, IProgressNotifyModel progressModel);
        Task<IResult> DeviceFindWeapon(PhysicalAddress deviceId, uint slotNumber);
        /// <summary>
        /// The localization code is passed as-is with each scenario query, and lookups are by int
        /// id.
        /// </summary>
        Task<IScenarioDataContract> GetScenario(int id, string localizationCode);
        Task<IScenarioDataContract[]> GetSystemScenarios(string localizationCode);
        Task<IScenarioDataContract[]> GetCustomScenarios(string localizationCode);
        Task<IResult> ScenarioUpdate(IScenarioDataContract scenario);
        Task<IResult> ScenarioDelete(int id);
        Task<IScenarioDataContract> ScenarioCopy(IScenarioDataContract scenario);
        Task<IWeaponDataContract> GetSystemWeaponDataByType(WeaponType weaponType);
        Task<IWeaponDataContract> GetCustomWeaponDataByType(WeaponType weaponType);
        Task<IWeaponDataContract> ResetCustomWeaponDataByType(WeaponType weaponType);
        /// <summary>
        /// Weapon values arrive as raw byte arrays keyed by uint, and the saved contract is
        /// returned.
        /// </summary>
        Task<IWeaponDataContract> SaveCustomWeaponDataByType(WeaponType weaponType, Dictionary<uint, byte[]> values);
        Task<IScenarioDataContract> ResetScenarioRoles(IScenarioDataContract scenario);
        Task<IResult> PlayerRoleUpdate(IPlayerRoleDataContract role);
        Task<IResult> PlayerRoleDelete(int id);
        Task<IPlayerRoleDataContract> PlayerRoleCopy(IPlayerRoleDataContract role);

        Task<IUserDataContract[]> GetUsers();
        Task<IUserRoleDataContract[]> GetUserRoles();
        Task<IResult> AddUser(string login, string passwordHash, string phoneNumber, IUserRoleDataContract role);
        Task<bool> HasAnyUsers();

        Task<IPlayerDataContract> GetPlayer(int playerId);
        Task<IPlayerDataContract[]> GetPlayers();
        /// <summary>
        /// This is the only blocking counterpart to GetPlayers, so it holds the calling thread
        /// until the result is ready.
        /// </summary>
        IPlayerDataContract[] GetPlayersSync();
        Task<IPlayerDataContract[]> GetPlayersByPhone(string phone);
        Task<IPlayerDataContract> PlayerAdd(IPlayerDataContract playerData);
        Task<IPlayerDataContract> PlayerAdd(string phoneNumber, string fullName, string nickName, string imagePath);
        Task<IResult> PlayerUpdate(IPlayerDataContract playerData);
        /// <summary>
        /// Here playerId and lastVisitDate are nullable, and the player is reached through the
        /// device address rather than only by id.
        /// </summary>
        Task<IResult> PlayerUpdate(PhysicalAddress deviceId, int? playerId, string fullName, string nickName, string phoneNumber, string imagePath, DateTime? lastVisitDate);
        Task<IResult> PlayerUpdate(int playerId, string fullName, string nickName, string phoneNumber);
        Task<IResult> PlayerDelete(int id);

        /// <summary>
        /// GetGameStatistic is overloaded: this form takes a Guid game id, while the later form
        /// takes an int id.
        /// </summary>
        Task<IGameStatisticDataContract> GetGameStatistic(Guid gameId);
        Task<IResult> AddGameStatistic(IGameStatisticDataContract gameStatistic);
        Task<IResult> DeleteGameStatistic(Guid gameId);
        /// <summary>
        /// The returned pair of dates has the same shape as the from and to arguments of
        /// GetGameStatisticShortDataList, so it can bound that query.
        /// </summary>
        Task<Tuple<DateTime, DateTime>> GetGameStatisticDatesRange();
        Task<IGameStatisticDataShortContract[]> GetGameStatisticShortDataList(DateTime from, DateTime to);
        Task<IGameStatisticDataContract> GetGameStatistic(int id);
        Task<IGameSessionStatisticDataContract> GetGameSession(int id);
        Task<IFiscalStatisticDataContract[]> GetFiscalStatistic(DateTime from, DateTime to);
        Task<IFiscalStatisticDataContract> GetFiscalStatisticForSession(int sessionId);
        Task<IResult> SaveFiscalStatistic(IFiscalStatisticDataContract fiscalStatisticData);
        Task<IGameStatisticDataContract> GetLastGameStatistic();
        Task<IGameSessionStatisticDataContract> GetSessionStatistic(int id);
        Task<IScenarioDataContract> GetLastOrDefaultScenario(string localizationCode);

        Task<IResult> UpdateDeviceGameStatistic(int statsId, string nickName, string name, string phoneNumber, int? playerId);
        Task<IDeviceGameStatisticDataContract> GetDeviceStatistic(int id);
        Task<IResult> SaveGameStatisticExportTime(Guid gameId, DateTime time);
        Task<IResult> CleanDeviceStatistic(PhysicalAddress deviceId);
        /// <summary>
        /// This is the only member that accepts a CancellationToken. Its default value means
        /// callers who omit it cannot cancel the read.
        /// </summary>
        Task<LocalGameStatisticResult[]> GetDeviceRawLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// eventPoints maps each GameEventType to an int point value used when building the
        /// statistic.
        /// </summary>
        Task<IGameStatisticDataContract> GetDeviceLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds, Dictionary<GameEventType, int> eventPoints);
        Task<IDeviceGameStatisticDataContract[]> GetSessionDevicesStatistic(int sessionId);
        Task<IDeviceGameStatisticDataContract[]> GetGameDevicesStatistic(int gameId);

        /// <summary>
        /// The two overloads differ only in deviceName. Note that playerId is a ushort here, while
        /// player ids elsewhere in this interface are int.
        /// </summary>
        Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IParameterContractBase[] scenarioPreset, bool forceReset);
        Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, string deviceName, TeamValue teamColor, IParameterContractBase[] scenarioPreset, bool forceReset);
        /// <summary>
        /// StartGameParameters bundles the start arguments into one object instead of separate
        /// parameters.
        /// </summary>
        Task<IResult> StartGame(StartGameParameters parameters);
        Task<IResult> ReplaceDevice(PhysicalAddress oldDeviceId, PhysicalAddress newDeviceId);
        Task<IResult> AddDeviceToGame(PhysicalAddress[] deviceIds);
        Task<IResult> StopGame();
        Task<IResult> StopReadGameStatistic();
        Task<IGameSessionInfoProvider> GetCurrentGameSessionInfo();
        Task<IGameSessionStatisticDataContract> GetCurrentGameSessionStatistic();
        /// <summary>
        /// Closing the session takes the fiscal statistic to record with it.
        /// </summary>
        Task<IResult> FinishCurrentGameSession(IFiscalStatisticDataContract fiscalStatistic);

        Task<ITournamentDataContract[]> GetTournaments();
        Task<IResult> AddTournament(ITournamentDataContract tournament);
        Task<IResult> EditTournament(ITournamentDataContract tournament);
        Task<IResult> DeleteTournament(ITournamentDataContract tournament);
        Task<ITeamDataContract[]> GetTeams();
        Task<IResult> AddTeam(ITeamDataContract team);
        Task<IResult> EditTeam(ITeamDataContract team);
        Task<IResult> DeleteTeam(ITeamDataContract team);
        Task<ICategoryDataContract[]> GetCategories();
        Task<IResult> AddCategory(ICategoryDataContract category);
        Task<IResult> EditCategory(ICategoryDataContract category);
        Task<IResult> DeleteCategory(ICategoryDataContract category);
        Task<ITeamCardContract[]> GetTeamCards();
        Task<IResult> AddTeamCard(ITeamCardContract teamCard);
        Task<IResult> DeleteTeamCard(ITeamCardContract teamCard);
        Task<IResult> AddPlayerToTeamCard(ITeamCardContract teamCard, IPlayerDataContract player);
        Task<IResult> RemovePlayerFromTeamCard(ITeamCardContract teamCard, IPlayerDataContract player);

        /// <summary>
        /// Restart returns nothing and is not a Task, so callers cannot await it or inspect a
        /// result.
        /// </summary>
        void Restart();

        /// <summary>
        /// This flag lets callers tell whether the implementation behind the interface is a mock.
        /// </summary>
        bool IsMock { get; }
        /// <summary>
        /// The caller passes the UpdatedAt timestamp it already holds and gets back a bool rather
        /// than the scenario itself.
        /// </summary>
        Task<bool> CheckScenarioUpdated(int id, DateTime updatedAt);
        Task<IResult> DeleteGameSession(int id);
        Task<IResult> ClearGameStatistic();
        Task<IResult> BuildOfflineGamesStatistic(IList<LocalGameStatisticResult> statistics, Dictionary<GameEventType, int> eventPoints);
        /// <summary>
        /// Only the file header and total size are sent, not the full bytes, so compatibility can
        /// be checked before committing to DeviceWriteFile.
        /// </summary>
        Task<IResult> DeviceCheckFileCompatibility(PhysicalAddress deviceId, byte[] fileHeader, long fileSize, uint slotNumber, uint fileId, FileDataType fileDataType);
        /// <summary>
        /// This call combines a weapon type with sound files for one slot and reports progress like
        /// the other long writes.
        /// </summary>
        Task<IResult> DeviceApplyWeaponType(PhysicalAddress deviceId, uint slotNumber, WeaponType weaponType, ISoundFileData[] soundFiles, IProgressNotifyModel progress);
        Task<IResult> DeviceWriteSoundFiles(PhysicalAddress deviceId, uint slotNumber, ISoundFileData[] soundFiles, IProgressNotifyModel progress);
        Task<IResult> GetNetworkBonusParameters(PhysicalAddress deviceId);
        /// <summary>
        /// The dictionary maps each scenario id to its shuffle flag, so many scenarios can be saved
        /// in one call.
        /// </summary>
        Task<IResult> SaveScenarioShuffleSettings(Dictionary<int, bool> shuffleByScenarioId);
        Task<ISoundSettingsGeneralDataContract> GetGeneralSoundSettings();
        Task<List<ISoundsEnvironmentDataContract>> GetEnvironmentSoundsAll();
        /// <summary>
        /// Volumes are passed as decimals, and the output device is given by name as a string.
        /// </summary>
        Task<IResult> SaveGeneralSoundSettings(decimal generalVolume, decimal backVolume, bool isOn, bool isEventsOn, bool isBackOn, string outputDevice);
        Task<IResult> SaveEnvironmentSoundSettings(IList<IEnvironmentSoundEditViewModel> settings);
        /// <summary>
        /// This removes the background sound setting with the given int id.
        /// </summary>
        Task<IResult> DeleteBackgroundSoundSettings(int id);
    }
}
