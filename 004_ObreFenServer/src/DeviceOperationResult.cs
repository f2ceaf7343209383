using ObreFen.Common;

namespace ObreFen.Server
{
    /// <summary>Result of a request to a device; ErrorType is the status the device answered.</summary>
    public class DeviceOperationResult : IResult
    {
        public bool Ok { get; protected set; }
        public string Message { get; protected set; }
        public DatagramStatus ErrorType { get; protected set; }

        public static IResult GenerateFail() => GenerateFail(null, "Operation failed");

        public static IResult GenerateFail(IDatagram datagram, string message)
        {
            return new DeviceOperationResult
            {
                Ok = false,
                ErrorType = datagram != null ? datagram.Status : DeviceOperationErrorType.CommunicationError,
                Message = message
            };
        }
    }

    public static class DeviceOperationErrorType
    {
        /// <summary>The device did not answer.</summary>
        public const DatagramStatus CommunicationError = DatagramStatus.CommunicationError;
    }
}
