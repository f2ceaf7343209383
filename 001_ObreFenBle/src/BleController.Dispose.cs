/*
 * Stops the search first, then, while holding semaphoreSlim, disposes each registered device and
 * empties the registry; ToList gives the loop a snapshot of the values.
 */
using System.Linq;

namespace ObreFen.Ble
{
    public partial class BleController
    {
        public void Dispose()
        {
            StopSearch();

            semaphoreSlim.Wait();
            try
            {
                foreach (var device in _registeredDevices.Values.ToList())
                {
                    device.Dispose();
                }

                _registeredDevices.Clear();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
