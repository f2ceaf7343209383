/*
 * Callbacks the view models hand to each other: a device's statistic reading state, a request to
 * replace a device, a team's name, colour or avatar change, the scenario chosen on the scenario
 * screen, and the rule that keeps one parameter consistent with others.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public delegate void StatisticReadingStateCallback(DeviceStatisticReadingModel model);

    public delegate void ReplaceDeviceCallback(DeviceViewModel device);

    public delegate void TeamNameChangedCallback(TeamViewModel team, string oldName, string newName);

    public delegate void TeamColorChangedCallback(TeamViewModel team, TeamValue oldColor, TeamValue newColor);

    public delegate void TeamAvatarChangedCallback(TeamViewModel team, int oldIndex, int newIndex);

    public delegate void SelectedScenarioDelegate(IScenarioDataContract scenario);

    public delegate void DependencyHandler(IParameterContractBase sender, IParameterViewModelBase target, IParameterViewModelBase[] sources);

    public class DeviceStatisticReadingModel
    {
        public DeviceStatisticReadingModel(PhysicalAddress deviceUniqueId, DeviceStatisticReadingStatus status)
        {
            DeviceUniqueId = deviceUniqueId;
            Status = status;
        }

        public PhysicalAddress DeviceUniqueId { get; }
        public DeviceStatisticReadingStatus Status { get; }
    }

    public enum ControlLayoutType
    {
        Left,
        Right
    }

    public enum WeaponLayoutType
    {
        OneWeapon,
        TwoWeapons
    }

    public enum ScreenStreamScaleType
    {
        ExtraSmall = 1,
        Small = 2,
        Medium = 3,
        Normal = 4
    }

    public interface IAnimatedItemsControlVisibilityControllable
    {
        bool IsVisibleInAnimatedItemsControl { get; set; }
    }
}
