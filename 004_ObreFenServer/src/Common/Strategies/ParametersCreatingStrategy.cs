/*
 * Picks how parameter type descriptions are parsed from a buffer. Protocol V10 gets the legacy
 * parser, which takes no log; every other version gets the current parser together with the device
 * log.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server.Parameters;

namespace ObreFen.Server.Common.Strategies
{
    class ParametersCreatingStrategy
    {
        public ParametersCreatingStrategy()
        {

        }

        public IParameterTypeDescription CreateParameterTypeDescription(ProtocolVersion version, ByteBuffer buff, DeviceLog log)
        {
            if (version == ProtocolVersion.V10)
            {
                return new LegacyParameterTypeDescription(buff, version);
            }

            return new ParameterTypeDescription(buff, version, log);
        }
    }
}
