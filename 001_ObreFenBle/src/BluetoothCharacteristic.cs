/*
 * Wraps one GATT characteristic together with the service it came from, so callers can read and
 * write it without handling WinRT status values. Reads bypass the system cache. Writes first
 * request access to the service and then use write-with-response. A failed status or any exception
 * becomes an empty array or false instead of propagating.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace ObreFen.Ble
{
    public class BluetoothCharacteristic
    {
        public GattCharacteristic Characteristic { get; }
        public GattDeviceService Service { get; }

        public Guid Uuid => this.Characteristic.Uuid;

        public BluetoothCharacteristic(GattDeviceService service, GattCharacteristic characteristic)
        {
            this.Characteristic = characteristic;
            this.Service = service;
        }

        public override string ToString()
        {
            return this.Characteristic.Uuid.ToString();
        }

        /// <summary>
        /// Guid.ToByteArray stores the first group little-endian, so bytes 0 and 1 hold its low 16
        /// bits: for 0000180f-... they are 0x0F and 0x18, which combine to 0x180F.
        /// </summary>
        private ushort ConvertUuidToShortId(Guid uuid)
        {
            var uuidBytes = uuid.ToByteArray();
            return (ushort)((uuidBytes[0]) | (uuidBytes[1] << 8));
        }

        public async Task<byte[]> ReadValue()
        {
            try
            {
                // Uncached makes the read go to the device instead of returning a value Windows
                // held from earlier.
                var result = await this.Characteristic.ReadValueAsync(BluetoothCacheMode.Uncached);

                if (result.Status == GattCommunicationStatus.Success)
                {
                    return result.Value.ToArray();
                }

                // An empty array stands for both a non-success status and a thrown exception.
                return new byte[] { };
            }
            catch
            {
                return new byte[] { };
            }
        }

        public async Task<bool> WriteValue(byte[] data)
        {
            try
            {
                var writer = new DataWriter();
                writer.WriteBytes(data);

                // Access is requested on every write, and anything other than Allowed returns
                // false without sending data.
                var accessStatus = await this.Service.RequestAccessAsync();
                if (accessStatus == DeviceAccessStatus.Allowed)
                {
                    var result = await this.Characteristic.WriteValueWithResultAsync(writer.DetachBuffer(), GattWriteOption.WriteWithResponse);
                    return result.Status == GattCommunicationStatus.Success;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
