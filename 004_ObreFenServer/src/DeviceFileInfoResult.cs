/*
 * Holds the outcome of a query about one file on a device. A success carries the slot number, file
 * id, size and CRC. A failure carries an error type and a message. All setters are private, so
 * instances come only from the two factory methods.
 */
using ObreFen.Common;

namespace ObreFen.Server
{
    public class DeviceFileInfoResult : DeviceOperationResult, IResult
    {
        public uint SlotNumber { get; private set; }

        public uint FileId { get; private set; }

        public uint FileSize { get; private set; }

        public uint FileCRC { get; private set; }

        public static DeviceFileInfoResult GenerateSuccess(uint slotNumber, uint fileId, uint fileSize, uint fileCRC)
        {
            return new DeviceFileInfoResult()
            {
                Ok = true,
                SlotNumber = slotNumber,
                FileId = fileId,
                FileSize = fileSize,
                FileCRC = fileCRC
            };
        }

        public static IResult GenerateFail(IDatagram datagram, string message)
        {
            return new DeviceFileInfoResult()
            {
                Ok = false,
                ErrorType = datagram != null ? datagram.Status : DeviceOperationErrorType.CommunicationError,
                Message = message
            };
        }
    }
}
