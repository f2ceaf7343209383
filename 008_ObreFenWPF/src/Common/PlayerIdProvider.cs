/*
 * Gives each hardware address one player number from a shared pool, and returns the same number
 * while that address holds it. Every read and write of the address map happens under one lock.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading;

namespace ObreFen.WPF.Common
{
    public class PlayerIdProvider
    {
        private static PlayerIdProvider _instance;

        public static PlayerIdProvider Instance => LazyInitializer.EnsureInitialized(ref _instance);

        private readonly object _lockObj = new object();

        private readonly List<ushort> _allowedPlayerIds;

        public PlayerIdProvider()
        {
            // Range(1, 65534) yields 1 through 65534, so 0 and 65535 are never handed out.
            _allowedPlayerIds = Enumerable.Range(1, 65534).Select(b => (ushort) b).ToList();
        }

        private Dictionary<PhysicalAddress, ushort> _reservedIds = new Dictionary<PhysicalAddress, ushort>();

        public ushort GetPlayerId(PhysicalAddress deviceId)
        {
            lock (_lockObj)
            {
                if (_reservedIds.ContainsKey(deviceId))
                    return _reservedIds[deviceId];

                // Takes the lowest free number: with 1 and 3 reserved, Except leaves 2, 4, 5 and
                // so on, and First returns 2. When all 65534 numbers are taken, First throws
                // InvalidOperationException.
                var availableId = _allowedPlayerIds.Except(_reservedIds.Values).ToList().First();
                _reservedIds[deviceId] = availableId;
                return availableId;
            }
        }

        public void ReleasePlayerId(PhysicalAddress deviceId)
        {
            lock (_lockObj)
            {
                // Releasing an unknown address does nothing; a removed number can be handed out
                // again by GetPlayerId.
                if (!_reservedIds.ContainsKey(deviceId))
                    return;

                _reservedIds.Remove(deviceId);
            }
        }

        public void ReassignPlayerId(PhysicalAddress oldDeviceId, PhysicalAddress newDeviceId)
        {
            lock (_lockObj)
            {
                if (!_reservedIds.ContainsKey(oldDeviceId))
                    return;

                ushort value = _reservedIds[oldDeviceId];
                _reservedIds.Remove(oldDeviceId);
                // If newDeviceId already held a number, this overwrites it and that number goes
                // back to the pool.
                _reservedIds[newDeviceId] = value;
            }
        }
    }
}
