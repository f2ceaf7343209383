/*
 * Lists the connected alpha devices for display. Each navigation fetches the devices from the
 * service, wraps each one in a DeviceViewModel with no parameter source, and replaces DeviceList
 * as a whole. Changing the selected device keeps the slot number that was chosen on the previous
 * device. Leaving the view does nothing.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;
using System.Linq;

namespace ObreFen.WPF.ViewModel
{
    class AboutDevicesViewModel : NavigationViewModel
    {
        readonly IObreFenService _service;

        public AboutDevicesViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;
        }

        private WpfObservableRangeCollection<DeviceViewModel> _deviceList;
        public WpfObservableRangeCollection<DeviceViewModel> DeviceList
        {
            get { return _deviceList; }
            set { SetField(ref _deviceList, value); }
        }

        private DeviceViewModel _selectedDevice;
        public DeviceViewModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // The slot number is read before SetField replaces the old device; with no
                // previous selection or slot, 0 is passed to the new device.
                var slotNumber = _selectedDevice?.SelectedSlot?.SlotNumber ?? 0u;
                SetField(ref _selectedDevice, value);
                _selectedDevice?.SelectSlotByNumber(slotNumber);
            }
        }

        /// <summary>
        /// The new collection is assigned only after the await finishes, so the old list stays
        /// bound while the service call runs.
        /// </summary>
        public async override void Navigated(INavigationArguments navigationArgs)
        {
            var virtualDevices = await _service.GetConnectedAlphaDevices();

            var deviceViewModels = virtualDevices.Select(x => new DeviceViewModel(x, ParametersSourceType.None, _service, _navigationController)).ToList();

            DeviceList = new WpfObservableRangeCollection<DeviceViewModel>(deviceViewModels, true);
        }

        public override void NavigatedFrom()
        {
        }
    }
}
