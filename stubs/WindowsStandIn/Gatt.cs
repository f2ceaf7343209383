// Stand-in for Windows.Devices.Bluetooth and Windows.Devices.Bluetooth.GenericAttributeProfile (WinRT):
// connecting to a peripheral placed on WindowsStandIn.BleRadio, its GATT services and characteristics.
// Reads return the characteristic's value, writes store it and log it on the peripheral; a peripheral
// out of range or a closed session answers Unreachable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using WindowsStandIn;

namespace Windows.Devices.Bluetooth
{
    /// <summary>
    /// Only Uncached is defined, and no method here reads the cache mode it is given, so every read
    /// answers with the peripheral's current value. In WinRT, Cached can answer from the system
    /// cache without reaching the device.
    /// </summary>
    public enum BluetoothCacheMode
    {
        Uncached = 1
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly SimulatedPeripheral _peripheral;
        private readonly GattSession _session = new GattSession();

        private BluetoothLEDevice(SimulatedPeripheral peripheral) { _peripheral = peripheral; }

        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            var peripheral = BleRadio.Find(bluetoothAddress);
            return Task.FromResult(peripheral == null ? null : new BluetoothLEDevice(peripheral));
        }

        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            var reachable = BleRadio.InRange(_peripheral) && _session.SessionStatus == GattSessionStatus.Active;
            return Task.FromResult(new GattDeviceServicesResult
            {
                Status = reachable ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable,
                Services = reachable ? _peripheral.Services.Keys.Select(s => new GattDeviceService(_peripheral, s, _session)).ToList() : new List<GattDeviceService>()
            });
        }

        public void Dispose() => _session.Dispose();
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// WinRT also has ProtocolError and AccessDenied. This stub answers only Success or
    /// Unreachable.
    /// </summary>
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1
    }

    public enum GattWriteOption
    {
        WriteWithResponse = 0
    }

    public enum GattSessionStatus
    {
        Closed = 0,
        Active = 1
    }

    public sealed class GattSession : IDisposable
    {
        public GattSessionStatus SessionStatus { get; private set; } = GattSessionStatus.Active;
        public void Dispose() => SessionStatus = GattSessionStatus.Closed;
    }

    public sealed class GattDeviceServicesResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattDeviceService> Services { get; internal set; }
    }

    public sealed class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; internal set; }
    }

    public sealed class GattReadResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IBuffer Value { get; internal set; }
    }

    public sealed class GattWriteResult
    {
        public GattCommunicationStatus Status { get; internal set; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        internal readonly SimulatedPeripheral Peripheral;
        private bool _disposed;

        internal GattDeviceService(SimulatedPeripheral peripheral, Guid uuid, GattSession session)
        {
            Peripheral = peripheral;
            Uuid = uuid;
            Session = session;
        }

        public Guid Uuid { get; }
        public GattSession Session { get; }

        internal bool Reachable
        {
            get
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                return BleRadio.InRange(Peripheral) && Session.SessionStatus == GattSessionStatus.Active;
            }
        }

        /// <summary>
        /// Always answers Allowed, without any prompt. In WinRT the answer can also be DeniedByUser
        /// or DeniedBySystem.
        /// </summary>
        public Task<DeviceAccessStatus> RequestAccessAsync() => Task.FromResult(DeviceAccessStatus.Allowed);

        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode)
        {
            var reachable = Reachable;
            return Task.FromResult(new GattCharacteristicsResult
            {
                Status = reachable ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable,
                Characteristics = Peripheral.Services[Uuid].Keys.Where(c => reachable && c == characteristicUuid).Select(c => new GattCharacteristic(this, c)).ToList()
            });
        }

        public void Dispose() => _disposed = true;
    }

    public sealed class GattCharacteristic
    {
        private readonly GattDeviceService _service;

        internal GattCharacteristic(GattDeviceService service, Guid uuid)
        {
            _service = service;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public Task<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            var reachable = _service.Reachable;
            return Task.FromResult(new GattReadResult
            {
                Status = reachable ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable,
                Value = reachable ? new Storage.Streams.Buffer(_service.Peripheral.Value(Uuid)) : null
            });
        }

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value, GattWriteOption writeOption)
        {
            var reachable = _service.Reachable;
            if (reachable)
            {
                _service.Peripheral.Write(_service.Uuid, Uuid, value.ToArray());
            }

            return Task.FromResult(new GattWriteResult { Status = reachable ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable });
        }
    }
}
