/*
 * Lists the states used to track starting and stopping a game on a device, including repeat values
 * and an externally stopped value.
 */
namespace ObreFen.Server
{
    enum DeviceGameProcessingStatus
    {
        Starting,
        StartingRepeat,
        Started,
        Stopping,
        StoppingRepeat,
        Stopped,
        StoppedExternal
    }
}
