/*
 * The live statistics of one device in the running game, as the game screens and the finish
 * conditions read them (DeviceGameStatisticViewModel for players, FieldDeviceGameStatisticViewModel
 * for field devices); the device view model follows their changes.
 */
using System.Net.NetworkInformation;
using System.ComponentModel;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public interface IDeviceStatisticProvider : INotifyPropertyChanged
    {
        PhysicalAddress DeviceId { get; }
        DeviceType DeviceType { get; }
        TeamValue TeamColor { get; }
        WeaponType? WeaponType { get; }
        FieldDeviceState FieldState { get; }
        DeviceStatisticReadingStatus StatisticStatus { get; }
        bool IsPlayerAlive { get; }
        IDeviceCurrentStateData CurrentState { get; }
    }
}
