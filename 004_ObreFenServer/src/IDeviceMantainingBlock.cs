/*
 * Contract for a unit that is switched on and off, reports a priority and its last start time, and
 * is run through Process.
 */
using System;

namespace ObreFen.Server
{
    public interface IDeviceMantainingBlock
    {
        int Priority { get; }

        bool IsOn { get; }

        DateTime LastStart { get; }

        void Process();

        void On();

        void Off();
    }
}
