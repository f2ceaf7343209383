/*
 * Result of a statistics request. On success, Ok is true, Events is never null and CanContinue
 * carries the caller's flag. On failure, only Ok and Message are set.
 */
using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
    public class GetStatResult : IResult
    {
        public GetStatResult(List<IDeviceEvent> events, bool canContinue)
        {
            Ok = true;
            // A null event list becomes an empty one, so callers can enumerate Events after any
            // successful result.
            Events = events ?? new List<IDeviceEvent>();
            CanContinue = canContinue;
        }

        public GetStatResult(string message)
        {
            Ok = false;
            Message = message;
        }

        public List<IDeviceEvent> Events { get; }

        public bool CanContinue { get; }

        public bool Ok { get; }

        public string Message { get; }
    }
}
