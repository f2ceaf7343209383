/*
 * Reuses the V11 factory for protocol V11_1 by switching ApplicableVersion in its constructor, so
 * every inherited request also carries V11_1. Registration sends only the 16-byte server id and
 * ignores RecvTime. Game start is sent as a millisecond offset from now instead of an absolute
 * time.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Net;

namespace ObreFen.Server.Common.Strategies
{
    class V11_1DataFactory : V11DataFactory
    {
        public V11_1DataFactory()
            : base()
        {
            this.ApplicableVersion = ProtocolVersion.V11_1;
        }

        override public IDatagram CreateRegistRequest(
            Guid serverId, ProtocolVersion version, 
            IPEndPoint endPoint, byte packId, 
            CommunicationDataParameters dataParameters)
        {
            return CreateDatagram(endPoint,
                CommandType.Registration,
                packId,
                serverId.ToByteArray(),
                null);
        }
        override public IDatagram CreateStartGameRequest(IPEndPoint endPoint, byte packId, Guid gameId, DateTime startTime, TimeSpan gameDuration, CommunicationDataParameters dataParameters = null)
        {
            // The offset is signed: a start 5 s ahead gives 5000 and one 2 s past gives -2000.
            // Unlike V11, the duration is not shortened.
            var realStart = startTime - DateTime.UtcNow;

            var startGame = (int)realStart.TotalMilliseconds;
            var duration = (uint)gameDuration.TotalSeconds;

            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    gameId.ToByteArray(),
                    BitConverterEx.ToBytes(startGame),
                    BitConverterEx.ToBytes(duration)
                });
            return CreateDatagram(endPoint, CommandType.StartGame,
                packId, specificData, dataParameters);

        }
    }
}
