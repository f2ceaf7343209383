/*
 * Holds either the file ids a device reported or a failure. On failure the error type is the
 * datagram's status, or CommunicationError when there is no datagram.
 */
using ObreFen.Common;

namespace ObreFen.Server
{
    public class DeviceFileListResult : DeviceOperationResult, IResult
    {
        public uint[] FileIDs { get; private set; }

        public static DeviceFileListResult GenerateSuccess(uint[] fileIDs)
        {
            return new DeviceFileListResult()
            {
                Ok = true,
                FileIDs = fileIDs
            };
        }

        public static IResult GenerateFail(IDatagram datagram, string message)
        {
            return new DeviceFileListResult()
            {
                Ok = false,
                ErrorType = datagram != null ? datagram.Status : DeviceOperationErrorType.CommunicationError,
                Message = message
            };
        }
    }
}
