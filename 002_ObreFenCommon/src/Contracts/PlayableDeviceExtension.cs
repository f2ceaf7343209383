namespace ObreFen.Common.Extensions
{
    public static class PlayableDeviceExtension
    {
        /// <summary>
        /// Whether a device can join a game: its parameters are read and it is still connected.
        /// </summary>
        public static bool AvailableForGame(this IPlayableDeviceContract device)
        {
            return device != null && device.IsInitialized
                && device.DeviceState != DeviceStateEnum.Lost
                && device.DeviceState != DeviceStateEnum.Disconnected
                && device.DeviceState != DeviceStateEnum.Failed;
        }
    }
}
