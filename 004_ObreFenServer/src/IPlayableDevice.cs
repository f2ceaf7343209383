/*
 * Full contract for a playable device that combines the device, statistic and request-handling
 * contracts with file, parameter, game-control and statistic operations. Most commands return an
 * IResult, while parameter reading and value initialization report success as a bool.
 */
using ObreFen.Common;
using ObreFen.Server.Statistic;
using System;
using System.Collections.Generic;

namespace ObreFen.Server
{
    public interface IPlayableDevice : IDevice, IDeviceContract, IDisposable, IPlayableDeviceContract, IBatchItem, IDeviceRequestsHandler, IDeviceStatisticProvider
    {
        bool InitializeDeviceValues();
        /// <summary>
        /// Files are addressed by slot number and file id, and progress is reported through the
        /// given model.
        /// </summary>
        IResult WriteFile(byte[] data, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress);
        IResult DeleteFile(uint slotNumber, uint fileId);
        IResult ExecuteFile(uint slotNumber, uint fileId);
        IResult WriteParams(IParameterContractBase[] parameters);
        IResult SetServerControl(bool value);
        IResult SetGamePreset(ushort playerId, TeamValue teamColor,
            IParameterContractBase[] parameters, bool forceReset);
        IResult SetDeviceName(string deviceName);
        IResult SetTeamMask(TeamMask teamMask);
        IResult StartGame(Guid gameId, DateTime startTime, TimeSpan gameDuration);
        IResult StopGame();
        IResult SetPause(bool value);

        /// <summary>
        /// The cancellation token defaults to none, so callers may omit it.
        /// </summary>
        LocalGameStatisticResult GetLocalGamesStats(System.Threading.CancellationToken cancellationToken = default);
        IResult CleanStatistic();
        void SubmitGotEndGameEvent();

        bool ReadParams(uint? handle = null);
        GetStatResult ReadGameStatistic(Guid gameId, DateTime gameStartTime, uint? startRecNumber);

        /// <summary>
        /// Returns file information keyed by uint for the given slot and reports progress through
        /// the model.
        /// </summary>
        Dictionary<uint, DeviceFileInfoResult> GetSlotFiles(uint slotNumber, IProgressNotifyModel progressModel);
        void Reset(uint slotNumber);

        string GetFirmwareInfo();
        void RunMaintainingTask();
    }
}
