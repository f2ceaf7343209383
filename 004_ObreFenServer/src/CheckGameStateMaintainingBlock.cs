/*
 * Maintaining block that, each time it is processed, asks an ObreFenDevice to check its game
 * state. For any other device it does nothing.
 */
using ObreFen.Common;

namespace ObreFen.Server
{
    public class CheckGameStateMaintainingBlock : DeviceMantainingBlockBase
    {
        private readonly ObreFenDevice _alphaDevice;

        public CheckGameStateMaintainingBlock(IPlayableDevice playableDevice)
        {
            // The as cast gives null for devices of other types, and both ProcessInner and
            // ToString accept that null.
            _alphaDevice = playableDevice as ObreFenDevice;
            Priority = 5;
        }

        protected override void ProcessInner()
        {
            if (_alphaDevice == null)
                return;

            _alphaDevice.CheckGameState();
        }

        public override string ToString()
        {
            return "Check game block " + _alphaDevice?.DeviceName;
        }
    }
}
