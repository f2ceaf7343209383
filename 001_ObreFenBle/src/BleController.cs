/*
 * Discovers Bluetooth LE devices from their advertisements, keeps a registry of them keyed by
 * Bluetooth address, and raises found and lost events. Each advertisement goes to
 * Watcher_Received. It matches the advertised service UUIDs against known protocol versions,
 * creates a display record, and for V11 builds a MAC address from manufacturer data. A background
 * loop started by the constructor drops uninitialized devices that have gone quiet. Both paths
 * touch the registry only while holding one static semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;

namespace ObreFen.Ble
{
    public partial class BleController : IDisposable
    {
        /// <summary>
        /// Pause between registry sweeps, in milliseconds.
        /// </summary>
        private const int CHECK_CONNECTION_PERIOD = 5000;
        /// <summary>
        /// Time since a device's last advertisement, in milliseconds, after which the sweep drops
        /// it.
        /// </summary>
        private const int DISCONNECTION_PERIOD = 20000;

        /// <summary>
        /// Static, so a single permit serializes registry access across every BleController
        /// instance, not just this one.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        private Dictionary<ulong, BluetoothLEDeviceDisplay> _registeredDevices =
            new Dictionary<ulong, BluetoothLEDeviceDisplay>();

        public event Action<BluetoothLEDeviceDisplay> OnBleDeviceFound;
        public event Action<BluetoothLEDeviceDisplay> OnBleDeviceLost;

        private readonly BluetoothLEAdvertisementWatcher _bluetoothLEAdvertisemenetWatcher;
        /// <summary>
        /// Keyed by UUID prefix, so versions whose service UUIDs differ only in the last eight hex
        /// digits share one key.
        /// </summary>
        private readonly ILookup<string, ProtocolVersion> _allowedServicesUuids;
        /// <summary>
        /// List order decides which key wins when an advertisement carries several matching UUIDs.
        /// </summary>
        private readonly List<string> _allowedServicesKeys;
        private readonly object _listLock = new object();
        private readonly CancellationTokenSource _cancellationToken;
        private readonly ILog _serverLog;

        public DeviceWatcher DeviceWatcher { get; }

        /// <summary>
        /// Set by StartSearch and cleared only in Watcher_Stopped, so it stays true until the
        /// platform reports that the watcher has stopped.
        /// </summary>
        private bool _isSearchInProgress = false;

       

        public BleController(ILog serverLog, CancellationTokenSource cancellationToken,
            BluetoothLEScanningMode scanningMode = BluetoothLEScanningMode.Active)
        {
            _serverLog = serverLog;
            _cancellationToken = cancellationToken;

            _bluetoothLEAdvertisemenetWatcher = new BluetoothLEAdvertisementWatcher();
            _bluetoothLEAdvertisemenetWatcher.ScanningMode = scanningMode;
            _bluetoothLEAdvertisemenetWatcher.Received += Watcher_Received;
            _bluetoothLEAdvertisemenetWatcher.Stopped += Watcher_Stopped;

            DeviceWatcher = DeviceInformation.CreateWatcher();
            DeviceWatcher.Added += DeviceAdded;
            DeviceWatcher.Updated += DeviceUpdated;
            
            // The first 28 characters of the 36-character GUID string cover everything up to the
            // last eight hex digits of the final group.
            _allowedServicesUuids = ProtocolVersion.AvailableVersions.ToLookup(k => k.BleServiceUuid.ToString().Substring(0, 28));
            _allowedServicesKeys = ProtocolVersion.AvailableVersions.Select(k => k.BleServiceUuid.ToString().Substring(0, 28)).Distinct().ToList();

            // The sweep starts at construction, before any search has begun.
            RunConnectionCheckingTask();
        }

        private void DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
           
        }

        private void DeviceAdded(DeviceWatcher sender, DeviceInformation args)
        {
            
        }


        public void StartSearch()
        {
            // Repeated starts are ignored while the flag is set.
            if (_isSearchInProgress)
            {
                return;
            }

            _isSearchInProgress = true;
            _bluetoothLEAdvertisemenetWatcher.Start();
        }

        public void StopSearch()
        {
            if (!_isSearchInProgress)
            {
                return;
            }

            // The flag is not reset here; the Stopped event clears it.
            _bluetoothLEAdvertisemenetWatcher.Stop();
        }

        private async void Watcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            if (sender != _bluetoothLEAdvertisemenetWatcher)
            {
                return;
            }  

            // The handler is async void, so the try block logs its failures instead of letting
            // them escape.
            await semaphoreSlim.WaitAsync();

            try
            {
                // Known device: fill in its name once if it is still empty, then raise the found
                // event again on every advertisement.
                if (_registeredDevices.ContainsKey(args.BluetoothAddress))
                {
                    if (!string.IsNullOrEmpty(args.Advertisement.LocalName) && string.IsNullOrEmpty(_registeredDevices[args.BluetoothAddress].DeviceName))
                    {
                        _registeredDevices[args.BluetoothAddress].DeviceName = args.Advertisement.LocalName;
                    }
                    

                    _registeredDevices[args.BluetoothAddress].SubmitAdvertisement();
                    OnBleDeviceFound?.Invoke(_registeredDevices[args.BluetoothAddress]);
                    return;
                }

                    // Pairs every allowed key with every advertised UUID and takes the first key
                    // that some UUID string starts with, or null. Unmatched devices are not
                    // stored, so they are tested again on each advertisement.
                    var firstKey = _allowedServicesKeys.SelectMany(allowedServiceKey =>
                        args.Advertisement.ServiceUuids,
                        (allowedServiceKey, serviceId) => new { allowedServiceKey, serviceId })
                        .Where(e => e.serviceId.ToString().StartsWith(e.allowedServiceKey))
                        .Select(e => e.allowedServiceKey)
                        .FirstOrDefault();



                if (firstKey != null)
                {
                    // If several versions share this prefix, the first one in the lookup is used.
                    var protocolVersion = _allowedServicesUuids[firstKey].First();

                    var device = new BluetoothLEDeviceDisplay(args.BluetoothAddress, protocolVersion, args.RawSignalStrengthInDBm);

                    System.Net.NetworkInformation.PhysicalAddress tempAddress = null;

                    if (protocolVersion == ProtocolVersion.V11)
                    {
                        
                        // Only the first manufacturer section is used; the address is the company
                        // ID bytes followed by its payload.
                        var manufacturerData = args.Advertisement.ManufacturerData.FirstOrDefault();

                        if (manufacturerData != null)
                        {
                            tempAddress = new System.Net.NetworkInformation.PhysicalAddress(DeviceExtension.ConcatArrays(BitConverterEx.ToBytes(manufacturerData.CompanyId), ReadFromBuffer(manufacturerData.Data)));
                        }

                    }

                   
                    // Stays null for other versions, or when there is no manufacturer data.
                    device.MacAddress = tempAddress;


                    _serverLog.Debug($"Got BLE device {args.BluetoothAddress} MAC {device.MacAddress} {protocolVersion.Name}");

                    
                        // The semaphore is still held, so the ContainsKey check above remains
                        // valid and Add cannot meet a duplicate key.
                        _registeredDevices.Add(args.BluetoothAddress, device);
                        OnBleDeviceFound?.Invoke(device);
                }
            }
            catch (Exception ex)
            {
                // The finally block still releases the semaphore after this return.
                _serverLog.Debug($"Failed to handle BLE advertisement from {args.BluetoothAddress}: {ex}");
                return;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }


        public void RunConnectionCheckingTask()
        {

            // StartNew with an async lambda returns a nested task that is never awaited.
            // Cancellation is checked only at the top of each pass, so a stop takes effect within
            // about one sleep period.
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        await semaphoreSlim.WaitAsync();

                        // Iterates over a copy so devices can be removed from the dictionary
                        // inside the loop.
                        foreach (var availableDevice in _registeredDevices.Values.ToList())
                        {
                            // Initialized devices are never dropped by age.
                            if (!availableDevice.IsDeviceInitializedInner)
                            {
                                // Example: last advertisement at 10:00:00 and a sweep at 10:00:21
                                // gives 21000 ms, which is at least 20000, so the device is
                                // removed and reported lost.
                                if ((DateTime.Now - availableDevice.LastAdvertisementTime).TotalMilliseconds >=
                                    DISCONNECTION_PERIOD)
                                {
                                    _registeredDevices.Remove(availableDevice.BluetoothAddress);
                                    OnBleDeviceLost?.Invoke(availableDevice);
                                }

                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        _serverLog.Debug($"BLE connection check failed: {ex}");
                    }
                    finally
                    {
                        semaphoreSlim.Release();
                    }

                    Thread.Sleep(CHECK_CONNECTION_PERIOD);

                }

            });

        }

        /// <summary>
        /// Copies the buffer into a new array of the same length; an empty buffer gives an empty
        /// array.
        /// </summary>
        byte[] ReadFromBuffer(Windows.Storage.Streams.IBuffer buff)
        {
            byte[] eventArray = new byte[0];

            var reader = Windows.Storage.Streams.DataReader.FromBuffer(buff);
            eventArray = new byte[buff.Length];
            Windows.Storage.Streams.DataReader.FromBuffer(buff).ReadBytes(eventArray);

            return eventArray;

        }


        void Watcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
            // Runs whenever the platform stops the watcher, allowing StartSearch to start it
            // again.
            _isSearchInProgress = false;
        }
    }
}
