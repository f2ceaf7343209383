/*
 * The server's names for terminal log message types, as ObreFen.Common.Log.LogMessageType values.
 */
namespace ObreFen.Server.Log
{
    public static class LogMessageType
    {
        public const ObreFen.Common.Log.LogMessageType Error = ObreFen.Common.Log.LogMessageType.Error;
        public const ObreFen.Common.Log.LogMessageType ERROR = Error;
        public const ObreFen.Common.Log.LogMessageType INFO = ObreFen.Common.Log.LogMessageType.Info;
    }
}
