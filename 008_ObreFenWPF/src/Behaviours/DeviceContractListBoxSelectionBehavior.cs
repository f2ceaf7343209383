using ObreFen.Common;

namespace ObreFen.WPF.Behaviours
{
    /// <summary>
    /// Handles Selecting an item in listbox containing Device contracts, by targeting the selected device. 
    /// </summary>
    public class DeviceContractListBoxSelectionBehavior : ListBoxSelectionBehavior<IPlayableDeviceContract>
    {
    }
}
