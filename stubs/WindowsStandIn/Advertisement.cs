// Stand-in for Windows.Devices.Bluetooth.Advertisement (WinRT): a watcher that, while started, raises
// Received for every peripheral placed on WindowsStandIn.BleRadio that advertises, once per interval.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Windows.Foundation;
using Windows.Storage.Streams;
using WindowsStandIn;

namespace Windows.Devices.Bluetooth.Advertisement
{
    /// <summary>
    /// Only Active is defined here. WinRT also defines Passive, so code built against this stub
    /// cannot select it.
    /// </summary>
    public enum BluetoothLEScanningMode
    {
        Active = 1
    }

    public sealed class BluetoothLEManufacturerData
    {
        public ushort CompanyId { get; internal set; }
        public IBuffer Data { get; internal set; }
    }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; }
        public IList<Guid> ServiceUuids { get; internal set; }
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; internal set; }
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get; internal set; }
        public short RawSignalStrengthInDBm { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; internal set; }
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        private Timer _scanTimer;

        /// <summary>
        /// The mode is stored, but Scan never reads it, so placed peripherals are reported the same
        /// way whatever it is set to. In WinRT, Active mode also requests scan responses and
        /// Passive mode does not.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start()
        {
            lock (this)
            {
                _scanTimer ??= new Timer(_ => Scan(), null, 0, BleRadio.ADVERTISING_INTERVAL);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                _scanTimer?.Dispose();
                _scanTimer = null;
            }

            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs());
        }

        private void Scan()
        {
            foreach (var p in BleRadio.Advertising())
            {
                Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs
                {
                    BluetoothAddress = p.BluetoothAddress,
                    RawSignalStrengthInDBm = p.Rssi,
                    Advertisement = new BluetoothLEAdvertisement
                    {
                        LocalName = p.LocalName,
                        ServiceUuids = p.ServiceUuids.ToList(),
                        ManufacturerData = p.ManufacturerData.Select(m => new BluetoothLEManufacturerData { CompanyId = m.Key, Data = new Storage.Streams.Buffer(m.Value) }).ToList()
                    }
                });
            }
        }
    }
}
