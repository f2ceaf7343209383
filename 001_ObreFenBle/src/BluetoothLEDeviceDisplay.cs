/*
 * Represents a device seen through BLE advertisements and connects on demand to its GATT service
 * to read or write Wi-Fi settings. Initialize and WriteWifiSettings both go through
 * InitializeDevice, which opens the device by Bluetooth address and selects the service whose UUID
 * matches the protocol version. Characteristics are then looked up by an 8-hex-digit suffix and
 * cached in Characteristics. After each operation a one-shot timer releases the device and service
 * and clears the connected flag, so the next call reconnects. Several other device members throw
 * NotSupportedException or return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreFen.Common;
using System.Net.NetworkInformation;
using System.Timers;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace ObreFen.Ble
{
    public class BluetoothLEDeviceDisplay : IDevice
    {
        /// <summary>
        /// Fills every displayed property with random values and marks the instance emulated; it
        /// opens no Bluetooth connection and sets no BluetoothAddress.
        /// </summary>
        private BluetoothLEDeviceDisplay()
        {
            var deviceName = $"BLE Device Name #{RandomProvider.GetInt(1, 100)}";
            var macAddress = Common.Extensions.RandomMACAddressGenerator.GenerateMACAddress();
            var rssi = RandomProvider.GetInt(1, 101);
            var version = ProtocolVersion.AvailableVersions[RandomProvider.GetInt(0, ProtocolVersion.AvailableVersions.Length)];
            var wifiSsid = $"WiFi_SSID_{RandomProvider.GetInt(1, 100)}";

            DeviceName = deviceName;
            MacAddress = macAddress;
            Rssi = rssi;
            Version = version;
            WifiSsid = wifiSsid;
            IsEmulated = true;
        }

        private string _deviceName = "";
        private DeviceStateEnum _deviceState;

        private BluetoothLEDevice _device;
        private GattDeviceService _service;

        /// <summary>
        /// Holds the pending auto-release timer; StartTimer replaces it, and StopTimer stops and
        /// disposes it.
        /// </summary>
        private Timer _disposeDeviceTimer;
        /// <summary>
        /// Delays in milliseconds before the connection is released: 60 s after Initialize and 20 s
        /// after a Wi-Fi save.
        /// </summary>
        private const int DISPOSE_DELAY_AFTER_INIT = 60000;
        private const int DISPOSE_DELAY_AFTER_SAVE = 20000;

        /// <summary>
        /// These are the last eight hex digits of characteristic UUIDs. They serve as keys in
        /// Characteristics and are appended to the service UUID prefix by
        /// AddCharacteristic(service, id).
        /// </summary>
        public const string WIFI_SSID_CHARACTERISTIC_ID = "04010002";
        public const string WIFI_KEY_CHARACTERISTIC_ID = "04010003";
        public const string WIFI_ENABLE_CHARACTERISTIC_ID = "00000001";
        public const string MAC_CHARACTERISTIC_ID = "03000005";

        /// <summary>
        /// Keyed by the last eight hex digits of each characteristic UUID; DisposeBleDevice does
        /// not clear it.
        /// </summary>
        public Dictionary<string, BluetoothCharacteristic> Characteristics = new Dictionary<string, BluetoothCharacteristic>();

        public ProtocolVersion Version { get; }
        public int Rssi { get; }

        public string DeviceName
        {
            get => this._deviceName;
            // Raises Found on every assignment, even an unchanged name, whereas DeviceState raises
            // only on a real change.
            set
            {
                this._deviceName = value;
                DeviceStateChanged?.Invoke(DeviceStateEnum.Found);
            }
        }

        public string WifiSsid { get; set; }
        public PhysicalAddress MacAddress { get; set; }

        public DeviceConnectionType ConnectionType => DeviceConnectionType.Bluetooth;
        public bool IsEmulated { get; }
        /// <summary>
        /// Always true; the real GATT connection state is IsDeviceInitializedInner, which
        /// InitializeDevice sets and DisposeBleDevice clears.
        /// </summary>
        public bool IsInitialized { get; } = true;

        public bool IsDeviceInitializedInner
        {
            get;
            protected set;
        }

        public bool IsLegacyDevice => false;


        public DeviceType Type => DeviceType.Undefined;


        public DeviceStateEnum DeviceState
        {
            get => this._deviceState;
            private set
            {
                // Skipping equal values keeps subscribers from receiving repeated notifications
                // for the same state.
                if (this._deviceState == value)
                {
                    return;
                }

                this._deviceState = value;
                DeviceStateChanged?.Invoke(this._deviceState);
            }
        }

        public DateTime LastAdvertisementTime { get; protected set; }
        public ulong BluetoothAddress { get; protected set; }

        public event Action<DeviceStateEnum> DeviceStateChanged;
        public event Action<ISlotContract, bool> SlotStateChanged;
        public event Action<IDeviceUpdateArguments> DeviceUpdated;

        public ILog DeviceLog => null;
        
        public void Dispose()
        {
            this.StopTimer();
            this.DisposeBleDevice();
        }

        /// <summary>
        /// Built from an advertisement's address, protocol version and signal strength; no
        /// connection opens until Initialize or WriteWifiSettings is called.
        /// </summary>
        public BluetoothLEDeviceDisplay(ulong bluetoothAddress, ProtocolVersion version, int rssi)
        {
            Version = version;
            Rssi = rssi;
            this.DeviceState = DeviceStateEnum.Found;
            this.LastAdvertisementTime = DateTime.Now;
            BluetoothAddress = bluetoothAddress;
        }

        public static BluetoothLEDeviceDisplay GetRandom()
        {
            return new BluetoothLEDeviceDisplay();
        }

        public void AddCharacteristic(BluetoothCharacteristic characteristic)
        {
            // Guid.ToString gives 36 characters in 8-4-4-4-12 form, so Substring(28) keeps the
            // last 8 hex digits. For a UUID ending in 000004010002 the key is 04010002. An
            // existing key is overwritten, so the most recently added characteristic wins.
            var i = characteristic.Uuid.ToString().Substring(28);
            if (this.Characteristics.ContainsKey(i))
            {
                this.Characteristics[i] = characteristic;
                return;
            }

            this.Characteristics.Add(i, characteristic);
        }

        public async Task<BluetoothCharacteristic> GetCharacteristic(string input)
        {
            // Returns null for an unknown key; nothing is awaited, so the task completes
            // synchronously.
            return this.Characteristics.ContainsKey(input)
                ? this.Characteristics[input]
                : null;
        }

        public async Task<bool> Initialize(IProgressNotifyModel progress)
        {
            try
            {
                // The finally block hides the indicator on every exit path.
                progress.ShowLoadingIndicator(TimeSpan.FromSeconds(30));
                // On success it fetches the SSID characteristic, decodes its value as UTF-8 into
                // WifiSsid, and schedules the 60 s release.
                if (await InitializeDevice())
                {
                    await this.AddCharacteristic(this._service, WIFI_SSID_CHARACTERISTIC_ID);

                    var value = new byte[] { };
                    if (this.Characteristics[WIFI_SSID_CHARACTERISTIC_ID] != null)
                    {
                        value = await this.Characteristics[WIFI_SSID_CHARACTERISTIC_ID].ReadValue();
                        this.WifiSsid = System.Text.Encoding.UTF8.GetString(value);

                    }

                    StartTimer(DISPOSE_DELAY_AFTER_INIT);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                progress.HideLoadingIndicator();
                this.IsDeviceInitializedInner = false;
                return false;
            }
            finally
            {
                progress.HideLoadingIndicator();
            }
        }

        private async Task<bool> InitializeDevice()
        {
            // Reuses the open connection until DisposeBleDevice clears the flag.
            if (this.IsDeviceInitializedInner)
            {
                return true;
            }

            this._device = await BluetoothLEDevice.FromBluetoothAddressAsync(this.BluetoothAddress);

            // Services are fetched uncached, so the current service table of the device is used.
            var result = await this._device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
            if (result.Status == GattCommunicationStatus.Success)
            {
                // Only the service whose UUID equals the protocol version's BleServiceUuid is
                // used; if it is absent the method returns false and the flag stays unset.
                this._service = result.Services.FirstOrDefault(x => x.Uuid == this.Version.BleServiceUuid);
                if (this._service == null)
                {
                    return false;
                }

                this.IsDeviceInitializedInner = true;
                return true;
            }


            return false;
        }

        public async Task AddCharacteristic(GattDeviceService service, string id)
        {
            try
            {
                var accessStatus = await service.RequestAccessAsync();
                if (accessStatus == DeviceAccessStatus.Allowed)
                {
                    // Characteristic UUIDs share the first 28 characters of the service UUID
                    // string and differ only in the last 8, so the prefix plus id forms the full
                    // UUID. Each match is stored through the other overload and keyed by that same
                    // id.
                    var characteristicGuid = new Guid(service.Uuid.ToString().Substring(0, 28) + id);
                    var result = await service.GetCharacteristicsForUuidAsync(characteristicGuid, BluetoothCacheMode.Uncached);

                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        foreach (var characteristic in result.Characteristics)
                        {
                            this.AddCharacteristic(new BluetoothCharacteristic(service, characteristic));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during access or lookup marks the device Lost instead of
                // propagating to the caller.
                this.DeviceState = DeviceStateEnum.Lost;
            }
        }

        public async Task<IResult> WriteWifiSettings(string ssid, string password, IProgressNotifyModel progress)
        {
            try
            {
                // Stopping the timer first prevents the connection from being released during the
                // write sequence.
                this.StopTimer();
                progress.ShowLoadingIndicator(TimeSpan.FromSeconds(30));
                var initializeResult = await InitializeDevice();
                var writingResult = false;

                if (initializeResult && this._service != null)
                {
                    // All three characteristics are fetched fresh from the service before writing,
                    // replacing any cached entries.
                    await this.AddCharacteristic(this._service, WIFI_SSID_CHARACTERISTIC_ID);
                    await this.AddCharacteristic(this._service, WIFI_KEY_CHARACTERISTIC_ID);
                    await this.AddCharacteristic(this._service, WIFI_ENABLE_CHARACTERISTIC_ID);

                    var wifienabled = await this.GetCharacteristic(WIFI_ENABLE_CHARACTERISTIC_ID);
                    if (wifienabled == null)
                    {
                        StartTimer(DISPOSE_DELAY_AFTER_SAVE);
                        return Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrorSaveBle"));
                    }

                    // Wi-Fi is switched off with 0 before the SSID and key are changed, and
                    // switched on with 1 only after both of those writes succeed.
                    writingResult = await wifienabled.WriteValue(new byte[] { 0x0 });

                    // TrimEnd removes trailing NUL characters before UTF-8 encoding, so padded
                    // strings are sent without them.
                    writingResult = await (await this.GetCharacteristic(WIFI_SSID_CHARACTERISTIC_ID)).WriteValue(System.Text.Encoding.UTF8.GetBytes(ssid.TrimEnd(Convert.ToChar(0))));
                    if (!writingResult)
                    {
                        return Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrorSaveBleSSID"));
                    }

                    writingResult = await (await this.GetCharacteristic(WIFI_KEY_CHARACTERISTIC_ID)).WriteValue(System.Text.Encoding.UTF8.GetBytes(password.TrimEnd(Convert.ToChar(0))));
                    if (!writingResult)
                    {
                        return Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrorSaveBlePassword"));
                    }

                    writingResult = await wifienabled.WriteValue(new byte[] { 0x01 });

                    // Reading the SSID back refreshes WifiSsid with the value the device now
                    // holds.
                    var value = await (await this.GetCharacteristic(WIFI_SSID_CHARACTERISTIC_ID))?.ReadValue();
                    this.WifiSsid = System.Text.Encoding.UTF8.GetString(value);

                    StartTimer(DISPOSE_DELAY_AFTER_SAVE);

                    // The outcome reported here depends on the final enable write.
                    return !writingResult ? Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrorSaveBle")) : Result.GenerateSuccess();
                }

                StartTimer(DISPOSE_DELAY_AFTER_SAVE);

                return Result.GenerateFail("Unable to reach BLE service");
            }
            catch (Exception ex)
            {
                // Exceptions mark the device Lost and return their message as the failure text.
                this.DeviceState = DeviceStateEnum.Lost;
                return Result.GenerateFail(ex.Message);
            }
            finally
            {
                progress.HideLoadingIndicator();
            }
        }

        public void SubmitAdvertisement()
        {
            // DisposeBleDevice also calls this method, so releasing the connection counts as
            // recent activity.
            this.LastAdvertisementTime = DateTime.Now;
        }

        private void StartTimer(int timeout)
        {
            // Stopping the previous timer first means that at most one release is pending at a
            // time.
            this.StopTimer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, and with AutoReset false
            // it fires once after the given number of milliseconds.
            this._disposeDeviceTimer = new Timer(timeout);
            this._disposeDeviceTimer.Elapsed += (s, e) =>
            {
                this.DisposeBleDevice();
            };

            this._disposeDeviceTimer.AutoReset = false;
            this._disposeDeviceTimer.Enabled = true;
        }

        private void StopTimer()
        {
            this._disposeDeviceTimer?.Stop();
            this._disposeDeviceTimer?.Dispose();
        }

        public void DisposeBleDevice()
        {
            // The GATT session is disposed only while it is active, before the service and the
            // device themselves are disposed.
            if (this._service?.Session?.SessionStatus == GattSessionStatus.Active)
            {
                this._service?.Session?.Dispose();
            }

            this._service?.Dispose();
            this._service = null;
            this._device?.Dispose();
            this._device = null;

            StopTimer();
            // Clearing the flag forces InitializeDevice to reconnect on the next operation.
            this.IsDeviceInitializedInner = false;

            this.SubmitAdvertisement();
        }

        public override string ToString()
        {
            return $"{ConnectionType} {DeviceName} ({MacAddress}, {WifiSsid})";
        }

        /// <summary>
        /// This member and those below are not supported on this device type and throw
        /// NotSupportedException, apart from the fixed firmware text and the empty Log.
        /// </summary>
        public bool UpdateDeviceValues()
        {
            throw new NotSupportedException();
        }

        public string GetFirmwareInfo()
        {
            return "No information";
        }

        public IResult WriteFile(ByteBuffer data, uint slotType, uint fileId, FileDataType fileDataType)
        {
            throw new NotSupportedException();
        }

        public IResult WriteParams(IEnumerable<KeyValuePair<byte, byte[]>> parameterValues)
        {
            throw new NotSupportedException();
        }

        public List<IDeviceContract> GetCopies(int count)
        {
            throw new NotSupportedException();
        }

        public IPlayableDeviceContract AsPlayableDevice()
        {
            throw new NotSupportedException();
        }

        public void Log(string message, Common.Log.LogMessageType type)
        {
        }
    }
}
