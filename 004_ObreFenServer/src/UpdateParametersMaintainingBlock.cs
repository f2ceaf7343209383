/*
 * Maintaining block with priority 10 that asks its device to read its parameters each time it is
 * processed while switched on.
 */
using ObreFen.Common;

namespace ObreFen.Server
{
    public class UpdateParametersMaintainingBlock : DeviceMantainingBlockBase
    {
        private readonly IPlayableDevice _playableDevice;

        public UpdateParametersMaintainingBlock(IPlayableDevice playableDevice)
        {
            _playableDevice = playableDevice;
            Priority = 10;
        }

        protected override void ProcessInner()
        {
            _playableDevice.ReadParams();
        }

        public override string ToString()
        {
            return "Read params block " + _playableDevice.DeviceName;
        }
    }
}
