/*
 * Backs the terminal log view. It keeps a map of device ids to names for the filter list, with id
 * 0 for the server, and turns commands into calls on the shared TerminalLog instance. The map
 * grows as the service reports new devices and is replaced wholesale by a refresh from the
 * connected-device list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using ObreFen.Common;
using ObreFen.Common.Log;
using ObreFen.Service;

namespace ObreFen.WPF
{
    class TerminalLogViewModel : BaseViewModel
    {
        private readonly IObreFenService _service;

        private object _listLock = new object();
        private Dictionary<uint, string> _deviceFilterList = new Dictionary<uint, string>();
        private uint? _filter;

        public TerminalLog TerminalLogData { get; } = new TerminalLog();

        public RelayCommand ApplyFilterCommand { get; set; }
        public RelayCommand RefreshDeviceListCommand { get; set; }
        public RelayCommand ClearFilterCommand { get; set; }
        public RelayCommand ClearLogCommand { get; set; }
        public RelayCommand CopyLogCommand { get; set; }

        public Dictionary<uint, string> DeviceFilterList
        {
            get => _deviceFilterList;
            set => SetField(ref _deviceFilterList, value);
        }
        public uint? Filter
        {
            get => _filter;
            set { _filter = value; OnPropertyChanged("Filter"); }
        }

        public TerminalLogViewModel(IObreFenService service)
        {
            _service = service;
            _service.DeviceRegistered += OnServerDeviceRegistered;
            _service.DeviceRemoved += OnServerDeviceRemoved;
            DeviceFilterList.Add(0u, "Server");

            ApplyFilterCommand = new RelayCommand(x => ApplyFilter());
            RefreshDeviceListCommand = new RelayCommand(x => RefreshDeviceList());
            ClearFilterCommand = new RelayCommand(x => ClearFilter());
            ClearLogCommand = new RelayCommand(x => ClearLog());
            CopyLogCommand = new RelayCommand(x => CopyLog());
        }

        private void OnServerDeviceRemoved(IDeviceContract device)
        {
        }

        private void OnServerDeviceRegistered(IDeviceContract device)
        {
            // Service events may arrive off the UI thread, so additions are locked and the notice
            // is posted to the UI thread; the dictionary changes in place, so the notice is raised
            // explicitly.
            lock (_listLock)
            {
                // A repeated registration of a known id keeps the existing name.
                if (DeviceFilterList.ContainsKey(LogId(device))==false)
                {
                    DeviceFilterList.Add(LogId(device), device.DeviceName);
                    SyncNotifyExtension.InvokeInUIThread(() => OnPropertyChanged("DeviceFilterList"));
                }
            }
        }

        // The terminal log keys a device's messages by its address's hash.
        private static uint LogId(IDeviceContract device) => (uint)ServerPhysicalAddressComparer.Default.GetHashCode(device.MacAddress);

        public void ApplyFilter()
        {
            TerminalLog.Instance.ApplyFilter(Filter);
        }

        public async void RefreshDeviceList()
        {
            var connectedDevices = await _service.GetConnectedDevices();
            // ToDictionary throws on duplicate ids, and the Add below throws if a connected device
            // already uses id 0.
            var devices = connectedDevices.ToDictionary(LogId, v => v.DeviceName);
            devices.Add(0u, "Server");
            // The new dictionary replaces any names added by registration events while the request
            // was running.
            DeviceFilterList = devices;
        }

        public void ClearFilter()
        {
            // A null Filter means no device is selected; the shared log's own filter is cleared
            // separately.
            Filter = null;
            TerminalLog.Instance.ClearFilter();
        }

        public void ClearLog()
        {
            TerminalLog.Instance.ClearLog();
        }

        public void CopyLog()
        {
            // Copies every message text, one per line; Clipboard.SetText needs an STA thread such
            // as the WPF UI thread.
            var strings = TerminalLog.Instance.TerminalLogMessages.Select(x => x.MessageText).ToList();
            Clipboard.SetText(string.Join(System.Environment.NewLine, strings));
        }
    }
}
