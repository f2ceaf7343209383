// Stand-in for the Bluetooth LE radio and the peripherals in its range (net10.0 flavour only): a test or a
// run places simulated peripherals here; the watchers, BluetoothLEDevice and the GATT types below read them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsStandIn
{
    public static class BleRadio
    {
        public const int ADVERTISING_INTERVAL = 100;
        private static readonly List<SimulatedPeripheral> _inRange = new List<SimulatedPeripheral>();

        public static void Place(SimulatedPeripheral peripheral)
        {
            lock (_inRange) { _inRange.Add(peripheral); }
        }

        public static void Remove(SimulatedPeripheral peripheral)
        {
            lock (_inRange) { _inRange.Remove(peripheral); }
        }

        public static SimulatedPeripheral Find(ulong bluetoothAddress)
        {
            lock (_inRange) { return _inRange.LastOrDefault(p => p.BluetoothAddress == bluetoothAddress); }
        }

        public static bool InRange(SimulatedPeripheral peripheral)
        {
            lock (_inRange) { return _inRange.Contains(peripheral); }
        }

        internal static List<SimulatedPeripheral> Advertising()
        {
            lock (_inRange) { return _inRange.Where(p => p.Advertising).ToList(); }
        }
    }

    public class SimulatedPeripheral
    {
        public ulong BluetoothAddress { get; set; }
        public string LocalName { get; set; } = "";
        public short Rssi { get; set; } = -60;
        public volatile bool Advertising = true;
        public List<Guid> ServiceUuids { get; } = new List<Guid>();
        public Dictionary<ushort, byte[]> ManufacturerData { get; } = new Dictionary<ushort, byte[]>();
        // GATT: service uuid -> characteristic uuid -> current value
        public Dictionary<Guid, Dictionary<Guid, byte[]>> Services { get; } = new Dictionary<Guid, Dictionary<Guid, byte[]>>();
        public List<KeyValuePair<Guid, byte[]>> Writes { get; } = new List<KeyValuePair<Guid, byte[]>>();

        public void AddService(Guid service, params Guid[] characteristics)
        {
            Services[service] = characteristics.ToDictionary(c => c, c => new byte[0]);
        }

        public byte[] Value(Guid characteristic)
        {
            lock (this) { return Services.Values.First(s => s.ContainsKey(characteristic))[characteristic]; }
        }

        internal void Write(Guid service, Guid characteristic, byte[] value)
        {
            lock (this)
            {
                Services[service][characteristic] = value;
                Writes.Add(new KeyValuePair<Guid, byte[]>(characteristic, value));
            }
        }
    }
}
