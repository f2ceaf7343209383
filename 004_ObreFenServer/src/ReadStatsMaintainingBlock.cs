/*
 * Maintaining block that polls a device for one game's statistic events and buffers them until
 * GetEvents drains them. Each pass reads from _lastRecordNumber onward and advances that counter
 * by the number of events received. While a GameFinish event is in the buffer, every successful
 * pass calls SubmitGotEndGameEvent. Its own lock, separate from the base class lock, guards the
 * counter and buffer against concurrent GetEvents calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.Server
{
    public class ReadStatsMaintainingBlock : DeviceMantainingBlockBase
    {
        private readonly IPlayableDevice _playableDevice;
        private readonly Guid _gameId;
        private readonly DateTime _gameStartTime;

        /// <summary>
        /// Count of events received so far; it is passed to ReadGameStatistic so each read
        /// continues after them.
        /// </summary>
        private uint _lastRecordNumber;
        private List<IDeviceEvent> _eventsBuffer = new List<IDeviceEvent>();
        private readonly object _lock = new object();

        public ReadStatsMaintainingBlock(IPlayableDevice playableDevice, Guid gameId, DateTime gameStartTime)
        {
            _playableDevice = playableDevice;
            Priority = 15;
            _gameId = gameId;
            _gameStartTime = gameStartTime;
        }

        protected override void ProcessInner()
        {
            lock (_lock)
            {
                var res = _playableDevice.ReadGameStatistic(_gameId, _gameStartTime, _lastRecordNumber);
                if (res.Ok)
                {
                    // A successful read with no event list leaves everything unchanged; failed
                    // reads are also ignored and retried on a later pass.
                    if (res.Events == null)
                        return;

                    _lastRecordNumber += (uint) res.Events.Count;
                    _eventsBuffer.AddRange(res.Events);

                    // Checks the whole buffer, not just the new events, so the submit repeats
                    // until GetEvents takes the GameFinish event.
                    if (_eventsBuffer.Any(x => x.EventType == DeviceEventType.GameFinish))
                    {
                        _playableDevice.SubmitGotEndGameEvent();
                    }
                }
            }
        }

        public IList<IDeviceEvent> GetEvents()
        {
            lock (_lock)
            {
                // Copies and clears under one lock, so each buffered event is returned by exactly
                // one call.
                var result = _eventsBuffer.ToList();
                _eventsBuffer.Clear();
                return result;
            }
        }

        public override string ToString()
        {
            return "Read stats block " + _playableDevice.DeviceName;
        }
    }
}
