using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using ObreFen.Common.Log;

namespace ObreFen.Common
{
    /// <summary>What every device (UDP, mobile app, Bluetooth LE) tells about itself.</summary>
    public interface IDeviceContract
    {
        PhysicalAddress MacAddress { get; }
        string DeviceName { get; }
        DeviceConnectionType ConnectionType { get; }
        DeviceStateEnum DeviceState { get; }
        ProtocolVersion Version { get; }
        DeviceType Type { get; }
        bool IsLegacyDevice { get; }
        bool IsEmulated { get; }
        bool IsInitialized { get; }
        ILog DeviceLog { get; }
        void Log(string message, LogMessageType type = LogMessageType.Info);
    }

    public interface IDevice : IDeviceContract, IDisposable
    {
        event Action<IDeviceUpdateArguments> DeviceUpdated;
    }

    /// <summary>A device that takes part in games: slots, master slot, game preset state.</summary>
    public interface IPlayableDeviceContract : IDeviceContract
    {
        IEnumerable<ISlotContract> Slots { get; }
        ISlotContract Master { get; }
        bool IsUnderServerControl { get; }
        ushort GetCurrentPlayerId();
        TeamValue GetCurrentTeam();
    }

    /// <summary>A device a player (from the database or a bound mobile app) is assigned to.</summary>
    public interface IPlayerAssignedDevice
    {
        event Action<IPlayerAssignment> PlayerDataChanged;
        IPlayerAssignment Player { get; }
        bool HasAssignment { get; }
        bool HasAssignmentToMobilePlayer { get; }
        bool AssignPlayer(IPlayerAssignment player);
        /// <summary>Back to no player; a phone's binding stays unless forced.</summary>
        bool ResetPlayerAssignment(bool forced);
    }

    public interface IPlayerAssignment
    {
        event Action PlayerDataChanged;
        int? PlayerDbId { get; }
        string PlayerName { get; }
        string PlayerNickName { get; }
        string PlayerPhoneNumber { get; }
        string PlayerImagePath { get; }
        bool AssignedToMobilePlayer { get; }
        void UpdatePlayerData(string fullName, string imagePath, DateTime? lastVisitDate);
        void UpdatePlayerData(string fullName, string nickName, string phoneNumber, string imagePath, DateTime? lastVisitDate);
        void SetRandomNickName();
        void SetNickName(string nickName);
    }

    public enum DeviceUpdateType
    {
        DeviceState,
        SlotState,
        ParameterValue,
        UpdateResult,
        ServerControl,
        SetGamePreset
    }

    public interface IDeviceUpdateArguments
    {
        DeviceUpdateType UpdateType { get; }
    }

    /// <summary>Parameters whose values changed, as (slot number, parameter) pairs; source None concerns every view of them.</summary>
    public class DeviceParametersValueUpdateArguments : IDeviceUpdateArguments
    {
        public DeviceParametersValueUpdateArguments(List<(uint SlotNumber, ParametersIdentity.Parameters Parameter)> updatedParameters, ParametersSourceType sourceType = ParametersSourceType.None)
        {
            UpdatedParameters = updatedParameters;
            SourceType = sourceType;
        }

        public DeviceUpdateType UpdateType => DeviceUpdateType.ParameterValue;

        public ParametersSourceType SourceType { get; }

        public List<(uint SlotNumber, ParametersIdentity.Parameters Parameter)> UpdatedParameters { get; }
    }

    /// <summary>A change without details: the device's state or its server control.</summary>
    public class DeviceUpdateArguments : IDeviceUpdateArguments
    {
        public DeviceUpdateArguments(DeviceUpdateType updateType) => UpdateType = updateType;

        public DeviceUpdateType UpdateType { get; }
    }

    /// <summary>A slot's state changed; ForceUpdate asks views to reload its parameters.</summary>
    public class DeviceSlotStateUpdateArguments : IDeviceUpdateArguments
    {
        public DeviceSlotStateUpdateArguments(ISlotContract slot, bool forceUpdate)
        {
            Slot = slot;
            ForceUpdate = forceUpdate;
        }

        public DeviceUpdateType UpdateType => DeviceUpdateType.SlotState;
        public ISlotContract Slot { get; }
        public bool ForceUpdate { get; }
    }

    /// <summary>The outcome of an operation the device ran on its own (a failure becomes a device message).</summary>
    public class DeviceUpdateResultArguments : IDeviceUpdateArguments
    {
        public DeviceUpdateResultArguments(IResult result)
        {
            Ok = result.Ok;
            Message = result.Message;
        }

        public DeviceUpdateType UpdateType => DeviceUpdateType.UpdateResult;
        public bool Ok { get; }
        public string Message { get; }
    }

    public class DeviceSetGamePresetUpdateArguments : IDeviceUpdateArguments
    {
        public DeviceSetGamePresetUpdateArguments(IResult setPresetResult) => SetPresetResult = setPresetResult;

        public DeviceUpdateType UpdateType => DeviceUpdateType.SetGamePreset;
        public IResult SetPresetResult { get; }
    }

    /// <summary>Live state of a player's device during a game.</summary>
    public interface IDeviceCurrentStateData
    {
        PhysicalAddress DeviceId { get; }
        TeamValue CurrentTeam { get; }
        ushort StartHP { get; }
        ushort CurrentHP { get; }
        byte CurrentLivesCount { get; }
        int MaxLivesCount { get; }
        ushort CurrentArmor { get; }
        ushort CurrentBulletsCount { get; }
        bool NoLivesLeft { get; }
        bool InfiniteLives { get; }
    }
}
