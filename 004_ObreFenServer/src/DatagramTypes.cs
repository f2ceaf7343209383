/*
 * The command and status bytes of the device protocols. The firmware's values are not in the
 * code; they are defined here once and used by the server and the device emulator alike.
 */
namespace ObreFen.Server
{
    /// <summary>Commands of protocol V1.1 (and V1.1.1).</summary>
    public enum CommandType : byte
    {
        Undefined = 0,
        Info = 1,
        Registration = 2,
        Sync = 3,
        GetParamList = 4,
        GetDeviceParam = 5,
        SetDeviceParams = 6,
        SetServerControl = 7,
        StartGame = 8,
        StopGame = 9,
        Pause = 10,
        GetGamesList = 11,
        GetStatistic = 12,
        ClearStatistic = 13,
        CreateFile = 14,
        WriteFile = 15,
        GetFileInfo = 16,
        ExecuteFile = 17,
        DeleteFile = 18,
        GetFileList = 19,
        Restart = 20
    }

    /// <summary>Commands of protocol V1.0 (legacy devices).</summary>
    public enum CommandTypeLegacy : byte
    {
        Undefined = 0,
        Info = 1,
        Registration = 2,
        Sync = 3,
        GetParamList = 4,
        ReadParams = 5,
        Write = 6,
        CreateFile = 7,
        WriteFile = 8
    }

    /// <summary>Commands between the server and the players' mobile app.</summary>
    public enum MobileCommandType : byte
    {
        Undefined = 0,
        Info = 1,
        registerReq = 2,
        Sync = 3,
        KeepAlive = 4,
        pingResp = 5,
        BindPlayer = 6,
        bindPlayerResp = 7,
        UnbindPlayer = 8,
        unbindPlayerResp = 9,
        ChangeName = 10,
        changePlayerNameResp = 11,
        CheckGame = 12,
        checkGameResp = 13,
        GetGameStat = 14,
        getGameStatisticResp = 15,
        GetHistStat = 16,
        getGameStatisticHistResp = 17,
        startGameReq = 18,
        stopGameReq = 19
    }

    /// <summary>Status byte of a datagram (values from 0x10 on are errors).</summary>
    public enum DatagramStatus : byte
    {
        Ok = 0,
        InProgress = 1,
        InProcess = InProgress,
        MoreData = 2,
        DatFinished = 3,
        NoActiveGame = 4,
        GameStatReceived = 5,
        Fail = 0x10,
        DatStatusVersionError = 0x11,
        PMNOT_FOUND_OLD = 0x12,
        DeviceNotFound = 0x13,
        CommunicationError = 0xFE,
        ParseFail = 255
    }

    public static class DatagramStatusExtension
    {
        public static bool CriticalError(this DatagramStatus status) => status >= DatagramStatus.Fail;
    }
}
